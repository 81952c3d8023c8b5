/*
 * Owns the HUD overlay and runs its eight widgets each frame. Tick hides the overlay while there
 * is no HUD, local player or font. It rebuilds everything when a widget's enabled switch no longer
 * matches the value recorded at build time. Each live widget then hides the game's element and
 * refreshes its own. Every Build and per-frame call goes through Guard, which retires a failing
 * widget by name and hands the game's element back.
 */
using System;
using System.Collections.Generic;
using RuneChartUI.Ui;
using UnityEngine;

namespace RuneChartUI.Hud;

// The whole top-left block and its neighbours: vitals, power, inspiration, pills, effects,
// hotbar, compass.
//
// One widget failing must not be able to take the other seven with it. Each widget is
// guarded on its own, and a widget that has failed once is retired so a broken one cannot
// eat a log line every frame.
internal sealed class HudPart : Part
{
    private readonly List<IHudWidget> _widgets = new List<IHudWidget>();
    private RectTransform _root;
    /// <summary>
    /// Names of retired widgets. It is not cleared on rebuild, so a widget that failed once stays
    /// off for the life of this part.
    /// </summary>
    private readonly HashSet<string> _broken = new HashSet<string>();
    /// <summary>
    /// Each widget's enabled value at the moment the overlay was built, compared by
    /// SwitchesChanged.
    /// </summary>
    private readonly Dictionary<string, bool> _builtEnabled = new Dictionary<string, bool>();

    public HudPart() => CreateWidgets();

    private void CreateWidgets()
    {
        _widgets.Clear();
        _widgets.Add(new Vitals());
        _widgets.Add(new GuardianPower());
        _widgets.Add(new Inspiration());
        _widgets.Add(new RoundMinimap());
        _widgets.Add(new InfoPills());
        _widgets.Add(new Effects());
        _widgets.Add(new Hotbar());
        _widgets.Add(new Compass());
    }

    public override string Name => "HUD";

    protected override bool Wanted() => UiConfig.Hud.Value;

    protected override void Tick()
    {
        var hud = global::Hud.instance;
        var player = Player.m_localPlayer;
        if (hud == null || player == null || hud.m_rootObject == null || !hud.m_rootObject.activeInHierarchy ||
            Style.Font == null)
        {
            if (_root != null) _root.gameObject.SetActive(false);
            return;
        }

        // A switch flipped in game must not wait for a restart: rebuild as soon as a switch
        // disagrees with what was built.
        if (_root != null && SwitchesChanged())
        {
            Restore(); // hand the hidden widgets back before the tree they borrow goes
            UnityEngine.Object.Destroy(_root.gameObject);
            _root = null;
            // New widget instances are needed because the old ones still point at objects in the
            // destroyed tree.
            CreateWidgets();
        }

        if (_root == null)
        {
            _root = Overlay.Create("HUD", Overlay.Hud);
            _builtEnabled.Clear();
            foreach (var widget in _widgets)
            {
                // Disabled widgets are recorded too, so switching one on later counts as a change
                // and triggers a rebuild.
                _builtEnabled[widget.Name] = widget.Enabled;
                if (!widget.Enabled) continue;
                Guard(widget, hud, () => widget.Build(_root));
            }
        }
        _root.gameObject.SetActive(true);
        foreach (var widget in _widgets)
        {
            if (!widget.Enabled || _broken.Contains(widget.Name)) continue;
            Guard(widget, hud, () =>
            {
                // HideGame runs every frame before Tick, so a game element that the game turns
                // back on is hidden again on the next frame.
                widget.HideGame(hud);
                widget.Tick(player);
            });
        }
    }

    protected override void Restore()
    {
        var hud = global::Hud.instance;
        // Every widget is asked to show its game element, including disabled and retired ones.
        if (hud != null) foreach (var w in _widgets) w.ShowGame(hud);
        if (_root != null) _root.gameObject.SetActive(false);
    }

    private bool SwitchesChanged()
    {
        foreach (var widget in _widgets)
            if (_builtEnabled.TryGetValue(widget.Name, out var built) && built != widget.Enabled) return true;
        return false;
    }

    private void Guard(IHudWidget widget, global::Hud hud, Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            _broken.Add(widget.Name);
            Plugin.Log.LogWarning($"HUD {widget.Name} stopped and the game's own is back: {ex}");
            // Hand-back first: a half-tick can leave the game object hidden with nothing of ours on it.
            try { widget.ShowGame(hud); } catch (Exception) { }
        }
    }
}
