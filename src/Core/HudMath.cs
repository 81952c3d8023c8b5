/*
 * Turns raw survival values into HUD quantities: a clamped bar fill, a wind arrow angle relative
 * to the camera, a whole wind percentage and whether the eitr row is shown. The arrow angle goes
 * through Normalize so it ends up in (-180, 180].
 */
using System;

namespace RuneChartUI.Core;

/// <summary>Pure arithmetic behind the survival HUD, kept out of Unity so it can be tested.</summary>
internal static class HudMath
{
    /// <summary>max-relative fill, clamped and NaN-safe: a broken value must not punch through the tube.</summary>
    public static float Fraction(float value, float max)
    {
        if (max <= 0f || float.IsNaN(value) || float.IsNaN(max)) return 0f;
        return Math.Max(0f, Math.Min(1f, value / max));
    }

    /// <summary>
    /// Wind arrow rotation in degrees from the wind vector, rebased onto the camera's
    /// yaw and normalized to (-180, 180].
    /// </summary>
    public static float WindArrowDegrees(float windX, float windZ, float camYawDegrees) =>
        Normalize((float)(-(Math.Atan2(windX, windZ) * 180.0 / Math.PI - camYawDegrees)));

    /// <summary>intensity → 0..100, clamped.</summary>
    public static int WindPercent(float intensity) =>
        (int)Math.Round(Math.Max(0f, Math.Min(1f, intensity)) * 100f);

    /// <summary>Hide the eitr row for non-casters.</summary>
    public static bool ShowEitr(float maxEitr) => maxEitr > 0f;

    public static float Normalize(float degrees)
    {
        // C#'s % keeps the sign of the dividend, so -190 stays -190 and is then lifted to 170,
        // while 540 becomes 180 and is kept as is.
        float d = degrees % 360f;
        if (d > 180f) d -= 360f;
        else if (d <= -180f) d += 360f;
        return d;
    }
}
