/*
 * Replaces another mod's inspiration slot with a card drawn above the forsaken power. Each frame
 * Tick looks for the first matching effect in the player's status list and hides the card when
 * there is none. Otherwise it shows the effect's icon, name and icon text. HideGame finds the
 * other mod's slot and its "Name" label, then keeps the slot hidden. Tick reads that label to fill
 * the bar and the percentage.
 */
using System;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;

namespace RuneChartUI.Hud;

// Inspiration from Magic_Supremacy_InspirationSystemUI: its own slot is hidden and the effect
// is shown as a card in the same anchored track as the forsaken power below it, with its own
// bar and percentage.
//
// The game's own status list is read to find the effect; the percentage is parsed out of the
// text the mod's slot already shows.
internal sealed class Inspiration : IHudWidget
{
    public string Name => "Inspiration";
    public bool Enabled => UiConfig.HudVitals.Value;

    private const string Path = "Magic_Supremacy_InspirationSystemUI/InspirationSlot";
    /// <summary>
    /// Y 284 is the power card's Y of 222 plus its 52-unit height plus a 10-unit gap.
    /// </summary>
    private const float X = 100, Y = 284, Box = 52;
    private GameObject _slot;
    private TMP_Text _progress;
    /// <summary>
    /// Unscaled time before which HideGame will not search for the slot again.
    /// </summary>
    private float _nextLook;
    private RectTransform _card;
    private UnityEngine.UI.Image _icon;
    private TextMeshProUGUI _name;
    private UiBar _bar;
    private TextMeshProUGUI _percent;

    // Matched on the effect's name, its raw display name or the start of its localized one.
    public static bool Is(StatusEffect effect) =>
        effect.name.IndexOf("Inspiration", StringComparison.OrdinalIgnoreCase) >= 0 ||
        (effect.m_name ?? string.Empty).IndexOf("inspiration", StringComparison.OrdinalIgnoreCase) >= 0 ||
        (Localization.instance != null && Localization.instance.Localize(effect.m_name ?? string.Empty)
            .StartsWith("Inspira", StringComparison.OrdinalIgnoreCase));

    public void Build(RectTransform root)
    {
        // A card of its own, not a row in the power's.
        _card = Widgets.Holder(root, "Inspiration");
        Widgets.Place(_card, new Vector2(X, Y), new Vector2(240, Box), Anchor.BottomLeft);

        var box = Widgets.Box(_card, "Inspiration box", Style.PanelSoft);
        box.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
        Style.Outline(box, Style.Edge, 0);
        Widgets.Place(box, Vector2.zero, new Vector2(Box, Box), Anchor.BottomLeft);
        _icon = Widgets.Icon(box, 38);
        Widgets.Place(_icon.rectTransform, Vector2.zero, new Vector2(38, 38), Anchor.Center);

        _name = Widgets.Label(_card, string.Empty, 17, Style.Gold, TextAlignmentOptions.BottomLeft);
        Style.Outlined(_name);
        Widgets.Place(_name.rectTransform, new Vector2(62, 26), new Vector2(180, 24), Anchor.BottomLeft);
        _bar = Widgets.Bar(_card, Style.Adrenaline, false);
        Style.Outline(_bar.Root, Style.EdgeSoft, 0);
        // The percentage label starts at 180, which is the bar's x of 62 plus its width of 110
        // plus 8.
        Widgets.Place(_bar.Root, new Vector2(62, 9), new Vector2(110, 8), Anchor.BottomLeft);
        _percent = Widgets.Label(_card, string.Empty, 15, Style.Body, TextAlignmentOptions.MidlineLeft);
        Style.Outlined(_percent);
        Widgets.Place(_percent.rectTransform, new Vector2(180, 2), new Vector2(60, 22), Anchor.BottomLeft);

        // The card starts hidden until Tick finds an effect.
        _card.gameObject.SetActive(false);
    }

    public void Tick(Player player)
    {
        StatusEffect effect = null;
        foreach (var s in player.GetSEMan().GetStatusEffects())
            if (s != null && Is(s)) { effect = s; break; }
        _card.gameObject.SetActive(effect != null);
        if (effect == null) return;

        _icon.sprite = effect.m_icon;
        _icon.gameObject.SetActive(effect.m_icon != null);
        var title = Localization.instance != null
            ? Localization.instance.Localize(effect.m_name) : effect.m_name;
        var iconText = effect.GetIconText();
        iconText = string.IsNullOrEmpty(iconText) ? string.Empty : Localization.instance != null
            ? Localization.instance.Localize(iconText) : iconText;
        // Any icon text is appended after two spaces.
        _name.text = string.IsNullOrEmpty(iconText) ? title : title + "  " + iconText;

        // The slot's own label is the single place the mod's percentage exists.
        var shown = _progress != null && !string.IsNullOrEmpty(_progress.text);
        _bar.Root.gameObject.SetActive(shown);
        _percent.gameObject.SetActive(shown);
        if (shown)
        {
            // Example: "42%" parses to 42, the bar fills to 0.42 and the label reads "42 %". Text
            // with no digits gives 0.
            var pct = Mathf.Clamp(Percent(_progress.text), 0, 100);
            _bar.Set(pct / 100f);
            _percent.text = pct.ToString(System.Globalization.CultureInfo.InvariantCulture) + " %";
        }
    }

    // The mod's slot is looked up at most every two seconds until it is found; from then on
    // it is only kept hidden.
    public void HideGame(global::Hud hud)
    {
        // Unscaled time keeps the two-second retry running while game time is paused.
        if (_slot == null && Time.unscaledTime >= _nextLook && hud.m_rootObject != null)
        {
            _nextLook = Time.unscaledTime + 2f;
            var at = hud.m_rootObject.transform.Find(Path)
                     ?? hud.transform.Find("hudroot/" + Path);
            _slot = at != null ? at.gameObject : null;
            var progress = at != null ? at.Find("Name") : null;
            _progress = progress != null ? progress.GetComponent<TMP_Text>() : null;
        }
        Hide.Off(_slot);
    }

    public void ShowGame(global::Hud hud)
    {
        Hide.On(_slot);
        if (_card != null) _card.gameObject.SetActive(false);
    }

    // The first run of digits in the slot's label, capped so a long number cannot overflow.
    private static int Percent(string text)
    {
        var value = 0;
        foreach (var c in text)
        {
            if (c >= '0' && c <= '9') value = Math.Min(value * 10 + (c - '0'), 1000);
            else if (value > 0) break;
        }
        return value;
    }
}
