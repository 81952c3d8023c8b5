/*
 * Pure arithmetic for a compass strip: bearings from world directions, offsets across the visible
 * arc, merging of marks that crowd together, and thinning of labels. CompassMark carries one
 * mark's offset, distance, name and icon key. Merge folds the marks, sorted by offset, into
 * CompassGroup values, each keeping the nearest mark of its run and how many it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RuneChartUI.Core
{
    /// <summary>
    /// One thing that can be shown on the compass strip.
    /// </summary>
    internal readonly struct CompassMark
    {
        public CompassMark(float offset, float distance, string name, int key)
        {
            Offset = offset;
            Distance = distance;
            Name = name;
            Key = key;
        }

        /// <summary>Where it is around the horizon: 0 ahead, -1 left, 1 right.</summary>
        public float Offset { get; }

        /// <summary>Metres away.</summary>
        public float Distance { get; }

        public string Name { get; }

        /// <summary>
        /// Which icon to draw, carried through merging so the strip can show
        /// the right symbol for what it is pointing at.
        /// </summary>
        public int Key { get; }
    }

    /// <summary>
    /// Several marks that sit close enough to read as one, with the nearest of
    /// them kept so its distance can be shown.
    /// </summary>
    internal sealed class CompassGroup
    {
        public CompassGroup(float offset, CompassMark nearest, int count)
        {
            Offset = offset;
            Nearest = nearest;
            Count = count;
        }

        public float Offset { get; }
        public CompassMark Nearest { get; }
        public int Count { get; }
    }

    /// <summary>
    /// The compass strip's arithmetic, with nothing of Unity or the game in it.
    /// Marks are placed by angle, so the strip reads as the horizon turning
    /// past a fixed point.
    /// </summary>
    internal static class CompassMath
    {
        /// <summary>
        /// The angle of a world direction, in degrees from north, from 0 up to
        /// but not including 360.
        /// </summary>
        public static float Bearing(float dx, float dz)
        {
            // Atan2(dx, dz) measures from the +z axis toward +x, so dz 1 gives 0 and dx 1 gives
            // 90. The +360 and the modulo fold negatives round, so dx -1 with dz 0 gives -90 + 360
            // = 270.
            return (float)((Math.Atan2(dx, dz) * 180.0 / Math.PI + 360.0) % 360.0);
        }

        /// <summary>
        /// Where around the horizon something sits, as a fraction of the half
        /// field of view — 0 ahead, -1 and 1 at the two edges — or absent when
        /// it is out of view.
        /// </summary>
        public static float? Offset(float bearing, float heading, float halfFov)
        {
            float rel = HudMath.Normalize(bearing - heading);
            // With halfFov 60, a normalized relative angle of 30 gives 0.5, and -60 gives -1,
            // still in view because only a larger magnitude is cut; 75 gives null.
            return Math.Abs(rel) > halfFov ? null : rel / halfFov;
        }

        /// <summary>
        /// Groups marks that follow one another at less than
        /// <paramref name="minGap"/> apart, so two things do not draw on top
        /// of one another. Each group sits at the average offset of its marks.
        /// </summary>
        public static List<CompassGroup> Merge(IReadOnlyList<CompassMark> marks, float minGap)
        {
            var groups = new List<CompassGroup>();
            // Sorting by offset first means only neighbours need comparing. Empty input gives an
            // empty list.
            List<CompassMark> ordered = marks.OrderBy(m => m.Offset).ToList();

            int i = 0;
            while (i < ordered.Count)
            {
                var run = new List<CompassMark> { ordered[i] };
                // Each mark is compared with the last one taken, not the first, so a run can
                // chain. With minGap 0.1, offsets 0, 0.08, 0.16 and 0.3 give one group of three at
                // 0.08 and one group holding 0.3 alone.
                while (i + run.Count < ordered.Count &&
                       ordered[i + run.Count].Offset - run[run.Count - 1].Offset < minGap)
                {
                    run.Add(ordered[i + run.Count]);
                }

                // OrderBy keeps input order on ties, so of two equally near marks, the one with
                // the smaller offset is kept.
                CompassMark nearest = run.OrderBy(m => m.Distance).First();
                groups.Add(new CompassGroup(
                    run.Average(m => m.Offset),
                    nearest,
                    run.Count));
                i += run.Count;
            }

            return groups;
        }

        /// <summary>
        /// Which offsets get a label: one closer than <paramref name="labelGap"/>
        /// to an earlier labelled offset goes without, so the earliest keeps
        /// its claim to the space.
        /// </summary>
        public static bool[] LabelsShown(IReadOnlyList<float> offsets, float labelGap)
        {
            // Each offset is checked only against earlier ones that kept their label. With
            // labelGap 0.1, offsets 0, 0.06 and 0.12 give true, false, true, since 0.12 is
            // measured against 0 and not against the hidden 0.06.
            var shown = new bool[offsets.Count];
            for (int i = 0; i < offsets.Count; i++)
            {
                shown[i] = true;
                for (int j = 0; j < i; j++)
                {
                    if (shown[j] && Math.Abs(offsets[i] - offsets[j]) < labelGap)
                    {
                        shown[i] = false;
                        break;
                    }
                }
            }
            return shown;
        }
    }
}
