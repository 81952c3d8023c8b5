/*
 * Works out a list's next scroll offset from one wheel event: it moves by a fixed step and clamps
 * the result to the content's overflow.
 */
namespace RuneChartUI.Core;

/// <summary>
/// One rule for wheel scrolling every list this mod owns: one step per notch,
/// clamped between zero and the content's overflow.
/// </summary>
public static class WheelScroll
{
    /// <summary>New scroll offset for one wheel notch; positive content overflow only.</summary>
    public static float Next(float offset, float wheel, float step, float contentHeight, float viewHeight)
    {
        float max = contentHeight > viewHeight ? contentHeight - viewHeight : 0f;
        // Only the sign of the wheel value counts; with content 500, view 300 and step 40, an
        // offset of 180 scrolled down clamps to 200.
        float next = wheel > 0 ? offset - step : wheel < 0 ? offset + step : offset;
        return next < 0 ? 0 : next > max ? max : next;
    }
}
