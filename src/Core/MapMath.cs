/*
 * Converts between world positions, map texture UV and pixels inside the on-screen map rect, and
 * tallies pins per type. WorldToMap centres the world on the texture, ToLocal maps a screen point
 * through a UV rect into local pixels, and CountByType builds a histogram of type indices. Nothing
 * is cached between calls.
 */
namespace RuneChartUI.Core;

/// <summary>
/// The world map's two coordinate spaces: world metres and the 0..1 UV of the map texture.
/// </summary>
internal static class MapMath
{
    /// <summary>World position → 0..1 UV, with no rotation — true north stays up.</summary>
    public static (float U, float V) WorldToMap(float x, float z, float pixelSize, float textureSize)
    {
        float half = textureSize / 2f;
        // The world origin lands at the texture centre: with pixelSize 12 and textureSize 2048, x
        // 0 gives U 0.5 and x 12288 gives U 1.0.
        return ((x / pixelSize + half) / textureSize, (z / pixelSize + half) / textureSize);
    }

    /// <summary>
    /// Screen → pixel relative to the mapped rect's bottom-left, or null when the point
    /// falls outside that rect or the UV rect has no size.
    /// </summary>
    public static (float x, float y)? ToLocal(float mx, float my, float uvX, float uvY, float uvW, float uvH, float width, float height)
    {
        if (uvW <= 0f || uvH <= 0f) return null;
        float px = (mx - uvX) / uvW * width;
        float py = (my - uvY) / uvH * height;
        // Points exactly on an edge count as inside the rect.
        return px < 0f || py < 0f || px > width || py > height ? null : (px, py);
    }

    /// <summary>Pins per pin-type index; out-of-range types are dropped, not thrown.</summary>
    public static int[] CountByType(System.Collections.Generic.IEnumerable<int> types, int typeCount)
    {
        var counts = new int[typeCount];
        foreach (int type in types)
            if (type >= 0 && type < typeCount)
                counts[type]++;
        return counts;
    }
}
