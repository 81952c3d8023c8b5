/*
 * Turns times, distances, counts and positions into the short strings the HUD shows. Every number
 * is written with the invariant culture, so digits and separators do not change with the player's
 * locale.
 */
using System;
using System.Globalization;

namespace RuneChartUI.Core
{
    /// <summary>
    /// How time and distance are written on the HUD, in one place so every
    /// widget says the same thing the same way.
    /// </summary>
    internal static class Format
    {
        /// <summary>Seconds until something runs out, as seconds, minutes, or hours and minutes.</summary>
        public static string Duration(float seconds)
        {
            // Zero, negative and NaN values all read as a dash.
            if (seconds <= 0f || float.IsNaN(seconds))
            {
                return "–";
            }
            if (seconds < 60f)
            {
                // Seconds round up, so 0.2 reads 1s. From 60 on, minutes are cut down instead: 119
                // reads 1m, and 3725 is 62 minutes, written 1h 02m.
                return ((int)Math.Ceiling(seconds)).ToString(CultureInfo.InvariantCulture) + "s";
            }

            int minutes = (int)(seconds / 60f);
            if (minutes < 60)
            {
                return minutes.ToString(CultureInfo.InvariantCulture) + "m";
            }
            return (minutes / 60).ToString(CultureInfo.InvariantCulture) + "h "
                 + (minutes % 60).ToString("00", CultureInfo.InvariantCulture) + "m";
        }

        /// <summary>Food time left in whole minutes, and "&lt;1m" under a minute.</summary>
        public static string Minutes(float seconds)
        {
            // Truncation makes 119 seconds read 1m, and anything under 60, negatives included,
            // reads <1m.
            int minutes = (int)(seconds / 60f);
            return minutes >= 1
                ? minutes.ToString(CultureInfo.InvariantCulture) + "m"
                : "<1m";
        }

        /// <summary>
        /// A time of day from the game's own day fraction, where zero is
        /// midnight and only the fractional part counts.
        /// </summary>
        public static string Clock(float dayFraction)
        {
            // Only the fraction is kept, so 1.5 and -0.25 read as 0.5 and 0.75, which is 12:00 and
            // 18:00. The modulo by 1440 keeps the minute count below a full day.
            int total = ((int)Math.Floor((dayFraction - Math.Floor(dayFraction)) * 24.0 * 60.0)) % (24 * 60);
            return (total / 60).ToString("00", CultureInfo.InvariantCulture) + ":"
                 + (total % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>A requirement in the game's own form, <c>2/4</c>.</summary>
        public static string Count(int have, int need)
        {
            return have.ToString(CultureInfo.InvariantCulture) + "/" + need.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Position as two whole numbers, rounded half away from zero.</summary>
        public static string Coords(float x, float z)
        {
            // Halves go away from zero: 2.5 gives 3 and -2.5 gives -3.
            return ((int)Math.Round(x, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture)
                 + ", " + ((int)Math.Round(z, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }

        public static string Distance(float metres)
        {
            // Math.Round here rounds halves to even, so 2.5 m reads 2 m. The unit is chosen on the
            // unrounded value, so 999.6 reads 1000 m, while 1234 reads 1.2 km.
            return metres < 1000f
                ? ((int)Math.Round(metres)).ToString(CultureInfo.InvariantCulture) + " m"
                : (metres / 1000f).ToString("0.0", CultureInfo.InvariantCulture) + " km";
        }
    }
}
