/*
 * Shows the player's forsaken power as a bottom-left card. Build lays out an icon box, a name
 * line, a key button and a status line once. Tick refreshes them every frame from
 * GetGuardianPowerHUD and hides the whole card when there is no power. The status line moves
 * sideways as the key button appears or vanishes.
 */
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Hud;

// Forsaken power, bottom-left, in the mod's colours. Tick asks the player for the power and
// its cooldown itself instead of reading the game's own power icon.
internal sealed class GuardianPower : IHudWidget
{
    public string Name => "GuardianPower";
    public bool Enabled => UiConfig.HudVitals.Value;

    /// <summary>
    /// X and Y offset the card from the bottom-left corner; Icon is both the card's height and the
    /// side of its square icon box.
    /// </summary>
    private const float X = 100, Y = 222, Icon = 52;
    private RectTransform _card;
    private Image _icon;
    private TextMeshProUGUI _name;
    private RectTransform _key;
    private TextMeshProUGUI _keyText;
    private TextMeshProUGUI _status;

    public void Build(RectTransform root)
    {
        // A clear box acts as an invisible holder, and with its raycast target off it does not
        // catch clicks.
        _card = Widgets.Box(root, "Forsaken power", Color.clear);
        _card.GetComponent<Image>().raycastTarget = false;
        Widgets.Place(_card, new Vector2(X, Y), new Vector2(240, Icon), Anchor.BottomLeft);

        var box = Widgets.Box(_card, "Power icon", Style.PanelSoft);
        Widgets.Place(box, Vector2.zero, new Vector2(Icon, Icon), Anchor.BottomLeft);
        Style.Outline(box, Style.Edge, 0);
        _icon = Widgets.Icon(box, 42);
        Widgets.Place(_icon.rectTransform, Vector2.zero, new Vector2(42, 42), Anchor.Center);

        _name = Widgets.Label(_card, string.Empty, 17, Style.Gold, TextAlignmentOptions.BottomLeft);
        Style.Outlined(_name);
        Widgets.Place(_name.rectTransform, new Vector2(62, 26), new Vector2(180, 24), Anchor.BottomLeft);

        // The key is a button, not label text.
        _key = Widgets.Box(_card, "Power key", Style.Button);
        Style.Outline(_key, Style.Edge, 0);
        Widgets.Place(_key, new Vector2(62, 2), new Vector2(26, 22), Anchor.BottomLeft);
        _keyText = Widgets.Fill(_key, string.Empty, 13, Style.Gold, TextAlignmentOptions.Center);

        _status = Widgets.Label(_card, string.Empty, 15, Style.Body, TextAlignmentOptions.MidlineLeft);
        Style.Outlined(_status);
        // The starting x of 94 is 62 plus the 26-unit minimum key width plus a 6-unit gap, the
        // same spot Tick computes for a one-letter key.
        Widgets.Place(_status.rectTransform, new Vector2(94, 2), new Vector2(150, 22), Anchor.BottomLeft);
    }

    public void Tick(Player player)
    {
        player.GetGuardianPowerHUD(out var effect, out var cooldown);
        _card.gameObject.SetActive(effect != null);
        if (effect == null) return;

        var cs = Plugin.Cs;
        var ready = cooldown <= 0f;
        _icon.sprite = effect.m_icon;
        // While cooling down, the icon is drawn at 35% opacity.
        _icon.color = ready ? Color.white : new Color(1, 1, 1, 0.35f);
        _name.text = Localization.instance != null
            ? Localization.instance.Localize(effect.m_name) : effect.m_name;

        // Without ZInput the key string is empty, which keeps the button hidden.
        var key = ZInput.instance != null ? ZInput.instance.GetBoundKeyString("GP", true) : string.Empty;
        var showKey = ready && !string.IsNullOrEmpty(key);
        _key.gameObject.SetActive(showKey);
        _keyText.text = key;
        // Nine units per character plus 12, never under 26: "F" gives max(26, 21) = 26, and "Ctrl"
        // gives 48.
        var keyWidth = showKey ? Mathf.Max(26, key.Length * 9 + 12) : 0f;
        _key.sizeDelta = new Vector2(keyWidth, 22);
        // With "Ctrl" the status starts at 62 + 48 + 6 = 116; with no key it takes the button's
        // place at 62.
        _status.rectTransform.anchoredPosition = new Vector2(62 + keyWidth + (showKey ? 6 : 0), 2);
        _status.text = ready ? UiText.Use(cs) : Format.Duration(cooldown);
        _status.color = ready ? Style.Gold : Style.Quiet;
    }

    public void HideGame(global::Hud hud) => Hide.Off(hud.m_gpRoot != null ? hud.m_gpRoot.gameObject : null);
    public void ShowGame(global::Hud hud) => Hide.On(hud.m_gpRoot != null ? hud.m_gpRoot.gameObject : null);
}
