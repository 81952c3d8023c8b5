/*
 * Wraps a translation function with a dictionary keyed by source text, so Get translates each
 * distinct string once. When a miss arrives and more than 4000 entries are stored, the whole
 * dictionary is cleared before the new entry is added; this bounds memory at the cost of
 * translating again.
 */
using System;
using System.Collections.Generic;

namespace RuneChartUI.Core;

/// <summary>
/// Memoizes a translation function across frames, so text rebuilt every frame
/// while a tooltip is open is not translated again each time. Bounded by clearing
/// once it grows past its limit.
/// </summary>
internal sealed class TextCache
{
    private readonly Func<string, string> _translate;
    private readonly Dictionary<string, string> _done = new();

    public TextCache(Func<string, string> translate) => _translate = translate;

    /// <summary>Source text in, display text out; memoized.</summary>
    public string Get(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        if (!_done.TryGetValue(text, out string? done))
        {
            // The limit is checked only on a miss, so hits never clear the cache; right after a
            // clear, the new entry is the only one stored.
            if (_done.Count > 4000)
                _done.Clear();
            done = _translate(text);
            _done[text] = done;
        }
        return done;
    }
}
