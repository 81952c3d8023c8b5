/*
 * Checks the pure layout, compass, map, station, text and part-policy rules with fixed numbers and
 * expected results, with no engine step or world.
 */
using System.Collections.Generic;
using RuneChartUI.Core;
using Xunit;

namespace RuneChartUI.Tests;

// The pure rules in src/Core that the parts rest on.
public class CoreTests
{
    [Fact]
    public void GridHitAgreesWithSlotRectsAndMissesGaps()
    {
        var (x, y, _, _) = GridLayout.SlotRect(2, 1, 64f, 6f);
        Assert.Equal((2, 1), GridLayout.Hit(x + 1f, y + 1f, 8, 4, 64f, 6f));
        // Three units left of the slot's corner falls in the 6-wide gap before it, so no slot is
        // hit.
        Assert.Null(GridLayout.Hit(x - 3f, y + 1f, 8, 4, 64f, 6f));
        // 560 is eight columns of a 64 slot plus a 6 gap, so this point lies just past the last of
        // eight columns.
        Assert.Null(GridLayout.Hit(8 * 70f, 1f, 8, 4, 64f, 6f));
        Assert.Equal(24f, GridLayout.SlotSizeToFit(40, 40, 1, 6f, 500f, 138f, 800f, 600f, 64f));
    }

    [Fact]
    public void CompassOffsetsWrapAndMergeCrowdedMarks()
    {
        Assert.Equal(90f, CompassMath.Bearing(1f, 0f), 3);
        // 350 and 10 are 20 apart across north, so the offset wraps to -20 rather than +340 and is
        // scaled by the 90 given.
        Assert.Equal(-20f / 90f, CompassMath.Offset(350f, 10f, 90f)!.Value, 3);
        // A mark 180 away lies outside the 90 given, so it gets no offset.
        Assert.Null(CompassMath.Offset(180f, 0f, 90f));
        // Marks at 0.10 and 0.12 lie 0.02 apart, under 0.06, and merge, while 0.5 stays alone; the
        // merged group's nearest is b, whose second value of 20 is below a's 50.
        var groups = CompassMath.Merge(new List<CompassMark> { new(0.10f, 50f, "a", 0), new(0.12f, 20f, "b", 1), new(0.5f, 5f, "c", 2) }, 0.06f);
        Assert.Equal(2, groups.Count);
        Assert.Equal("b", groups[0].Nearest.Name);
        // 0.2 lies within 0.5 of the shown label at 0 and is hidden; 0.6 lies 0.6 away and is
        // shown.
        Assert.Equal(new[] { true, false, true }, CompassMath.LabelsShown(new[] { 0f, 0.2f, 0.6f }, 0.5f));
    }

    [Fact]
    public void MapLocalDropsPointsOutsideTheShownPart()
    {
        // The world origin lands at the map's centre.
        var (u, v) = MapMath.WorldToMap(0f, 0f, 64f, 256f);
        Assert.Equal((0.5f, 0.5f), (u, v));
        // The shown part spans 0.4 to 0.6 on each axis, so u 0.5 gives (0.5 - 0.4) / 0.2 × 100 =
        // 50 and v 0.55 gives 0.15 / 0.2 × 100 = 75; u 0.1 lies outside it and gives null.
        var local = MapMath.ToLocal(0.5f, 0.55f, 0.4f, 0.4f, 0.2f, 0.2f, 100f, 100f)!.Value;
        Assert.Equal(50f, local.x, 3);
        Assert.Equal(75f, local.y, 3);
        Assert.Null(MapMath.ToLocal(0.1f, 0.5f, 0.4f, 0.4f, 0.2f, 0.2f, 100f, 100f));
        // Type 1 is counted twice and type 2 once, while type 7 has no place among the 3 counted
        // and is dropped.
        Assert.Equal(new[] { 0, 2, 1 }, MapMath.CountByType(new[] { 1, 1, 2, 7 }, 3));
    }

    [Fact]
    public void StationTimesFollowFuelAndQueue()
    {
        Assert.Equal(50f, StationMath.SmelterSeconds(3, 30f, 10f, 4f, 2, true));
        Assert.Null(StationMath.SmelterSeconds(3, 30f, 0f, 1f, 2, true));
        Assert.Null(StationMath.FireSeconds(5f, 3f, true));
        Assert.Equal(0f, StationMath.FireSeconds(0f, 3f, false));
        // The empty entry is skipped, and names keep their first-seen order.
        Assert.Equal(new List<(string, int)> { ("Ore", 2), ("Tin", 1) }, StationMath.CountQueue(new[] { "Ore", "", "Tin", "Ore" }));
    }

    [Fact]
    public void TextMatchFoldsDiacriticsAndNeedsEveryWord()
    {
        // Case and accents are folded and each word of the query must be found; stul is not in the
        // name, and a blank query matches anything.
        Assert.True(TextMatch.Matches("Dřevěná postel", "drevena POST"));
        Assert.False(TextMatch.Matches("Dřevěná postel", "drevena stul"));
        Assert.True(TextMatch.Matches("anything", "   "));
        // The count is read from inside the game's colour tag, and having 3 of 5 is not enough.
        Assert.Equal(3, RecipeView.HaveFromGame("<color=red>3</color>/5"));
        Assert.False(RecipeView.Requirement(3, 5).Ok);
    }

    [Fact]
    public void PartPolicyRestoresOnlyARunningPartAndLogsOnce()
    {
        Assert.False(PartPolicy.ShouldRun(true, true));
        Assert.True(PartPolicy.MustRestore(true, false));
        Assert.False(PartPolicy.MustRestore(false, false));
        Assert.False(PartPolicy.Stale(0, 5));
        var seen = new HashSet<string>();
        // The same set is passed both times, so the first report of a name gives true and the
        // repeat gives false.
        Assert.True(PartPolicy.LogOnce(seen, "HUD"));
        Assert.False(PartPolicy.LogOnce(seen, "HUD"));
    }
}
