/*
 * Builds the crafting panel once, then each frame copies the game's crafting state into it. Tick
 * reads the recipe list, the selection and the craft timer through GameCrafting. It rebuilds the
 * rows only when the list's recipes or items change, recolours them, and passes the selection to
 * ShowDetails. The rows list and the hover list are filled together in Rebuild and read by the
 * same index in Tick, which also indexes the game's list by that position. Clicks go back to the
 * game: rows select through GameCrafting.Select, the tabs press the game's tab buttons, and craft,
 * repair and style mirror the game's buttons.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RuneChartUI.Core;
using RuneChartUI.Ui;

namespace RuneChartUI.InventoryUi;

/// <summary>
/// The recipe list — craft and upgrade both.
/// </summary>
sealed class Crafting
{
    // The recipe row's height, the same as a material icon.
    private const float RowHeight = 40f;
    /// <summary>
    /// The fixed number of material slots built in the constructor; a recipe with more qualifying
    /// resources lists only the first four.
    /// </summary>
    private const int MaxRequirements = 4;

    private readonly RectTransform _area;
    private readonly Button _tabCraft, _tabUpgrade;
    private readonly TextMeshProUGUI _station;
    private readonly ScrollView _list;

    private readonly RectTransform _details;
    private readonly Image _icon;
    private readonly TextMeshProUGUI _name, _description;
    private readonly List<(RectTransform box, Image icon, TextMeshProUGUI amount)> _requirements = new();
    private readonly UiBar _progress;
    private readonly Mirror _craft, _repair, _variant;

    /// <summary>
    /// Each row keeps the recipe and the item it was built for; Changed compares these by
    /// reference, and Tick compares them against the game's selection.
    /// </summary>
    private readonly List<(Button row, Image back, Recipe recipe, ItemDrop.ItemData backing, TextMeshProUGUI name)> _rows = new();
    // One hover per row, kept in step with _rows.
    private readonly List<Hover> _rowHovers = new();

    public Crafting(RectTransform area)
    {
        _area = area;

        // Our tabs press the game's own tab buttons. They sit at x 0 and 146, each 140 wide with a
        // 6 gap.
        _tabCraft = Widgets.MakeButton(area, UiText.Craft(Plugin.Cs), () => Press(InventoryGui.instance?.m_tabCraft));
        Widgets.Place((RectTransform)_tabCraft.transform, new Vector2(0, 0), new Vector2(140, 34), Anchor.TopLeft);
        _tabUpgrade = Widgets.MakeButton(area, UiText.Upgrade(Plugin.Cs), () => Press(InventoryGui.instance?.m_tabUpgrade));
        Widgets.Place((RectTransform)_tabUpgrade.transform, new Vector2(146, 0), new Vector2(140, 34), Anchor.TopLeft);

        _station = Widgets.Label(area, string.Empty, 14, Style.Quiet, TextAlignmentOptions.Right);
        Widgets.Place(_station.rectTransform, new Vector2(0, 0), new Vector2(160, 34), Anchor.TopRight);

        // The list fills the upper slice; the details take the rest.
        RectTransform listing = Widgets.Box(area, "Recipes", Style.Well);
        Widgets.Place(listing, new Vector2(0, -44), new Vector2(0, 0), Anchor.TopLeft);
        // The anchors and offsets set here replace Place's placement. The box spans the full
        // width, from the vertical middle up to 44 below the top, which keeps it clear of the
        // 34-high tab row.
        listing.anchorMin = new Vector2(0, 0.5f);
        listing.anchorMax = new Vector2(1, 1);
        listing.offsetMin = new Vector2(0, 0);
        listing.offsetMax = new Vector2(0, -44);
        _list = Widgets.Scroll(listing, 2f);
        Widgets.Stretch(_list.Viewport, 4);

        _details = Widgets.Holder(area, "Details");
        _details.anchorMin = Vector2.zero;
        _details.anchorMax = new Vector2(1, 0.5f);
        _details.offsetMin = Vector2.zero;
        // The details take the lower half and stop 10 short of the middle, leaving a gap under the
        // list.
        _details.offsetMax = new Vector2(0, -10);

        RectTransform iconBox = Widgets.Box(_details, "Icon", Style.Slot);
        Style.Outline(iconBox, Style.EdgeSoft);
        Widgets.Place(iconBox, new Vector2(0, 0), new Vector2(72, 72), Anchor.TopLeft);
        _icon = Widgets.Icon(iconBox, 60);
        Widgets.Place(_icon.rectTransform, Vector2.zero, new Vector2(60, 60), Anchor.Center);

        _name = Widgets.Label(_details, string.Empty, 20, Style.Gold, TextAlignmentOptions.Left);
        Widgets.Place(_name.rectTransform, new Vector2(84, -2), new Vector2(360, 28), Anchor.TopLeft);
        _description = Widgets.Label(_details, string.Empty, 14, Style.Body, TextAlignmentOptions.TopLeft);
        _description.textWrappingMode = TextWrappingModes.Normal;
        Widgets.Place(_description.rectTransform, new Vector2(84, -32), new Vector2(360, 60), Anchor.TopLeft);

        TextMeshProUGUI requires = Widgets.Label(_details, UiText.Requires(Plugin.Cs), 14, Style.Gold, TextAlignmentOptions.Left);
        Widgets.Place(requires.rectTransform, new Vector2(0, -98), new Vector2(200, 20), Anchor.TopLeft);

        for (int i = 0; i < MaxRequirements; i++)
        {
            RectTransform box = Widgets.Box(_details, "Requirement", Style.Slot);
            Style.Outline(box, Style.EdgeSoft);
            // Slots step by 108: a 52-wide box, then its amount label 56 in and 50 wide, so four
            // slots reach x 430.
            Widgets.Place(box, new Vector2(i * 108, -122), new Vector2(52, 52), Anchor.TopLeft);
            Image icon = Widgets.Icon(box, 40);
            Widgets.Place(icon.rectTransform, Vector2.zero, new Vector2(40, 40), Anchor.Center);

            TextMeshProUGUI amount = Widgets.Label(_details, string.Empty, 15, Style.Body, TextAlignmentOptions.Left);
            Widgets.Place(amount.rectTransform, new Vector2(i * 108 + 56, -136), new Vector2(50, 24), Anchor.TopLeft);

            _requirements.Add((box, icon, amount));
        }

        _progress = Widgets.Bar(_details, Style.Gold, false);
        // Sits 54 above the bottom, just over the 42-high buttons.
        Widgets.Place(_progress.Root, new Vector2(0, 54), new Vector2(450, 6), Anchor.BottomLeft);

        // The buttons stay the game's. A copy would have to re-enable itself the way the original
        // does, or go dull the moment there is nothing to craft — so they are mirrored instead.
        _craft = new Mirror(_details, () => InventoryGui.instance?.m_craftButton, UiText.Craft(Plugin.Cs), 18);
        Widgets.Place(_craft.Rect, new Vector2(0, 0), new Vector2(200, 42), Anchor.BottomRight);
        _repair = new Mirror(_details, () => InventoryGui.instance?.m_repairButton, UiText.Repair(Plugin.Cs), 16);
        Widgets.Place(_repair.Rect, new Vector2(0, 0), new Vector2(110, 42), Anchor.BottomLeft);
        _variant = new Mirror(_details, () => InventoryGui.instance?.m_variantButton, UiText.Style(Plugin.Cs), 16);
        Widgets.Place(_variant.Rect, new Vector2(116, 0), new Vector2(110, 42), Anchor.BottomLeft);
    }

    /// <summary>True while the pointer is over a recipe row, so its tooltip owns the frame.</summary>
    public bool ShowsTooltip { get; private set; }

    public void Tick(InventoryGui gui, Player player)
    {
        bool cs = Plugin.Cs;
        // Outside the craft tab the level shown and priced in ShowDetails becomes the item's next
        // quality.
        bool upgrade = GameCrafting.InUpgradeTab(gui);

        // Each of our tabs shows only while the game's matching tab is active in the hierarchy,
        // and the current one takes the selected colour.
        Tab(_tabCraft, gui.m_tabCraft, !upgrade);
        Tab(_tabUpgrade, gui.m_tabUpgrade, upgrade);

        CraftingStation station = player.GetCurrentCraftingStation();
        // Without a station the label falls back to hand crafting.
        _station.text = station != null ? UiText.Station(cs, Localization.instance.Localize(station.m_name),
            station.GetLevel()) : UiText.HandCraft(cs);

        IReadOnlyList<(Recipe recipe, ItemDrop.ItemData backing, bool canCraft)> available =
            GameCrafting.Available(gui);

        // Rows are rebuilt only when the recipes or items differ by position. A change in the
        // craftable flag alone needs no rebuild, because the name colour is set below every frame.
        if (Changed(available))
            Rebuild(available, gui);

        (Recipe selected, ItemDrop.ItemData chosen) = GameCrafting.Selected(gui);
        // Reset each frame, so the flag holds only while some row is hovered now.
        ShowsTooltip = false;
        for (int i = 0; i < _rows.Count; i++)
        {
            var row = _rows[i];
            // A row is current only when both the recipe and its item match, so upgrade rows for
            // two items of the same recipe stay apart.
            bool current = row.recipe == selected && row.backing == chosen;
            // Selection wins over hover, and hover wins over the plain card colour.
            row.back.color = current ? Style.Selected : _rowHovers[i].Inside ? Style.Button : Style.Card;
            // available and _rows have the same length here, because a differing count made
            // Changed rebuild above. A recipe that cannot be crafted gets a dull name.
            row.name.color = available[i].canCraft ? Style.Body : Style.Quiet;

            if (_rowHovers[i].Inside && row.recipe.m_item != null)
            {
                // Upgrade rows show the item being upgraded; craft rows have no item and show the
                // recipe's product.
                Tooltip.Show(row.backing ?? row.recipe.m_item.m_itemData, (RectTransform)row.row.transform);
                ShowsTooltip = true;
            }
        }

        _list.Tick(80f);
        ShowDetails(gui, player, selected, chosen, upgrade);
    }

    /// <summary>
    /// Fills the lower half for the selected recipe and item. With no recipe or product it blanks
    /// the texts and hides every slot, but it still ticks the button mirrors and the progress bar
    /// first.
    /// </summary>
    private void ShowDetails(InventoryGui gui, Player player, Recipe recipe, ItemDrop.ItemData item, bool upgrade)
    {
        bool any = recipe != null && recipe.m_item != null;
        _details.gameObject.SetActive(true);
        _icon.gameObject.SetActive(any);

        _repair.Tick(false);
        _variant.Tick(false);
        // Only the craft mirror is told whether a recipe is selected; repair and style always get
        // false.
        _craft.Tick(any);

        // The progress bar follows the game's craft timer.
        float timer = GameCrafting.CraftTimer(gui);
        // A negative timer means nothing is crafting, and the duration check means Fraction is
        // reached only with a positive duration.
        bool crafting = timer >= 0f && gui.m_craftDuration > 0f;
        _progress.Root.gameObject.SetActive(crafting);
        if (crafting)
            _progress.Set(HudMath.Fraction(timer, gui.m_craftDuration));

        if (!any)
        {
            _name.text = string.Empty;
            _description.text = string.Empty;
            foreach (var slot in _requirements)
            {
                slot.box.gameObject.SetActive(false);
                slot.amount.text = string.Empty;
            }
            return;
        }

        ItemDrop.ItemData data = recipe.m_item.m_itemData;
        // Upgrading asks for the next level: an item at quality 2 gives level 3, and GetAmount(3)
        // below prices that step. Crafting anew is always level 1.
        int level = upgrade && item != null ? item.m_quality + 1 : 1;

        _icon.sprite = item != null ? item.GetIcon() : data.GetIcon();
        string title = Localization.instance.Localize(data.m_shared.m_name);
        // The level part appears only for items with more than one quality, and the count only for
        // recipes that make more than one; m_amount 5 adds "  ×5".
        if (data.m_shared.m_maxQuality > 1)
            title += "  · " + UiText.Level(Plugin.Cs, level, data.m_shared.m_maxQuality);
        if (recipe.m_amount > 1)
            title += "  ×" + recipe.m_amount;
        _name.text = title;

        _description.text = Localization.instance.Localize(data.m_shared.m_description);

        Inventory inventory = player.GetInventory();

        // The game's own requirement rows are used only when every one of them matches a
        // resource of this recipe by icon; then they decide which materials show and how many
        // are held. Otherwise the recipe's resources and the inventory count stand.
        List<(Sprite icon, string text)> game = GameRequirements();
        // These are the icon names of this recipe's resources. A single game row whose icon is not
        // among them throws out the whole game list.
        HashSet<string> names = new HashSet<string>();
        foreach (var req in recipe.m_resources)
            if (req?.m_resItem != null)
                names.Add(IconName(req.m_resItem.m_itemData.GetIcon()));
        if (game.Exists(entry => !names.Contains(IconName(entry.icon))))
            game.Clear();

        // shown counts the filled slots and also serves as the index of the next free one.
        int shown = 0;
        foreach (var req in recipe.m_resources)
        {
            // A null requirement counts as amount 0. Resources needing nothing at this level are
            // skipped, as are any past the last slot.
            int amount = req?.GetAmount(level) ?? 0;
            if (req?.m_resItem == null || amount <= 0 || shown >= _requirements.Count) continue;

            string key = IconName(req.m_resItem.m_itemData.GetIcon());
            // With a usable game list, only resources the game also lists are shown; with an empty
            // list, every resource with an amount is.
            if (game.Count > 0 && !game.Exists(entry => IconName(entry.icon) == key))
                continue;

            var slot = _requirements[shown++];
            slot.box.gameObject.SetActive(true);
            slot.icon.sprite = req.m_resItem.m_itemData.GetIcon();

            // The held count comes from the matching game row's text when HaveFromGame yields a
            // number for it. Otherwise it is counted from the inventory by the item's shared name.
            int held = game.FindIndex(entry => IconName(entry.icon) == key) is int found
                       && found >= 0 && RecipeView.HaveFromGame(game[found].text) is int stated
                ? stated
                : inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name, -1, true);
            (string text, bool ok) = RecipeView.Requirement(held, amount);

            slot.amount.text = text;
            // The no-cost cheat keeps short amounts in the normal colour.
            slot.amount.color = ok || player.NoCostCheat() ? Style.Body : Style.Bad;
        }

        // Hides the slots left over from a recipe with more materials, from shown onward.
        for (int i = shown; i < _requirements.Count; i++)
        {
            _requirements[i].box.gameObject.SetActive(false);
            _requirements[i].amount.text = string.Empty;
        }
    }

    /// <summary>
    /// Compares the count first, then each position by reference, so a reorder alone also counts as
    /// a change.
    /// </summary>
    private bool Changed(IReadOnlyList<(Recipe, ItemDrop.ItemData, bool)> available)
    {
        if (available.Count != _rows.Count) return true;
        for (int i = 0; i < available.Count; i++)
            if (available[i].Item1 != _rows[i].recipe || available[i].Item2 != _rows[i].backing)
                return true;
        return false;
    }

    private void Rebuild(IReadOnlyList<(Recipe recipe, ItemDrop.ItemData backing, bool canCraft)> available,
                         InventoryGui gui)
    {
        // Old rows go with the content, and both parallel lists restart empty so their indexes
        // line up with the new rows; the scroll returns to the top.
        Widgets.Clear(_list.Content);
        _rows.Clear();
        _rowHovers.Clear();
        _list.ToTop();

        // Every available recipe gets a row; those that cannot be crafted show dull in Tick.
        for (int i = 0; i < available.Count; i++)
        {
            // Copied on each pass so every click handler keeps its own position; the for loop's
            // variable would be shared by all the closures.
            int index = i;
            (Recipe recipe, ItemDrop.ItemData backing, bool canCraft) = available[i];
            // Upgrade rows take the item held, craft rows fall back to the product, and a row with
            // neither uses the recipe's own name.
            ItemDrop.ItemData data = backing ?? recipe.m_item?.m_itemData;

            string text = data != null ? Localization.instance.Localize(data.m_shared.m_name) : recipe.name;
            if (backing != null && data != null && data.m_shared.m_maxQuality > 1)
                text += "  · " + UiText.Level(Plugin.Cs, backing.m_quality, data.m_shared.m_maxQuality);

            Button row = Widgets.MakeButton(_list.Content, text, () =>
            {
                InventoryGui instance = InventoryGui.instance;
                // The position is the row's place in the game's list order, which is how
                // GameCrafting.Select picks the entry.
                if (instance != null) GameCrafting.Select(instance, index);
            }, 15);
            row.gameObject.AddComponent<LayoutElement>().preferredHeight = RowHeight;

            Image back = row.GetComponent<Image>();
            back.color = Style.Card;
            ColorBlock colors = row.colors;
            // A white highlight leaves the image colour as it is, so hover shading comes from Tick
            // setting Style.Button.
            colors.highlightedColor = Color.white;
            row.colors = colors;

            TextMeshProUGUI name = row.GetComponentInChildren<TextMeshProUGUI>();
            name.alignment = TextAlignmentOptions.Left;
            // The left margin of 46 clears the 30-wide icon placed 8 in.
            name.margin = new Vector4(46, 0, 8, 0);

            Image icon = Widgets.Icon(row.transform, 30);
            icon.sprite = data?.GetIcon();
            Widgets.Place(icon.rectTransform, new Vector2(8, 0), new Vector2(30, 30), Anchor.Left);

            _rows.Add((row, back, recipe, backing, name));
            // Added in step with _rows, so Tick can pair row i with hover i.
            _rowHovers.Add(Widgets.Hover(row.gameObject));
        }
    }

    private static void Tab(Button ours, Button game, bool active)
    {
        ours.gameObject.SetActive(game != null && game.gameObject.activeInHierarchy);
        ours.GetComponent<Image>().color = active ? Style.Selected : Style.Button;
    }

    /// <summary>
    /// The requirement row, icon to amount, as the game filled it. Deactivated rows are its reuse
    /// of a pool, not requirements, so they are left out.
    /// </summary>
    private static List<(Sprite icon, string text)> GameRequirements()
    {
        List<(Sprite icon, string text)> result = new List<(Sprite icon, string text)>();
        GameObject[] list = InventoryGui.instance != null ? InventoryGui.instance.m_recipeRequirementList : null;
        if (list == null) return result;

        foreach (GameObject go in list)
        {
            if (go == null || !go.activeSelf) continue;

            // Go by the children's names and leave the fields alone.
            Transform iconTr = go.transform.Find("res_icon");
            Image icon = iconTr != null ? iconTr.GetComponent<Image>() : null;
            // Rows without a visible sprite are skipped too, since matching goes by icon name.
            if (icon == null || icon.sprite == null || !icon.gameObject.activeSelf) continue;

            Transform amountTr = go.transform.Find("res_amount");
            TMP_Text amount = amountTr != null ? amountTr.GetComponent<TMP_Text>() : null;

            // A missing amount label still adds the row with empty text, so the row still takes
            // part in icon matching.
            result.Add((icon.sprite, amount != null ? amount.text : string.Empty));
        }
        return result;
    }

    /// <summary>
    /// The icon's name in lower case, used to match the game's requirement rows to a recipe's
    /// resources.
    /// </summary>
    private static string IconName(Sprite icon) => icon == null ? string.Empty : icon.name.ToLowerInvariant();

    private static void Press(Button game)
    {
        // Does nothing unless the game's button exists, is interactable and is active, so our tab
        // cannot fire a hidden or disabled game tab.
        if (game != null && game.interactable && game.gameObject.activeInHierarchy)
            game.onClick.Invoke();
    }
}
