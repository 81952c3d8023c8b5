/*
 * Draws eight item slots across the top-left and fills them from the first row of the player's
 * inventory. Build creates each slot once and stores its parts in a list. Tick walks that list by
 * index, so slot i always shows inventory cell (i, 0). Mark sets the two edge rings and the
 * background from the item's material and whether it is equipped. HideGame and ShowGame find the
 * game's HotkeyBar once and switch it off or on.
 */
using System.Collections.Generic;
using System.Globalization;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Hud;

// 1 to 8 key strip, top-left, in place of the game's own hotkey bar. Each slot shows the
// item's icon, stack and durability in a framed box. Two edge rings carry meaning that needs
// no reading: the material's colour, and the gold ring where the item is in use.
internal sealed class Hotbar : IHudWidget
{
    public string Name => "Hotbar";
    public bool Enabled => UiConfig.HudHotbar.Value;

    private const int Slots = 8;
    private const float Size = 54, Gap = 6;
    /// <summary>
    /// One entry per slot, in left-to-right order: the frame, the icon, the stack label, the
    /// durability bar, and the outer and inner edge images that Mark recolours.
    /// </summary>
    private readonly List<(RectTransform Root, Image Icon, TextMeshProUGUI Stack, UiBar Durability,
                           Image Edge, Image Inner)> _slots = new List<(RectTransform, Image,
                           TextMeshProUGUI, UiBar, Image, Image)>();
    private HotkeyBar _game;

    public void Build(RectTransform root)
    {
        for (var i = 0; i < Slots; i++)
        {
            var slot = Widgets.Box(root, "Hotbar slot", Style.PanelSoft);
            slot.GetComponent<Image>().raycastTarget = false;
            // Each step is Size + Gap = 60 units, so slot 1 sits at x 24 and slot 8 at 24 + 7 × 60
            // = 444.
            Widgets.Place(slot, new Vector2(24 + i * (Size + Gap), -24), new Vector2(Size, Size), Anchor.TopLeft);
            Style.Outline(slot, Style.EdgeSoft, 0);

            // The material edge is the always-there row. The gold inner is the extra one:
            // it only shows when this item is the one in use.
            var edge = slot.GetChild(0).GetComponent<Image>();
            Style.Outline(slot, Style.Gold, 3);
            var inner = slot.GetChild(1).GetComponent<Image>();
            inner.gameObject.SetActive(false);

            var icon = Widgets.Icon(slot, 40);
            Widgets.Place(icon.rectTransform, new Vector2(0, 2), new Vector2(40, 40), Anchor.Center);

            var index = Widgets.Label(slot, (i + 1).ToString(CultureInfo.InvariantCulture), 12, Style.Gold,
                                      TextAlignmentOptions.TopLeft);
            Widgets.Place(index.rectTransform, new Vector2(5, -2), new Vector2(20, 16), Anchor.TopLeft);

            var stack = Widgets.Label(slot, string.Empty, 12, Style.Body, TextAlignmentOptions.BottomRight);
            Widgets.Place(stack.rectTransform, new Vector2(-5, 5), new Vector2(40, 16), Anchor.BottomRight);

            var dura = Widgets.Bar(slot, Style.Durability, false);
            Widgets.Place(dura.Root, new Vector2(0, 3), new Vector2(42, 3), Anchor.BottomCenter);

            _slots.Add((slot, icon, stack, dura, edge, inner));
        }
    }

    public void Tick(Player player)
    {
        var inv = player.GetInventory();
        for (var i = 0; i < _slots.Count; i++)
        {
            var (root, icon, stack, dura, edge, inner) = _slots[i];
            // Only row 0 is read, so slot index i is also the inventory column.
            var item = inv.GetItemAt(i, 0);
            icon.gameObject.SetActive(item != null);
            if (item == null)
            {
                stack.text = string.Empty;
                dura.Root.gameObject.SetActive(false);
                Mark(root, edge, inner, Style.EdgeSoft, false);
                continue;
            }

            icon.sprite = item.GetIcon();
            // A single item shows no number; only stacks of two or more do.
            stack.text = item.m_stack > 1 ? item.m_stack.ToString(CultureInfo.InvariantCulture) : string.Empty;

            var durable = item.m_shared.m_useDurability;
            dura.Root.gameObject.SetActive(durable);
            if (durable) dura.Set(HudMath.Fraction(item.m_durability, item.GetMaxDurability()));

            // Only items that use durability get a material colour; everything else keeps the soft
            // edge.
            var material = durable
                ? Style.Of(ItemMaterial.Of(item.m_dropPrefab != null ? item.m_dropPrefab.name : null))
                : Style.EdgeSoft;
            Mark(root, edge, inner, material, item.m_equipped);
        }
    }

    // Material colour is the sign that never goes away; gold is added on top of it when the
    // item is in use, so the two cannot be read as the same information.
    private static void Mark(RectTransform slot, Image edge, Image inner, Color material, bool inUse)
    {
        // When the item is in use, the outer ring turns gold and the material colour moves to the
        // inner ring, so neither sign is lost.
        edge.color = inUse ? Style.Gold : material;
        inner.gameObject.SetActive(inUse);
        // An item in use with no material colour gets a 45%-opaque gold inner ring, so the inner
        // ring still differs from the soft edge.
        inner.color = material == Style.EdgeSoft ? new Color(Style.Gold.r, Style.Gold.g, Style.Gold.b, 0.45f)
                                                 : material;
        slot.GetComponent<Image>().color = inUse ? Style.InUse : Style.PanelSoft;
    }

    public void HideGame(global::Hud hud)
    {
        // The search includes inactive children, because the bar may already be switched off. The
        // result is cached after the first hit.
        if (_game == null) _game = hud.GetComponentInChildren<HotkeyBar>(true);
        Hide.Off(_game != null ? _game.gameObject : null);
    }

    public void ShowGame(global::Hud hud)
    {
        if (_game == null) _game = hud.GetComponentInChildren<HotkeyBar>(true);
        Hide.On(_game != null ? _game.gameObject : null);
    }
}
