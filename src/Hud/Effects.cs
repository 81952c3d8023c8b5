/*
 * Shows up to 12 of the player's active status effects as rows of icon, name and time, drawn from
 * a pool of rows built once. Build fixes the panel's position and creates the rows. Each Tick
 * fills rows in list order, skipping entries that have no icon, hides the unused rows and fits the
 * panel height. HideGame and ShowGame switch the game's own effect list off and on.
 */
using System.Collections.Generic;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Hud;

/// <summary>
/// Our own status-effect list, wide enough for the effect name, in the
/// top-right corner of the screen.
/// </summary>
internal sealed class Effects : IHudWidget
{
  private const int MaxRows = 12;
  private const float Width = 230f;
  private const float RowHeight = 26f;

  private readonly List<(RectTransform root, Image icon, TextMeshProUGUI name, TextMeshProUGUI time)> _rows =
    new List<(RectTransform, Image, TextMeshProUGUI, TextMeshProUGUI)>();

  private RectTransform _panel;

  public string Name
  {
    get { return "StatusEffects"; }
  }
  public bool Enabled
  {
    get { return UiConfig.HudEffects.Value; }
  }

  public void Build(RectTransform root)
  {
    _panel = Widgets.Box(root, "Effects", Style.PanelSoft);
    Style.Outline(_panel, Style.EdgeSoft, 0f);

    // Beside the minimap when one is shown, otherwise against the corner.
    float left = UiConfig.HudMinimap.Value ? 240f : 30f;
    Widgets.Place(_panel, new Vector2(-left, -34f), new Vector2(Width, RowHeight), Anchor.TopRight);

    for (int i = 0; i < MaxRows; i++)
    {
      RectTransform row = Widgets.Holder(_panel, "Effect");
      // Rows stack downward from a 6 px top margin, so row 2 sits at -58.
      Widgets.Place(row, new Vector2(0f, -6f - i * RowHeight), new Vector2(Width, RowHeight),
        Anchor.TopLeft);

      Image icon = Widgets.Icon(row, 18f);
      Widgets.Place(icon.rectTransform, new Vector2(10f, 0f), new Vector2(18f, 18f),
        Anchor.Left);

      TextMeshProUGUI name = Widgets.Label(row, string.Empty, 14f, Style.Body,
        TextAlignmentOptions.MidlineLeft);
      Widgets.Place(name.rectTransform, new Vector2(36f, 0f), new Vector2(134f, RowHeight),
        Anchor.Left);

      TextMeshProUGUI time = Widgets.Label(row, string.Empty, 13f, Style.Quiet,
        TextAlignmentOptions.MidlineRight);
      Widgets.Place(time.rectTransform, new Vector2(-10f, 0f), new Vector2(56f, RowHeight),
        Anchor.Right);

      _rows.Add((row, icon, name, time));
    }
  }

  public void Tick(Player player)
  {
    List<StatusEffect> active = player.GetSEMan().GetStatusEffects();

    int shown = 0;
    foreach (StatusEffect effect in active)
    {
      if (shown >= _rows.Count)
      {
        break;
      }

      // While the vitals are shown, the inspiration effect is left to them.
      if (effect == null || effect.m_icon == null || (UiConfig.HudVitals.Value && Inspiration.Is(effect)))
      {
        continue;
      }

      var row = _rows[shown++];
      row.root.gameObject.SetActive(true);
      row.icon.sprite = effect.m_icon;
      row.name.text = Localization.instance.Localize(effect.m_name);

      string label = effect.GetIconText();
      // The effect's own icon text comes first; otherwise a positive ttl shows the remaining time,
      // and effects with neither show nothing.
      row.time.text = !string.IsNullOrEmpty(label)
        ? Localization.instance.Localize(label)
        : (effect.m_ttl > 0f ? Format.Duration(effect.GetRemaningTime()) : string.Empty);
    }

    for (int i = shown; i < _rows.Count; i++)
    {
      _rows[i].root.gameObject.SetActive(false);
    }

    // The panel hides entirely when no effect has a row.
    _panel.gameObject.SetActive(shown > 0);

    // There are 6 px margins above and below the rows, so three effects give 3 × 26 + 12 = 90.
    _panel.sizeDelta = new Vector2(Width, shown * RowHeight + 12f);
  }

  public void HideGame(global::Hud hud)
  {
    // Switching off the game's own list leaves only this one on screen.
    Hide.Off(hud.m_statusEffectListRoot != null
      ? hud.m_statusEffectListRoot.gameObject
      : null);
  }

  public void ShowGame(global::Hud hud)
  {
    Hide.On(hud.m_statusEffectListRoot != null
      ? hud.m_statusEffectListRoot.gameObject
      : null);
  }
}
