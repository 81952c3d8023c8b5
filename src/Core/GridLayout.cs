/*
 * Computes item-grid geometry from a slot edge and a gap: slot rectangles, total grid size, window
 * height, a slot size that fits a given space, and the side a tooltip anchors to. Hit runs the
 * other way and maps a point back to a slot. Every position uses the same pitch of slot plus gap,
 * and Span adds gaps only between slots, so SlotRect, GridSize and Hit agree on where each slot
 * starts and ends. No state is kept between calls.
 */
using System;

namespace RuneChartUI.Core;

/// <summary>
/// Stateless geometry of an item grid: where a slot sits, how big the grid is and
/// which slot a cursor position belongs to. These functions keep that geometry in
/// one place so the renderer only paints and the input handler only asks.
/// </summary>
internal static class GridLayout
{
    /// <summary>Left/bottom origin and size of a slot at (x, y).</summary>
    public static (float X, float Y, float Width, float Height) SlotRect(int x, int y, float slot, float gap) =>
        (x * (slot + gap), y * (slot + gap), slot, slot);

    /// <summary>Total extent of a grid of slots, gaps included.</summary>
    public static (float Width, float Height) GridSize(int width, int height, float slot, float gap) =>
        (Span(width, slot, gap), Span(height, slot, gap));

    /// <summary>
    /// Slot under a point counted from the grid's origin, or null when the point
    /// falls outside the grid or into a gap.
    /// </summary>
    public static (int X, int Y)? Hit(float px, float py, int width, int height, float slot, float gap)
    {
        // Negative coordinates are rejected first because the integer cast truncates toward zero,
        // so a point at -5 would otherwise land in column 0.
        if (px < 0 || py < 0)
            return null;
        float step = slot + gap;
        int gx = (int)(px / step), gy = (int)(py / step);
        // A point in the gap after a slot is rejected: with slot 40 and gap 4 the step is 44, so
        // px 42 gives gx 0 and a remainder of 42, which exceeds 40, and the result is null.
        if (gx >= width || gy >= height || px - gx * step > slot || py - gy * step > slot)
            return null;
        return (gx, gy);
    }

    /// <summary>
    /// Adds the height of the given rows to the window's fixed chrome; zero rows yields the fixed
    /// height alone.
    /// </summary>
    public static float WindowHeight(int rows, float slot, float gap, float fixedHeight) =>
        fixedHeight + Span(rows, slot, gap);

    /// <summary>
    /// Slot edge that lets a grid of the given shape fit into the available rect,
    /// never larger than the preferred size and never below 24.
    /// </summary>
    public static float SlotSizeToFit(int rows, int columns, int grids, float gap,
        float fixedWidth, float fixedHeight, float maxWidth, float maxHeight, float preferred)
    {
        rows = Math.Max(1, rows);
        columns = Math.Max(1, columns);
        float byRows = (maxHeight - fixedHeight - (rows - 1) * gap) / rows;
        // One gap fewer is charged per grid, so grids placed side by side don't pay for a gap
        // across each boundary: 16 columns over 2 grids are charged 14 gaps.
        float byWidth = (maxWidth - fixedWidth - Math.Max(0, columns - Math.Max(1, grids)) * gap) / columns;
        // Floor for the binding constraint, and never above the preferred size.
        float fit = (float)Math.Floor(Math.Min(byRows, byWidth));
        // The lower bound of 24 wins even over a smaller preferred size, so the result can exceed
        // the available space when that space is tight.
        return Math.Max(24f, Math.Min(preferred, fit));
    }

    /// <summary>
    /// Side a hover tooltip anchors to: the slot's right when the tooltip fits on
    /// screen there, otherwise the slot's left.
    /// </summary>
    public static float TooltipX(float slotRight, float slotLeft, float width, float screenWidth) =>
        slotRight + 8f + width <= screenWidth ? slotRight + 8f : slotLeft - width - 8f;

    /// <summary>
    /// For 3 slots of 40 with gap 4 this gives 128; zero or negative counts give 0 instead of a
    /// negative gap total.
    /// </summary>
    private static float Span(int count, float slot, float gap) =>
        count > 0 ? count * slot + (count - 1) * gap : 0f;
}
