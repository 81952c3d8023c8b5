/*
 * Returns the mod's fixed interface strings in Czech or English, picked by a flag passed to each
 * method, plus a few composed readouts: station level, day and clock, wind, item quality and
 * storage use. Every label goes through T, which only picks one of two literals. Numbers joined
 * with + use the current culture's default integer formatting; Quality formats with the invariant
 * culture.
 */
using System.Globalization;

namespace RuneChartUI.Core;

/// <summary>The mod's own strings, and nothing the game already knows how to say.</summary>
internal static class UiText
{
    /// <summary>
    /// Nothing is looked up, so adding a label means adding a method that carries both spellings.
    /// </summary>
    private static string T(bool cs, string czech, string english) => cs ? czech : english;

    // --- menu and picker buttons -------------------------------------------------
    public static string Inventory(bool cs) => T(cs, "Inventář", "Inventory");
    public static string Craft(bool cs) => T(cs, "Vyrobit", "Craft");
    public static string Upgrade(bool cs) => T(cs, "Vylepšit", "Upgrade");
    public static string Repair(bool cs) => T(cs, "Opravit", "Repair");
    public static string Style(bool cs) => T(cs, "Vzhled", "Style");
    public static string Requires(bool cs) => T(cs, "Potřebuje", "Requires");
    /// <summary>Station name joined with its level; one formula for every button.</summary>
    public static string Station(bool cs, string name, int level) => name + " · " + T(cs, "úroveň ", "level ") + level;
    public static string HandCraft(bool cs) => T(cs, "Výroba v ruce", "Hand crafting");

    // --- item list header --------------------------------------------------------
    public static string Weight(bool cs) => T(cs, "Váha", "Weight");
    public static string Armor(bool cs) => T(cs, "Brnění", "Armor");

    // --- grid Search row ---------------------------------------------------------
    public static string Search(bool cs) => T(cs, "Hledat…", "Search…");

    // --- station tooltips --------------------------------------------------------
    public static string NoFuel(bool cs) => T(cs, "Bez paliva", "No fuel");
    public static string Empty(bool cs) => T(cs, "Prázdné", "Empty");
    public static string Fuel(bool cs) => T(cs, "Palivo", "Fuel");
    public static string Queue(bool cs) => T(cs, "Ve frontě", "Queued");
    public static string TimeLeft(bool cs) => T(cs, "Zbývá", "Time left");
    public static string Burning(bool cs) => T(cs, "Hoří", "Burning");

    // --- status HUD --------------------------------------------------------------
    public static string Day(int day, string clock, bool cs) => T(cs, "Den ", "Day ") + day + " · " + clock;
    /// <summary>
    /// A space comes before the percent sign in both languages, so 40 gives "Wind 40 %".
    /// </summary>
    public static string Wind(bool cs, int percent) => T(cs, "Vítr ", "Wind ") + percent + " %";

    // --- map pin editor ----------------------------------------------------------
    public static string NewPin(bool cs) => T(cs, "Nová značka", "New pin");
    public static string PinName(bool cs) => T(cs, "Jméno značky…", "Pin name…");
    public static string Save(bool cs) => T(cs, "Uložit", "Save");
    public static string Cancel(bool cs) => T(cs, "Zrušit", "Cancel");

    // --- inventory selector ------------------------------------------------------
    public static string Menu(bool cs) => T(cs, "Menu", "Menu");

    // --- menu take-over panes and their own headings ----------------------------
    public static string Skills(bool cs) => T(cs, "Dovednosti", "Skills");
    public static string Trophies(bool cs) => T(cs, "Trofeje", "Trophies");
    public static string Texts(bool cs) => T(cs, "Texty", "Texts");
    public static string Pvp(bool cs) => T(cs, "PvP", "PvP");
    public static string Use(bool cs) => T(cs, "Použít", "Use");
    /// <summary>"2/4", language-neutral; empty when there is no quality above one.</summary>
    public static string Quality(int quality, int max) => max > 1 ? quality.ToString(CultureInfo.InvariantCulture) + "/" + max.ToString(CultureInfo.InvariantCulture) : string.Empty;
    /// <summary>The quality above with the "level" word; empty when there is no quality.</summary>
    public static string Level(bool cs, int quality, int max) => max > 1 ? T(cs, "úroveň ", "level ") + Quality(quality, max) : string.Empty;
    public static string Close(bool cs) => T(cs, "Zavřít", "Close");

    // --- world map take-over -----------------------------------------------------
    public static string Map(bool cs) => T(cs, "Mapa světa", "World map");
    public static string Character(bool cs) => T(cs, "Postava", "Character");
    public static string Cursor(bool cs) => T(cs, "Kurzor", "Cursor");
    public static string UnderCursor(bool cs) => T(cs, "Pod kurzorem", "Under cursor");
    public static string ToPlayer(bool cs) => T(cs, "Na hráče", "To player");
    /// <summary>
    /// One line holds all of the map's mouse and key hints, with middle dots between them.
    /// </summary>
    public static string MapHints(bool cs) => T(cs, "Dvojklik: značka · Pravé tl.: smazat · Prostřední: ping · M: zavřít", "Double-click: pin · Right-click: remove · Middle-click: ping · M: close");
    public static string SharePosition(bool cs) => T(cs, "Sdílet polohu", "Share position");
    public static string Build(bool cs) => T(cs, "Stavění", "Building");
    /// <summary>Column header over the full-text matches of the current query.</summary>
    public static string AllResults(bool cs) => T(cs, "Výsledky hledání", "Search results");
    /// <summary>"obsazeno 47/216" — the used/total readout under a storage grid.</summary>
    public static string Slots(bool cs, int used, int total) => T(cs, "obsazeno ", "used ") + used + "/" + total;
}
