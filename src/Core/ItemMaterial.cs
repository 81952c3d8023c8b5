/*
 * Sorts an item into an upgrade material family by scanning its prefab name for substrings. Of
 * walks the Rules table from the top and returns the family of the first token found anywhere in
 * the name, ignoring case. When a name holds tokens of two families, table order decides. A null
 * or empty name, or one that contains no token, gives None.
 */
using System;

namespace RuneChartUI.Core;

/// <summary>What an item's upgrade costs, by the material family its prefab names.</summary>
public enum MaterialKind { None, Bronze, Iron, Silver, Carapace, Flametal, Blackmetal, Leather, Bone, Root, Wood, Flint, Stone }

/// <summary>
/// Which material family an item belongs to, by tokens in its prefab name.
/// Matched in order, so the longer/more specific name is listed before any token it contains.
/// </summary>
public static class ItemMaterial
{
    /// <summary>
    /// Order is the whole rule: a name containing both "iron" and "hammer" resolves to Iron because
    /// the wood tokens come last, and one containing both "stone" and "bone" resolves to Stone.
    /// </summary>
    private static readonly (string Token, MaterialKind Kind)[] Rules =
    {
        ("flametal", MaterialKind.Flametal), ("ashland", MaterialKind.Flametal), ("charred", MaterialKind.Flametal),
        ("carapace", MaterialKind.Carapace), ("chitin", MaterialKind.Carapace), ("mistwalker", MaterialKind.Carapace),
        ("jotun", MaterialKind.Carapace), ("feather", MaterialKind.Carapace), ("spinesnap", MaterialKind.Carapace),
        ("blackmetal", MaterialKind.Blackmetal), ("padded", MaterialKind.Blackmetal), ("needle", MaterialKind.Blackmetal),
        ("arbalest", MaterialKind.Blackmetal),
        ("silver", MaterialKind.Silver), ("wolf", MaterialKind.Silver), ("drake", MaterialKind.Silver),
        ("fang", MaterialKind.Silver), ("frostner", MaterialKind.Silver), ("serpent", MaterialKind.Silver),
        ("iron", MaterialKind.Iron), ("banded", MaterialKind.Iron),
        ("elder", MaterialKind.Root), ("root", MaterialKind.Root),
        ("bronze", MaterialKind.Bronze), ("copper", MaterialKind.Bronze), ("cultivator", MaterialKind.Bronze),
        ("flint", MaterialKind.Flint),
        ("stone", MaterialKind.Stone),
        ("antler", MaterialKind.Bone), ("bone", MaterialKind.Bone),
        ("leather", MaterialKind.Leather), ("troll", MaterialKind.Leather), ("rags", MaterialKind.Leather),
        ("club", MaterialKind.Wood), ("hammer", MaterialKind.Wood), ("torch", MaterialKind.Wood),
        ("hoe", MaterialKind.Wood), ("bow", MaterialKind.Wood), ("shieldwood", MaterialKind.Wood),
        ("finewood", MaterialKind.Wood),
    };

    public static MaterialKind Of(string prefabName)
    {
        if (string.IsNullOrEmpty(prefabName))
            return MaterialKind.None;
        // The comparison is ordinal and ignores case, and the loop returns on the first hit, so
        // later rules are never consulted once one matches.
        foreach (var (token, kind) in Rules)
            if (prefabName.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
                return kind;
        return MaterialKind.None;
    }
}
