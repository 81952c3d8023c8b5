/*
 * Replaces the game's inventory screen with an overlay that Tick shows while InventoryGui is
 * visible and closes otherwise. Widgets are built once per InventoryGui instance, since the grids
 * and buttons capture it in lambdas, and are rebuilt if that instance changes. Each frame Refresh
 * sizes the slots and lays out the player grid, the optional container grid, stats, buttons and
 * the crafting area from the same numbers. After that, HandleMouse forwards presses to the game
 * through GameInventory and UpdateDrag draws the held item at the pointer. While one of the game's
 * own dialogs is up, the overlay goes invisible and ignores input, and the pending press is
 * dropped.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.InventoryUi
{
    /// <summary>
    /// The inventory window rebuilt as one flat page: grids on the left and the
    /// crafting list on the right, armour and weight above the grids and
    /// buttons along the bottom. Rows grow with the container, and the window
    /// grows so nothing appears inside another box.
    /// </summary>
    internal sealed class InventoryPart : Part
    {
        /// <summary>
        /// Layout measures in canvas units. Header is where the grids begin below the top edge, and
        /// Footer is the strip kept free for the button row.
        /// </summary>
        public const float Pad = 24f;
        public const float Header = 78f;
        public const float Footer = 60f;
        public const float ColumnGap = 36f;
        public const float CraftWidth = 450f;

        /// <summary>
        /// MaxHeight caps the height the slots are fitted into. Preferred is handed to the fit as
        /// the preferred slot size.
        /// </summary>
        private const float MaxHeight = 1000f;
        private const float Preferred = 64f;

        public override string Name => "Inventory";
        /// <summary>
        /// True only between a shown Tick and the next Close.
        /// </summary>
        public static bool Open { get; private set; }

        private RectTransform _root;
        private RectTransform _panel;
        private GridView _player;
        private GridView _container;
        private TextMeshProUGUI _title;
        private TextMeshProUGUI _stats;
        private UiBar _weight;
        private RectTransform _armorBox;
        private TextMeshProUGUI _armorValue;
        private TextMeshProUGUI _containerTitle;
        private TextMeshProUGUI _containerSlots;
        private TextMeshProUGUI _slotsLine;
        private Button _pvp;
        private RectTransform _containerButtonRow;
        private readonly List<Mirror> _containerButtons = new List<Mirror>();
        private Image _dragIcon;
        private TextMeshProUGUI _dragCount;
        /// <summary>
        /// Grid and cell where the left button went down, compared on release to tell a click from
        /// a drag to another cell. (null, -1, -1) means no press.
        /// </summary>
        private (GridView view, int x, int y) _pressed;
        private Crafting _crafting;
        /// <summary>
        /// Instance ID of the InventoryGui the widgets were built against.
        /// </summary>
        private int _builtFor;
        private CanvasGroup _group;
        /// <summary>
        /// Frame number up to which HandleMouse ignores input. It is set while a game dialog is
        /// showing, so a press in the frame that dialog goes away is not also taken as a slot
        /// click.
        /// </summary>
        private int _quietUntil;

        /// <summary>Area at the right of the window where the crafting list is drawn.</summary>
        public RectTransform CraftArea { get; private set; }

        protected override bool Wanted() => UiConfig.Inventory.Value;

        protected override void Tick()
        {
            InventoryGui gui = InventoryGui.instance;
            Player player = Player.m_localPlayer;
            if (gui != null && gui.m_inventoryRoot != null && Style.Font != null)
                Hide.Off(gui.m_inventoryRoot.gameObject);

            // Also closes while the style font is not loaded yet, since the labels cannot be built
            // without it.
            if (gui == null || player == null || !InventoryGui.IsVisible() || Style.Font == null)
            {
                Close();
                return;
            }

            // The widgets hold lambdas over the old gui, so a new InventoryGui instance means
            // throwing the whole overlay away.
            if (_root != null && PartPolicy.Stale(_builtFor, gui.GetInstanceID()))
            {
                Tooltip.Hide();
                UnityEngine.Object.Destroy(_root.gameObject);
                _root = null;
            }
            if (_root == null)
            {
                Build(gui);
                _builtFor = gui.GetInstanceID();
                // One CanvasGroup per build, used below to fade the window and cut its input while
                // a game dialog is up.
                _group = _root.gameObject.AddComponent<CanvasGroup>();
            }

            // Splitting a stack, choosing a variant or reading the skills opens
            // the game's own dialog. Let that be seen and used, and put the rest
            // of the window back while it is on screen.
            bool game = KeepGameDialogs(gui);
            _root.gameObject.SetActive(true);
            Open = true;
            _group.alpha = game ? 0f : 1f;
            _group.blocksRaycasts = !game;
            _group.interactable = !game;
            if (game)
            {
                // A release after the dialog closes must not pair with a press from before it
                // opened.
                _pressed = (null, -1, -1);
                _quietUntil = Time.frameCount + 1;
                Tooltip.Hide();
                return;
            }

            // Layout runs first so the mouse is hit-tested against this frame's grid positions.
            // Drag drawing follows so the icon shows what the click just picked up.
            Refresh(gui, player);
            HandleMouse(gui, player);
            UpdateDrag(gui);
            _crafting?.Tick(gui, player);
        }

        protected override void Restore()
        {
            Close();
            InventoryGui gui = InventoryGui.instance;
            if (gui != null && gui.m_inventoryRoot != null) Hide.On(gui.m_inventoryRoot.gameObject);
        }

        private void Close()
        {
            _pressed = (null, -1, -1);
            // Already closed with nothing visible: the only work needed is the cleared press
            // above.
            if (!Open && (_root == null || !_root.gameObject.activeSelf)) return;
            Open = false;
            Tooltip.Hide();
            if (_root != null) _root.gameObject.SetActive(false);
        }

        // Every game window that can be open while this one is showing. Without
        // one of these the dialog either sits behind us or takes every click.
        private static bool KeepGameDialogs(InventoryGui gui) =>
            Keep(gui.m_splitDialog != null ? gui.m_splitDialog.gameObject : null) |
            Keep(gui.m_skillsDialog != null ? gui.m_skillsDialog.gameObject : null) |
            Keep(gui.m_textsDialog != null ? gui.m_textsDialog.gameObject : null) |
            Keep(gui.m_trophiesPanel) |
            Keep(gui.m_variantDialog != null ? gui.m_variantDialog.gameObject : null);

        /// <summary>
        /// An active dialog is excepted from hiding and reported. An inactive one has any exception
        /// released.
        /// </summary>
        private static bool Keep(GameObject dialog)
        {
            if (dialog == null) return false;
            if (dialog.activeInHierarchy)
            {
                Hide.Except(dialog);
                return true;
            }
            Hide.Release(dialog);
            return false;
        }

        // ---------------------------------------------------------------
        // Build: one window.
        // ---------------------------------------------------------------
        private void Build(InventoryGui gui)
        {
            bool cs = Plugin.Cs;
            _root = Overlay.Create("Inventory", Overlay.Window);
            _panel = Widgets.Box(_root, "Inventory", Style.Panel, true);
            // Starting size only. Refresh resizes the panel every frame.
            Widgets.Place(_panel, Vector2.zero, new Vector2(1200f, 700f), Anchor.Center);
            Style.Frame(_panel, false);

            _title = Widgets.Label(_panel, UiText.Inventory(cs), 24f, Style.Gold, TextAlignmentOptions.MidlineLeft);
            Style.TitleCaps(_title);
            Widgets.Place(_title.rectTransform, new Vector2(Pad, -16f), new Vector2(360f, 32f), Anchor.TopLeft);

            _slotsLine = Widgets.Label(_panel, string.Empty, 14f, Style.Quiet, TextAlignmentOptions.MidlineLeft);
            Widgets.Place(_slotsLine.rectTransform, new Vector2(Pad, -48f), new Vector2(300f, 20f), Anchor.TopLeft);

            _stats = Widgets.Label(_panel, string.Empty, 16f, Style.Body, TextAlignmentOptions.MidlineRight);
            _weight = Widgets.Bar(_panel, Style.Gold, false);

            // Armour is one readable number at the head of the inventory.
            _armorBox = Widgets.Box(_panel, "Armor", Style.PanelSoft, true);
            // The armour box must not swallow pointer events meant for the grid or tooltip.
            _armorBox.GetComponent<Image>().raycastTarget = false;
            Style.Rounded(_armorBox.GetComponent<Image>());
            Style.Outline(_armorBox, Style.Edge, 0f);
            var armorTitle = Widgets.Label(_armorBox, UiText.Armor(cs).ToUpperInvariant(), 12f, Style.Quiet, TextAlignmentOptions.Center);
            armorTitle.characterSpacing = 4f;
            Widgets.Place(armorTitle.rectTransform, new Vector2(0f, -4f), new Vector2(110f, 16f), Anchor.TopCenter);
            _armorValue = Widgets.Label(_armorBox, string.Empty, 22f, Style.Gold, TextAlignmentOptions.Center);
            Widgets.Place(_armorValue.rectTransform, new Vector2(0f, 3f), new Vector2(110f, 28f), Anchor.BottomCenter);

            // Both grids read gui through these lambdas, which is why a new gui forces a rebuild.
            _player = new GridView(_panel, () => gui.m_playerGrid);
            _container = new GridView(_panel, () => GameInventory.ContainerGrid(gui));

            _containerTitle = Widgets.Label(_panel, string.Empty, 24f, Style.Gold, TextAlignmentOptions.MidlineLeft);
            _containerTitle.characterSpacing = 8f;
            _containerSlots = Widgets.Label(_panel, string.Empty, 14f, Style.Quiet, TextAlignmentOptions.MidlineLeft);

            _pvp = Widgets.MakeButton(_panel, UiText.Pvp(cs), TogglePvp, 16f);
            Widgets.Place(_pvp.transform, new Vector2(Pad, 14f), new Vector2(110f, 36f), Anchor.BottomLeft);
            Widgets.Place(Widgets.MakeButton(_panel, UiText.Skills(cs), () => gui.OnOpenSkills(), 16f).transform,
                new Vector2(142f, 14f), new Vector2(130f, 36f), Anchor.BottomLeft);
            Widgets.Place(Widgets.MakeButton(_panel, UiText.Trophies(cs), () => gui.OnOpenTrophies(), 16f).transform,
                new Vector2(280f, 14f), new Vector2(120f, 36f), Anchor.BottomLeft);
            Widgets.Place(Widgets.MakeButton(_panel, UiText.Texts(cs), () => gui.OnOpenTexts(), 16f).transform,
                new Vector2(408f, 14f), new Vector2(110f, 36f), Anchor.BottomLeft);

            _containerButtonRow = Widgets.Holder(_panel, "Container buttons");
            // Refresh places these right to left from the last entry, so the visible left-to-right
            // order follows this list order. A rebuild starts the list afresh.
            _containerButtons.Clear();
            _containerButtons.Add(new Mirror(_containerButtonRow, () => gui.m_takeAllButton, string.Empty, 15f));
            _containerButtons.Add(new Mirror(_containerButtonRow, () => gui.m_stackAllButton, string.Empty, 15f));
            _containerButtons.Add(new Mirror(_containerButtonRow, () => gui.m_dropButton, string.Empty, 15f));

            Widgets.Place(Widgets.MakeButton(_panel, UiText.Close(cs), () => gui.Hide(), 16f).transform,
                new Vector2(-24f, 14f), new Vector2(120f, 36f), Anchor.BottomRight);

            CraftArea = Widgets.Holder(_panel, "Crafting");
            _crafting = new Crafting(CraftArea);

            // Parented to the overlay root rather than the panel, so the icon can follow the
            // pointer outside the window.
            _dragIcon = Widgets.Icon(_root, 56f);
            _dragCount = Widgets.Label(_dragIcon.transform, string.Empty, 14f, Style.Body, TextAlignmentOptions.BottomRight);
            Widgets.Place(_dragCount.rectTransform, new Vector2(-2f, 2f), new Vector2(56f, 18f), Anchor.BottomRight);
            _dragIcon.gameObject.SetActive(false);

            // Built last, so the tooltip is the latest child of the root at build time.
            Tooltip.Build(_root);
        }

        // ---------------------------------------------------------------
        // Refresh: slot size, columns, height and text from the same facts.
        // ---------------------------------------------------------------
        private void Refresh(InventoryGui gui, Player player)
        {
            bool cs = Plugin.Cs;
            Container chest = GameInventory.CurrentContainer(gui);
            // A container counts only if its grid has rows. An open container with no grid yet is
            // laid out as no chest.
            bool hasChest = chest != null && _container.Rows() > 0;
            // Rows take the taller grid and columns add up. For example, player 8x4 plus chest 6x5
            // gives 5 rows and 14 columns.
            int rows = Mathf.Max(_player.Rows(), hasChest ? _container.Rows() : 0);
            int columns = _player.Columns() + (hasChest ? _container.Columns() : 0);

            Vector2 screen = Overlay.Size(_root);
            // Horizontal space not taken by slots: pads, the gap between grids and the crafting
            // column. That is 24+36+24+450+24 = 558 with a chest, 522 without.
            float craft = Pad + (hasChest ? ColumnGap : 0f) + Pad + CraftWidth + Pad;
            // The slot size is fitted to the screen less a 40-unit margin each way, with height
            // also capped at MaxHeight.
            float size = GridLayout.SlotSizeToFit(rows, columns, hasChest ? 2 : 1, GridView.Gap,
                craft, 138f, screen.x - 40f, Mathf.Min(MaxHeight, screen.y - 40f), Preferred);

            ItemDrop.ItemData dragged = GameInventory.DragItem(gui);
            // Only the player grid gets ammo marking.
            _player.Refresh(size, dragged, AmmoInUse(Player.m_localPlayer));
            (float pw, float ph) = _player.Size;
            Widgets.Place(_player.Root, new Vector2(Pad, -Header), new Vector2(pw, ph), Anchor.TopLeft);
            // Width of the grid column, widened below when a chest sits beside the player grid.
            float gridArea = pw;

            _container.Root.gameObject.SetActive(hasChest);
            _containerTitle.gameObject.SetActive(hasChest);
            _containerSlots.gameObject.SetActive(hasChest);
            _containerButtonRow.gameObject.SetActive(hasChest);
            if (hasChest)
            {
                _container.Refresh(size, dragged);
                (float cw, float ch) = _container.Size;
                float x = Pad + pw + ColumnGap;
                Widgets.Place(_container.Root, new Vector2(x, -Header), new Vector2(cw, ch), Anchor.TopLeft);
                gridArea = pw + ColumnGap + cw;

                Inventory inv = chest.GetInventory();
                _containerTitle.text = Localization.instance.Localize(chest.m_name).ToUpperInvariant();
                Widgets.Place(_containerTitle.rectTransform, new Vector2(x, -16f), new Vector2(cw, 32f), Anchor.TopLeft);
                _containerSlots.text = UiText.Slots(cs, inv.NrOfItems(), inv.GetWidth() * inv.GetHeight());
                Widgets.Place(_containerSlots.rectTransform, new Vector2(x, -48f), new Vector2(cw, 20f), Anchor.TopLeft);
                Widgets.Place(_containerButtonRow, new Vector2(x, 14f), new Vector2(cw, 36f), Anchor.BottomLeft);

                float bx = 0f;
                // Walks the list backwards, anchoring each shown button at the row's right edge
                // and stepping 130 left (124 wide plus 6 gap). With all three shown, drop is at 0,
                // stack-all at -130 and take-all at -260.
                for (int k = _containerButtons.Count - 1; k >= 0; k--)
                {
                    Mirror button = _containerButtons[k];
                    // A button is hidden when its mirror reports it unavailable or its caption is
                    // empty.
                    if (button.Tick(false) && !string.IsNullOrEmpty(Widgets.Caption(button.Button)))
                    {
                        Widgets.Place(button.Rect, new Vector2(-bx, 0f), new Vector2(124f, 36f), Anchor.TopRight);
                        bx += 130f;
                    }
                    else button.Button.gameObject.SetActive(false);
                }
            }

            // Grow the window downwards too, so the Close row is never pushed off screen.
            float needed = GridLayout.WindowHeight(rows, size, GridView.Gap, 138f);
            float width = Pad + gridArea + Pad + CraftWidth + Pad;
            // Height never drops below 620, even for very short grids.
            _panel.sizeDelta = new Vector2(width, Mathf.Max(needed, 620f));
            // The crafting column spans the panel height less the top pad and the footer, so it
            // stops above the button row.
            Widgets.Place(CraftArea, new Vector2(-Pad, -Pad), new Vector2(CraftWidth, _panel.sizeDelta.y - Pad - Footer), Anchor.TopRight);

            // Stats.
            Inventory playerInventory = player.GetInventory();
            float maxCarry = player.GetMaxCarryWeight();
            float carry = playerInventory.GetTotalWeight();
            _armorValue.text = Mathf.RoundToInt(player.GetBodyArmor()).ToString(CultureInfo.InvariantCulture);
            // Centred over the player grid: x is the grid's midpoint and the pivot is set to
            // top-centre.
            Widgets.Place(_armorBox, new Vector2(Pad + pw / 2f, -14f), new Vector2(110f, 52f), Anchor.TopLeft);
            _armorBox.pivot = new Vector2(0.5f, 1f);
            _stats.text = UiText.Weight(cs) + "  " + Mathf.RoundToInt(carry).ToString(CultureInfo.InvariantCulture) +
                          "/" + Mathf.RoundToInt(maxCarry).ToString(CultureInfo.InvariantCulture);
            // Turns to the warning colour only when carry weight is strictly above the limit.
            _stats.color = carry > maxCarry ? Style.Bad : Style.Body;
            // The right-top pivot set next makes this x the right edge, so the weight text and bar
            // line up with the player grid's right side.
            Widgets.Place(_stats.rectTransform, new Vector2(Pad + pw, -18f), new Vector2(pw * 0.3f, Pad), Anchor.TopLeft);
            _stats.rectTransform.pivot = new Vector2(1f, 1f);
            Widgets.Place(_weight.Root, new Vector2(Pad + pw, -48f), new Vector2(200f, 6f), Anchor.TopLeft);
            _weight.Root.pivot = new Vector2(1f, 1f);
            _weight.Set(HudMath.Fraction(carry, maxCarry));

            _slotsLine.text = UiText.Slots(cs, playerInventory.NrOfItems(), playerInventory.GetWidth() * playerInventory.GetHeight());

            // Copies the game toggle's availability and state onto our button, which only reflects
            // it.
            Toggle pvp = gui.m_pvp;
            if (pvp != null && _pvp != null)
            {
                _pvp.interactable = pvp.interactable;
                _pvp.GetComponent<Image>().color = pvp.isOn ? Style.Selected : Style.Button;
            }

            Hover(gui);
        }

        private void Hover(InventoryGui gui)
        {
            // No tooltip while something is held.
            if (GameInventory.DragItem(gui) != null) { Tooltip.Hide(); return; }
            SlotView slot = SlotUnderPointer(out _, out _, out _);
            // With no item under the pointer, the tooltip is kept only if the crafting list says
            // it is showing its own.
            if (slot?.Item != null) Tooltip.Show(slot.Item, slot.Root);
            else if (_crafting == null || !_crafting.ShowsTooltip)
                Tooltip.Hide();
        }

        private SlotView SlotUnderPointer(out GridView view, out int x, out int y)
        {
            view = null;
            y = x = -1;
            // Player grid first, then container. The first grid hit wins, and inactive ones are
            // skipped.
            foreach (GridView g in new[] { _player, _container })
            {
                if (g == null || !g.Root.gameObject.activeInHierarchy) continue;
                (int, int)? hit = g.Hit();
                if (hit.HasValue)
                {
                    view = g;
                    x = hit.Value.Item1;
                    y = hit.Value.Item2;
                    return g.SlotAt(x, y);
                }
            }
            // Nothing hit: view is null and both coordinates are -1.
            return null;
        }

        // ---------------------------------------------------------------
        // Mouse: calls the game's own methods so merging, swapping and splits match Valheim.
        // ---------------------------------------------------------------
        private void HandleMouse(InventoryGui gui, Player player)
        {
            bool down = Pointer.LeftDown;
            bool up = Pointer.LeftUp;
            bool right = Pointer.RightDown;
            if (!down && !up && !right) return;
            // Swallows input during the quiet frame that follows a game dialog.
            if (Time.frameCount <= _quietUntil) return;

            SlotUnderPointer(out GridView view, out int x, out int y);
            bool dragging = GameInventory.DragItem(gui) != null;
            bool onPanel = Pointer.Over(_panel);
            InventoryGrid grid = view?.Grid;

            // Splitting a stack belongs to the game's own dialog, not to the dragged copy.
            if (right)
            {
                // A right click while holding an item does nothing, so the game's split dialog
                // only opens on an unheld stack.
                if (grid != null && !dragging) GameInventory.RightClick(grid, x, y);
                return;
            }

            if (down)
            {
                // A press off every grid cancels the pending press. If an item is held and the
                // pointer is off the window and off any game dialog, the item is dropped into the
                // world.
                if (grid == null)
                {
                    _pressed = (null, -1, -1);
                    if (dragging && !onPanel && !OverGameDialog(gui)) GameInventory.DropOutside(gui);
                    return;
                }
                // While holding an item the press always places it. Otherwise Ctrl moves the stack
                // and Shift splits it.
                InventoryGrid.Modifier mod =
                    dragging ? InventoryGrid.Modifier.Select :
                    Pointer.Ctrl ? InventoryGrid.Modifier.Move :
                    Pointer.Shift ? InventoryGrid.Modifier.Split :
                    InventoryGrid.Modifier.Select;
                GameInventory.Select(grid, x, y, mod);
                _pressed = (view, x, y);
            }
            else if (dragging && _pressed.view != null)
            {
                if (grid != null)
                {
                    if (view != _pressed.view || x != _pressed.x || y != _pressed.y)
                        GameInventory.Select(grid, x, y, InventoryGrid.Modifier.Select);
                }
                else if (!onPanel && !OverGameDialog(gui))
                    GameInventory.DropOutside(gui);
                // Each release ends the press, whatever it did.
                _pressed = (null, -1, -1);
            }
        }

        // Only the game dialogs we never hide. Our own chrome near the window is not a dialog.
        private static bool OverGameDialog(InventoryGui gui) =>
            gui.m_splitDialog != null && gui.m_splitDialog.gameObject.activeInHierarchy ||
            gui.m_variantDialog != null && gui.m_variantDialog.gameObject.activeInHierarchy;

        private void UpdateDrag(InventoryGui gui)
        {
            ItemDrop.ItemData item = GameInventory.DragItem(gui);
            // A dragged item is a UI element too, and it follows the pointer off every grid.
            Hide.Off(GameInventory.DragObject(gui));
            _dragIcon.gameObject.SetActive(item != null);
            if (item == null) return;
            _dragIcon.sprite = item.GetIcon();
            // Moved to the end of the root's children so it draws over the window.
            _dragIcon.transform.SetAsLastSibling();
            int amount = GameInventory.DragAmount(gui);
            // A count is shown only for more than one item.
            _dragCount.text = amount > 1 ? amount.ToString(CultureInfo.InvariantCulture) : string.Empty;
            // Centred 18 right and 18 below the pointer, so it does not sit under the cursor.
            Widgets.Place(_dragIcon.rectTransform, Pointer.Local(_root) + new Vector2(18f, -18f), new Vector2(56f, 56f), Anchor.Center);
        }

        private void TogglePvp()
        {
            Toggle pvp = InventoryGui.instance != null ? InventoryGui.instance.m_pvp : null;
            // Flips the game's own toggle rather than local state. Refresh reads the result back
            // into the button's colour.
            if (pvp != null && pvp.interactable) pvp.isOn = !pvp.isOn;
        }

        // The piles currently being drawn from: the equipped bow's and the quiver's.
        private static ItemDrop.ItemData AmmoInUse(Player player)
        {
            // No player or inventory means nothing to mark.
            Inventory inv = player?.GetInventory();
            if (player == null || inv == null) return null;
            string type = player.GetCurrentWeapon()?.m_shared.m_ammoType;
            ItemDrop.ItemData quiver = player.GetAmmoItem();
            // The quiver item wins if it is still in the inventory and matches the weapon's ammo
            // type, or the weapon has no ammo type.
            if (quiver != null && inv.ContainsItem(quiver) &&
                (string.IsNullOrEmpty(type) || quiver.m_shared.m_ammoType == type)) return quiver;
            // Otherwise the inventory is asked for ammo of the weapon's type. There is none
            // without a type.
            return string.IsNullOrEmpty(type) ? null : inv.GetAmmoItem(type, null);
        }
    }
}
