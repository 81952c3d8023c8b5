/*
 * Caches typed field refs and one method handle for the game's private inventory members, resolved
 * once on first use, and exposes them as plain accessors. Select and RightClick act on a grid only
 * through the grid's own callbacks. They first look up the item at the given cell, so the game's
 * own click handling stays in charge.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RuneChartUI.InventoryUi;

/// <summary>
/// Access to the game's private inventory members, looked up once and reused. The grids and the
/// container stay the game's; this only gives us something to point at and something to read
/// back out of them.
/// </summary>
static class GameInventory
{
    /// <summary>
    /// Each ref is bound to a field of InventoryGui by its name and reads that field directly on
    /// the instance passed in.
    /// </summary>
    private static readonly AccessTools.FieldRef<InventoryGui, InventoryGrid> ContainerGridRef =
        AccessTools.FieldRefAccess<InventoryGui, InventoryGrid>("m_containerGrid");
    private static readonly AccessTools.FieldRef<InventoryGui, Container> CurrentContainerRef =
        AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");
    private static readonly AccessTools.FieldRef<InventoryGui, ItemDrop.ItemData> DragItemRef =
        AccessTools.FieldRefAccess<InventoryGui, ItemDrop.ItemData>("m_dragItem");
    private static readonly AccessTools.FieldRef<InventoryGui, int> DragAmountRef =
        AccessTools.FieldRefAccess<InventoryGui, int>("m_dragAmount");
    private static readonly AccessTools.FieldRef<InventoryGui, GameObject> DragGoRef =
        AccessTools.FieldRefAccess<InventoryGui, GameObject>("m_dragGo");

    /// <summary>
    /// Invoked through reflection with no arguments, so it fits a handler that takes none.
    /// </summary>
    private static readonly MethodInfo DropOutsideMethod =
        AccessTools.Method(typeof(InventoryGui), "OnDropOutside");

    /// <summary>The game's container grid.</summary>
    public static InventoryGrid ContainerGrid(InventoryGui gui) => ContainerGridRef(gui);

    /// <summary>The chest, cart, station or other storage now open, or null.</summary>
    public static Container CurrentContainer(InventoryGui gui) => CurrentContainerRef(gui);

    // Read on every frame that drags, so these are field refs rather than reflection.

    public static ItemDrop.ItemData DragItem(InventoryGui gui) => DragItemRef(gui);
    public static int DragAmount(InventoryGui gui) => DragAmountRef(gui);
    public static GameObject DragObject(InventoryGui gui) => DragGoRef(gui);

    /// <summary>
    /// Drops whatever is on the cursor into the world through the game's own drop-outside
    /// handler.
    /// </summary>
    public static void DropOutside(InventoryGui gui) => DropOutsideMethod.Invoke(gui, null);

    /// <summary>
    /// Selects the stack at (x, y) in a grid by calling the grid's own selection callback with
    /// the given modifier.
    /// </summary>
    public static void Select(InventoryGrid grid, int x, int y, InventoryGrid.Modifier modifier)
    {
        // A grid without an inventory, or an empty cell, gives a null item. It is still passed on,
        // so the callback sees the cell even when nothing is in it.
        ItemDrop.ItemData item = grid.GetInventory()?.GetItemAt(x, y);
        // Nothing happens when the grid has no selection callback.
        grid.m_onSelected?.Invoke(grid, item, new Vector2i(x, y), modifier);
    }

    /// <summary>Equips or uses the stack at (x, y), as right-clicking it does.</summary>
    public static void RightClick(InventoryGrid grid, int x, int y)
    {
        ItemDrop.ItemData item = grid.GetInventory()?.GetItemAt(x, y);
        // Unlike Select, empty cells are ignored here, and so is a grid with no right-click
        // callback.
        if (item != null) grid.m_onRightClick?.Invoke(grid, item, new Vector2i(x, y));
    }
}
