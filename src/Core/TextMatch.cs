/*
 * Reduces text to lowercase without combining accents, and tests whether every word of a query
 * appears in a name. Matches applies Fold to both sides, splits the query on spaces and checks
 * each word as an ordinal substring. An empty or blank query has no words, so it matches any name.
 */
using System;
using System.Text;
using System.Globalization;

namespace RuneChartUI.Core;

/// <summary>
/// Diacritic-free comparison. Player searches are usually typed plain, while
/// every localized item name carries the full Czech orthography.
/// </summary>
internal static class TextMatch
{
    /// <summary>Lowercase and diacritic-free, so "zelezo" finds "železo".</summary>
    public static string Fold(string s)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;

        // FormD splits "ž" into "z" plus a combining caron, which the loop below then drops.
        string decomposed = s.ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(decomposed.Length);
        foreach (char c in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                sb.Append(c);
        }
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>Every query word must occur inside the name.</summary>
    public static bool Matches(string name, string query)
    {
        string hay = Fold(name);
        foreach (string word in Fold(query).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (hay.IndexOf(word, StringComparison.Ordinal) < 0)
                return false;
        }
        return true;
    }
}
