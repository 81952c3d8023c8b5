/*
 * Keeps one shared item panel. Build creates it hidden under the overlay root, Show fills it for
 * an item and places it next to a slot's rect, and Hide clears it. Show rebuilds the name and
 * stats only when the item changes or the panel was hidden, and it keeps the measured body height
 * in _bodyHeight for later calls.
 */
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;

namespace RuneChartUI.InventoryUi;

/// <summary>
/// Our own item panel, placed beside the hovered slot.
/// </summary>
internal static class Tooltip
{
  private const float Width = 420f;
  private const float Pad = 16f;

  private static RectTransform _root;
  private static RectTransform _panel;
  private static TextMeshProUGUI _name;
  private static TextMeshProUGUI _body;

  /// <summary>What the panel currently shows, to skip the expensive re-layout.</summary>
  private static ItemDrop.ItemData _shown;
  private static float _bodyHeight;

  public static void Build(RectTransform root)
  {
    _root = root;

    _panel = Widgets.Box(root, "Tooltip", Style.Panel);
    Style.Frame(_panel);
    _name = Widgets.Label(_panel, string.Empty, 20f, Style.Gold,
      TextAlignmentOptions.MidlineLeft);
    Widgets.Place(_name.rectTransform, new Vector2(Pad, -16f),
      new Vector2(Width - Pad * 2, 26f), Anchor.TopLeft);

    _body = Widgets.Label(_panel, string.Empty, 15f, Style.Body,
      TextAlignmentOptions.TopLeft);
    _body.richText = true;
    _body.textWrappingMode = TextWrappingModes.Normal;
    _body.overflowMode = TextOverflowModes.Overflow;

    _panel.gameObject.SetActive(false);
  }

  /// <summary>
  /// Show beside the slot.
  /// </summary>
  public static void Show(ItemDrop.ItemData item, RectTransform anchor)
  {
    // Does nothing until Build has run.
    if (_panel == null || _root == null)
    {
      return;
    }

    // The stats are the expensive part and are unchanged while the cursor stays
    // on one slot, so they are built — and the body measured — once.
    if (_shown != item || !_panel.gameObject.activeSelf)
    {
      _shown = item;
      string name = Localization.instance.Localize(item.m_shared.m_name);
      if (item.m_shared.m_maxQuality > 1)
      {
        name += "  · " + UiText.Level(Plugin.Cs, item.m_quality, item.m_shared.m_maxQuality);
      }

      _name.text = name;
      _body.text = Localization.instance.Localize(item.GetTooltip());

      // The body height only changes with the width, and that is fixed.
      _bodyHeight = _body.GetPreferredValues(_body.text, Width - Pad * 2, 0f).y;
    }

    // This is 46 px above the body for the name, plus the body and a bottom pad, so a 200 px body
    // gives 262.
    float h = 46f + _bodyHeight + Pad;

    Widgets.Place(_body.rectTransform, new Vector2(Pad, -46f), new Vector2(Width - Pad * 2, _bodyHeight),
      Anchor.TopLeft);

    Vector2 size = Overlay.Size(_root);

    // The corners come back as bottom-left, top-left, top-right, bottom-right, so a is the slot's
    // lower-left and b its upper-right in root space.
    anchor.GetWorldCorners(Corners);
    RectTransformUtility.ScreenPointToLocalPointInRectangle(_root,
      Corners[0], null, out Vector2 a);
    RectTransformUtility.ScreenPointToLocalPointInRectangle(_root,
      Corners[2], null, out Vector2 b);

    // Adding half the overlay size makes x count from the left edge and slotTop count from the top
    // edge, which matches the top-left anchor used by Place below.
    float slotLeft = a.x + size.x / 2f;
    float slotRight = b.x + size.x / 2f;
    float slotTop = size.y / 2f - b.y;

    float x = RuneChartUI.Core.GridLayout.TooltipX(slotRight, slotLeft, Width, size.x);
    // Pulled back on the short side instead of letting the panel run off the
    // end of the screen.
    float y = Mathf.Clamp(slotTop, 8f, Mathf.Max(8f, size.y - h - 8f));

    Widgets.Place(_panel, new Vector2(Mathf.Max(8f, x), -y), new Vector2(Width, h), Anchor.TopLeft);

    // Moving the panel to the end of its siblings makes it draw over the slots.
    _panel.SetAsLastSibling();
    _panel.gameObject.SetActive(true);
  }

  public static void Hide()
  {
    // Clearing the cache makes the next Show rebuild the text, even for the same item.
    _shown = null;
    if (_panel != null)
    {
      _panel.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Every Show reuses this array, so reading the slot's corners allocates nothing.
  /// </summary>
  private static readonly Vector3[] Corners = new Vector3[4];
}
