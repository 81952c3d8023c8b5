/*
 * Draws one inventory slot from an ItemData. The constructor builds every child widget once and
 * sizes them through Resize; Show then fills or clears them for each item. Show picks the icon,
 * stack count, quality tag and wear bar, then hands the edge colour and in-use state to Mark. Mark
 * sets the outline, inner ring, background and badge together. The slot keeps only the last item
 * it was given and changes nothing on the item.
 */
using System.Globalization;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.InventoryUi;

/// <summary>
/// One inventory slot. A slot is purely a display: several can show the same
/// item at once, so badges mark every one of them.
/// </summary>
internal sealed class SlotView
{
  private readonly Image _icon;
  private readonly TextMeshProUGUI _stack;
  private readonly TextMeshProUGUI _quality;
  private readonly RectTransform _qualityBox;
  private readonly UiBar _durability;
  private readonly Image _edge;
  private readonly Image _inner;
  private readonly Image _back;
  private readonly Image _badge;
  private readonly Image _placeholder;

  public SlotView(Transform parent, float size, Sprite placeholder = null)
  {
    Root = Widgets.Box(parent, "Slot", Style.Slot);
    // Kept so Mark can switch the background between Slot and InUse.
    _back = Root.GetComponent<Image>();
    _back.raycastTarget = false;
    Style.Outline(Root, Style.EdgeSoft, 0f);
    // The outlines are read back by child index, so these two Outline calls must stay the first
    // children added to Root: the soft one becomes _edge at index 0 and the gold one becomes
    // _inner at index 1.
    _edge = Root.GetChild(0).GetComponent<Image>();

    Style.Outline(Root, Style.Gold, 3f);
    _inner = Root.GetChild(1).GetComponent<Image>();
    // The inner gold ring shows only while the item is in use, and Mark switches it.
    _inner.gameObject.SetActive(false);

    // Faint glyph showing what category (and slot) a hotbar position is for,
    // so empty slots teach the layout instead of being blank.
    if (placeholder != null)
    {
      _placeholder = Widgets.Icon(Root, size * 0.5f);
      _placeholder.sprite = placeholder;
      _placeholder.color = new Color(1f, 1f, 1f, 0.15f);
    }

    // Resize at the end places every piece again, so the sizes given here are only a starting
    // point.
    _icon = Widgets.Icon(Root, size - 12f);

    _stack = Widgets.Label(Root, string.Empty, 13f, Style.Body,
      TextAlignmentOptions.BottomRight);

    _qualityBox = Widgets.Box(Root, "Quality", Style.Panel);
    _qualityBox.GetComponent<Image>().raycastTarget = false;
    Style.Outline(_qualityBox, Style.Edge, 0f);
    _quality = Widgets.Fill(_qualityBox, string.Empty, 12f, Style.Gold,
      TextAlignmentOptions.Center, 0f);

    _durability = Widgets.Bar(Root, Style.Durability);

    _badge = Widgets.Icon(Root, 10f);
    _badge.sprite = Style.Disc;
    _badge.color = Style.Gold;
    _badge.gameObject.SetActive(false);

    Resize(size);
  }

  /// <summary>
  /// Re-lay the slot for a new size. Slot sizes differ per section, so every
  /// piece follows the size it is given.
  /// </summary>
  public void Resize(float size)
  {
    Root.sizeDelta = new Vector2(size, size);

    // For example, size 64 gives a 50×50 icon raised 2 px, a 56-wide stack label and a 52×3 wear
    // bar, while the quality tag and badge keep fixed sizes.
    Widgets.Place(_icon.rectTransform, new Vector2(0, 2), new Vector2(size - 14, size - 14));
    if (_placeholder != null)
    {
      Widgets.Place(_placeholder.rectTransform, Vector2.zero,
        new Vector2(size * 0.5f, size * 0.5f));
    }
    Widgets.Place(_stack.rectTransform, new Vector2(-5, 5), new Vector2(size - 8, 16),
      Anchor.BottomRight);
    Widgets.Place(_qualityBox, new Vector2(-4, -4), new Vector2(30, 17), Anchor.TopRight);
    Widgets.Place(_durability.Root, new Vector2(0, 3), new Vector2(size - 12, 3),
      Anchor.BottomCenter);
    Widgets.Place(_badge.rectTransform, new Vector2(6, -6), new Vector2(10, 10), Anchor.TopLeft);
  }

  public RectTransform Root { get; }

  public ItemDrop.ItemData Item { get; private set; }

  public void Show(ItemDrop.ItemData item, bool dragged = false, bool inUse = false)
  {
    Item = item;
    _icon.gameObject.SetActive(item != null);
    if (_placeholder != null)
    {
      _placeholder.gameObject.SetActive(item == null);
    }

    if (item == null)
    {
      _stack.text = string.Empty;
      _quality.text = string.Empty;
      _qualityBox.gameObject.SetActive(false);
      _durability.Root.gameObject.SetActive(false);
      // An empty slot is never marked as in use, whatever inUse was passed.
      Mark(Style.EdgeSoft, inUse: false);

      return;
    }

    _icon.sprite = item.GetIcon();
    // A dragged item shows as a faint ghost at 35% opacity in the slot it came from.
    _icon.color = dragged ? new Color(1f, 1f, 1f, 0.35f) : Color.white;
    // Single items show no count: a stack of 1 gives an empty label and 20 gives "20", written
    // with invariant digits.
    _stack.text = item.m_stack > 1 ? item.m_stack.ToString(CultureInfo.InvariantCulture) : string.Empty;
    _quality.text = UiText.Quality(item.m_quality, item.m_shared.m_maxQuality);
    // The quality tag hides whenever UiText.Quality returns nothing for this item.
    _qualityBox.gameObject.SetActive(_quality.text.Length > 0);

    // This is true for any item that uses durability, worn or not; only those items get the wear
    // bar and a material edge.
    bool durable = item.m_shared.m_useDurability;
    _durability.Root.gameObject.SetActive(durable);
    if (durable)
    {
      _durability.Set(HudMath.Fraction(item.m_durability, item.GetMaxDurability()));
    }

    // For gear that wears, the slot edge carries the material the item is made of.
    Color material = durable
      ? Style.Of(ItemMaterial.Of(item.m_dropPrefab != null ? item.m_dropPrefab.name : null))
      : Style.EdgeSoft;

    // Equipped items count as in use even when the caller passes false.
    Mark(material, inUse || item.m_equipped);
  }

  private void Mark(Color material, bool inUse)
  {
    _edge.color = inUse ? Style.Gold : material;
    _inner.gameObject.SetActive(inUse);
    // With no material colour, the inner ring falls back to gold at 45% alpha so it still shows;
    // otherwise it takes the material colour while the outer edge turns gold.
    _inner.color = material == Style.EdgeSoft
      ? new Color(Style.Gold.r, Style.Gold.g, Style.Gold.b, 0.45f)
      : material;

    _back.color = inUse ? Style.InUse : Style.Slot;
    _badge.gameObject.SetActive(inUse);
  }
}
