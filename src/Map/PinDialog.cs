/*
 * Replaces the game's pin-naming prompt with a custom panel that Build creates once and leaves
 * hidden. The Harmony postfix on ShowPinNameInput takes the pin the game is about to name, clears
 * and hides the game's own prompt, then calls Open. Tick recolours the selected type button and
 * cancels on this frame's Escape press. Save writes the chosen type and icon and passes the name
 * to the game's handler, falling back to setting m_name directly. Save and Cancel both end in
 * Close, and a null _pin is what makes IsOpen false.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Map;

internal static class PinDialog
{
    /// <summary>
    /// Position i here matches button i in _types, and Open falls back to Icon0 for any pin type
    /// not listed.
    /// </summary>
    private static readonly Minimap.PinType[] Types =
    {
        Minimap.PinType.Icon0, Minimap.PinType.Icon1, Minimap.PinType.Icon2,
        Minimap.PinType.Icon3, Minimap.PinType.Icon4,
    };

    private static RectTransform? _panel;
    private static TMP_InputField? _name;
    /// <summary>
    /// Open sets this and Close clears it, so it holds the one pin awaiting a name.
    /// </summary>
    private static Minimap.PinData? _pin;
    private static Minimap.PinType _type;
    /// <summary>
    /// Shared by the Save fallback and the patch fallback, so only the first failure of either kind
    /// is logged.
    /// </summary>
    private static bool _warned;

    /// <summary>
    /// Build fills this in Types order, and Open and Tick index it by that position, so Build must
    /// run first.
    /// </summary>
    private static readonly List<(Button Btn, Image Icon)> _types = new();

    public static bool IsOpen => _pin != null;

    public static void Build(RectTransform root)
    {
        bool cs = Plugin.Cs;

        _panel = Widgets.Box(root, "New pin", Style.Panel, block: true);
        Widgets.Place(_panel, Vector2.zero, new Vector2(420f, 210f), Anchor.Center);
        Style.Frame(_panel);

        Widgets.Place(Widgets.Label(_panel, UiText.NewPin(cs), 20f, Style.Gold).rectTransform,
            new Vector2(20f, -14f), new Vector2(380f, 28f), Anchor.TopLeft);

        _name = Widgets.Input(_panel, UiText.PinName(cs), 40);
        Widgets.Place(_name.transform, new Vector2(20f, -50f), new Vector2(380f, 38f), Anchor.TopLeft);
        // Pressing Enter in the name field saves, the same as the Save button.
        _name.onSubmit.AddListener(_ => Save());
        Typing.Register(_name);

        // pin kinds laid out in a row
        for (int i = 0; i < Types.Length; i++)
        {
            // Each lambda captures its own copy of the type rather than the loop index.
            Minimap.PinType type = Types[i];
            Button b = Widgets.MakeButton(_panel, string.Empty, () => _type = type, 18f);
            // A 56-unit step for 48-unit buttons leaves 8-unit gaps, so i = 4 starts at x = 244.
            Widgets.Place(b.transform, new Vector2(20 + i * 56, -100f), new Vector2(48f, 48f), Anchor.TopLeft);
            Image icon = Widgets.Icon(b.transform, 30f);
            Widgets.Place(icon.rectTransform, Vector2.zero, new Vector2(30f, 30f), Anchor.Center);
            _types.Add((b, icon));
        }

        Widgets.Place(Widgets.MakeButton(_panel, UiText.Save(cs), Save, 16f).transform,
            new Vector2(-20f, 16f), new Vector2(120f, 38f), Anchor.BottomRight);
        Widgets.Place(Widgets.MakeButton(_panel, UiText.Cancel(cs), Cancel, 16f).transform,
            new Vector2(-148f, 16f), new Vector2(120f, 38f), Anchor.BottomRight);

        _panel.gameObject.SetActive(false);
    }

    public static void Open(Minimap map, Minimap.PinData pin)
    {
        if (_panel == null) return;
        // A pending pin for a different marker is cancelled, which removes it from the map.
        // Reopening the same pin only resets the panel.
        if (_pin != null && _pin != pin) Cancel();
        _pin = pin;
        _type = Array.IndexOf(Types, pin.m_type) >= 0 ? pin.m_type : Minimap.PinType.Icon0;
        for (int i = 0; i < Types.Length; i++) _types[i].Icon.sprite = GameMap.GetSprite(map, Types[i]);
        _name!.text = string.Empty;
        _panel.gameObject.SetActive(true);
        // Moves the panel to the end of its parent's children so it draws above its siblings.
        _panel.SetAsLastSibling();
        _name.ActivateInputField();
        _name.Select();
    }

    /// <summary>Highlights the chosen pin kind in the type row, and Esc closes the dialog.</summary>
    public static void Tick()
    {
        if (_pin == null || _panel == null) return;
        for (int i = 0; i < Types.Length; i++)
            _types[i].Btn.GetComponent<Image>().color = Types[i] == _type ? Style.Selected : Style.Button;
        // With no keyboard present, Keyboard.current is null, the pattern fails and nothing
        // happens.
        if (UnityEngine.InputSystem.Keyboard.current is { escapeKey: { wasPressedThisFrame: true } })
            Cancel();
    }

    public static void MapClosed()
    {
        // Closing the map keeps the pin, with whatever has been typed so far.
        if (_pin != null) Save();
    }

    private static void Save()
    {
        Minimap map = Minimap.instance;
        if (_pin != null && map != null)
        {
            // Read before the try so the fallback applies the same text.
            string name = _name!.text ?? string.Empty;
            _pin.m_type = _type;
            _pin.m_icon = GameMap.GetSprite(map, _type);
            try
            {
                // Hands back the pin that the patch took away with ClearNamePin, so the game's own
                // text handler names it.
                GameMap.SetNamePin(map, _pin);
                map.OnPinTextEntered(name);
            }
            catch (Exception ex)
            {
                // If the game's naming step fails, set the name on the pin directly.
                GameMap.ClearNamePin(map);
                _pin.m_name = name;
                if (!_warned)
                {
                    _warned = true;
                    Plugin.Log.LogWarning("Pin named directly, the game's naming step failed: " + ex.Message);
                }
            }
            // Runs on both the normal and the fallback path.
            GameMap.PinsChanged(map);
        }
        // Runs even when the map instance is gone, so the panel always hides.
        Close();
    }

    /// <summary>Esc closes the dialog, and the pin too, like a cancelled game dialog.</summary>
    private static void Cancel()
    {
        Minimap map = Minimap.instance;
        // The pin already exists on the map when the dialog opens, so cancelling must delete it.
        if (_pin != null && map != null) map.RemovePin(_pin);
        Close();
    }

    private static void Close()
    {
        _pin = null;
        // Releases keyboard focus from the name field.
        if (_name != null) _name.DeactivateInputField();
        if (_panel != null) _panel.gameObject.SetActive(false);
    }


    /// <summary>The vanilla pin dialog is replaced outright while the big map is in use.</summary>
    [HarmonyPatch(typeof(Minimap), nameof(Minimap.ShowPinNameInput))]
    private static class ShowPinNameInputPatch
    {
        private static void Postfix(Minimap __instance)
        {
            // When MapPart is not active or Build has not run, the game's own prompt is left
            // untouched.
            if (!MapPart.Active || _panel == null) return;
            try
            {
                Minimap.PinData? pin = GameMap.NamePin(__instance);
                if (pin == null) return;
                GameMap.ClearNamePin(__instance);     // keep the vanilla dialog closed
                GameMap.HideNameInput(__instance);    // and its vanilla panel shut
                Open(__instance, pin);
            }
            catch (Exception ex)
            {
                // Our dialog is best effort: if it can not run, the game's one does.
                if (!_warned) { _warned = true; Plugin.Log.LogWarning($"New pin dialog fell back to the game's: {ex}"); }
            }
        }
    }
}
