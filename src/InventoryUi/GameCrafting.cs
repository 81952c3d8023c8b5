/*
 * Reads and drives the game's private recipe list through reflection handles resolved once, when
 * the class first loads. Available copies each entry's recipe, item and craftable flag into a
 * shared scratch list. Selected reads the chosen entry the same way, and Select hands a position
 * back to the game's SetRecipe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RuneChartUI.InventoryUi;

/// <summary>
/// The crafting tab's list and its selection. The list is private with a nested type holding the
/// row data, so it is read and driven by name.
///
/// Selecting goes through the game's own SetRecipe rather than writing the fields, so the
/// recipe, the level being built and the description it fills in all agree with one another.
/// </summary>
static class GameCrafting
{
    private static readonly Type PairType = AccessTools.Inner(typeof(InventoryGui), "RecipeDataPair");
    private static readonly FieldInfo AvailableField =
        AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
    private static readonly FieldInfo SelectedField =
        AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
    /// <summary>
    /// Read every frame through ShowDetails, so it uses a typed field ref rather than FieldInfo.
    /// </summary>
    private static readonly AccessTools.FieldRef<InventoryGui, float> CraftTimerRef =
        AccessTools.FieldRefAccess<InventoryGui, float>("m_craftTimer");
    private static readonly MethodInfo SetRecipeMethod =
        AccessTools.Method(typeof(InventoryGui), "SetRecipe", new[] { typeof(int), typeof(bool) });

    /// <summary>
    /// The nested entry type is found by name, and its three properties are read off each boxed
    /// entry.
    /// </summary>
    private static readonly PropertyInfo RecipeProperty = AccessTools.Property(PairType, "Recipe");
    private static readonly PropertyInfo ItemProperty = AccessTools.Property(PairType, "ItemData");
    private static readonly PropertyInfo CanCraftProperty = AccessTools.Property(PairType, "CanCraft");

    // Rebuilt every frame, so the list is reused rather than reallocated.
    private static readonly List<(Recipe recipe, ItemDrop.ItemData backing, bool canCraft)>
        Scratch = new List<(Recipe, ItemDrop.ItemData, bool)>();

    /// <summary>
    /// The list the game computed, in the order it shows it in. Empty when there is nothing to
    /// craft.
    /// </summary>
    public static IReadOnlyList<(Recipe recipe, ItemDrop.ItemData backing, bool canCraft)> Available(InventoryGui gui)
    {
        // Every call returns this same list and the next call clears it, so callers must copy what
        // they keep, as Crafting does into its rows.
        Scratch.Clear();
        // A null field, or one that is not a list, yields the empty list.
        if (!(AvailableField.GetValue(gui) is IList list)) return Scratch;

        foreach (object entry in list)
        {
            if (entry == null) continue;
            Recipe recipe = RecipeProperty.GetValue(entry) as Recipe;
            // The cast to object makes this a plain reference test, bypassing any == overload on
            // Recipe.
            if ((object)recipe == null) continue;
            Scratch.Add((
                recipe,
                ItemProperty.GetValue(entry) as ItemDrop.ItemData,
                (bool)CanCraftProperty.GetValue(entry)));
        }
        return Scratch;
    }

    /// <summary>The selected recipe and the item it is being built for, either may be null.</summary>
    public static (Recipe recipe, ItemDrop.ItemData backing) Selected(InventoryGui gui)
    {
        object entry = SelectedField.GetValue(gui);
        // With nothing selected, both parts are null.
        if (entry == null) return (null, null);
        return (RecipeProperty.GetValue(entry) as Recipe, ItemProperty.GetValue(entry) as ItemDrop.ItemData);
    }

    /// <summary>Selects an entry of <see cref="Available"/> by its position.</summary>
    public static void Select(InventoryGui gui, int index) => SetRecipeMethod.Invoke(gui, new object[] { index, false });

    /// <summary>The game's craft timer, negative when nothing is being crafted.</summary>
    public static float CraftTimer(InventoryGui gui) => CraftTimerRef(gui);

    /// <summary>
    /// Any tab other than the craft tab counts as the upgrade tab.
    /// </summary>
    public static bool InUpgradeTab(InventoryGui gui) => !gui.InCraftTab();
}
