/*
 * Derives station readouts from values the caller reads off the game: smelter time left, fire time
 * left and the queue grouped by item. SmelterSeconds first limits the queue to the products the
 * fuel can pay for, then multiplies by the cycle time and subtracts the progress already made.
 */
using System;
using System.Collections.Generic;

namespace RuneChartUI.Core;

/// <summary>Pure readouts of smelter/hearth/kiln state; Unity field reads stay with the callers.</summary>
internal static class StationMath
{
    /// <summary>
    /// Remaining seconds for the queued products that can still be processed, where
    /// `bakeTimer` is the current cycle's progress; null when nothing can be processed.
    /// </summary>
    public static float? SmelterSeconds(int queue, float secPerProduct, float bakeTimer, float fuel, int fuelPerProduct, bool usesFuel)
    {
        int processable = queue;
        if (usesFuel)
        {
            int byFuel = fuelPerProduct > 0 ? (int)Math.Floor(fuel / fuelPerProduct) : queue;
            // With queue 5, fuel 7 and 2 fuel per product, only 3 products can burn; at 30 s each
            // with 10 s already baked, 80 s remain. A non-positive fuel cost leaves the queue
            // unlimited.
            processable = Math.Min(queue, byFuel);
        }
        return processable <= 0 ? null : Math.Max(0f, processable * secPerProduct - bakeTimer);
    }

    /// <summary>Null only for a true infinite-fuel unit; an empty finite fire returns a real 0s.</summary>
    public static float? FireSeconds(float fuel, float secPerFuel, bool infinite) =>
        infinite ? null : fuel <= 0f ? 0f : fuel * secPerFuel;

    /// <summary>Collapses the item list into (item, count) pairs in first-seen order; empty ids are skipped.</summary>
    public static List<(string Item, int Count)> CountQueue(IEnumerable<string> items)
    {
        var list = new List<(string Item, int Count)>();
        foreach (string item in items)
        {
            if (string.IsNullOrEmpty(item))
                continue;
            // A linear search using ordinal string equality keeps first-seen order without a
            // separate index.
            int i = list.FindIndex(entry => entry.Item == item);
            if (i >= 0)
                list[i] = (item, list[i].Count + 1);
            else
                list.Add((item, 1));
        }
        return list;
    }
}
