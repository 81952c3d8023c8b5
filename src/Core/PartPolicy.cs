/*
 * Makes the part runner's per-part decisions from plain booleans and build stamps: whether a part
 * runs, shows, must be restored or is stale, and whether a key is being reported for the first
 * time. The only state across calls is the set the caller passes to LogOnce.
 */
namespace RuneChartUI.Core;

/// <summary>Pure plan for the part runner; Unity invocation lives in the shell.</summary>
internal static class PartPolicy
{
    public static bool ShouldRun(bool enabled, bool failed) => enabled && !failed;

    /// <summary>Adds the key when absent; returns true only on the first report.</summary>
    public static bool LogOnce(System.Collections.Generic.HashSet<string> seen, string key) => seen.Add(key);

    /// <summary>A wanted part is visible only once the game says its panel is ready.</summary>
    public static bool Visible(bool active, bool interactable) => active && interactable;

    /// <summary>True exactly when a Part changed from wanted to unwanted.</summary>
    public static bool MustRestore(bool wasRunning, bool runsNow) => wasRunning && !runsNow;

    /// <summary>
    /// A stamp of 0 counts as never built and so is never stale; any other stamp that differs from
    /// the current one is stale.
    /// </summary>
    public static bool Stale(int builtFor, int current) => builtFor != 0 && builtFor != current;
}
