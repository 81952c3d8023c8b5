/*
 * Formats an ingredient's have/need text with invariant digits and reads the have count back out
 * of the game's own formatted text. HaveFromGame removes everything between angle brackets, then
 * takes the first number-slash-number pair.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace RuneChartUI.Core;

/// <summary>
/// Display logic for a recipe ingredient line: the have/need text and whether
/// the requirement is met.
/// </summary>
internal static class RecipeView
{
    /// <summary>Have-first ("X/N") with the real have/need color, for any list box.</summary>
    public static (string Text, bool Ok) Requirement(int have, int need) =>
        ($"{have.ToString(CultureInfo.InvariantCulture)}/{need.ToString(CultureInfo.InvariantCulture)}", have >= need);

    /// <summary>
    /// The have read out of the game's own formatted requirement text ("have/need"),
    /// with rich-text tags stripped first; null when no such pair is found.
    /// </summary>
    public static int? HaveFromGame(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        // For "<color=red>3</color> / 10" the tags are removed first, leaving "3 / 10", and group
        // 1 yields 3; whitespace around the slash is allowed.
        var m = Regex.Match(Regex.Replace(text, "<[^>]*>", string.Empty), @"(\d+)\s*/\s*\d+");
        return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : null;
    }
}
