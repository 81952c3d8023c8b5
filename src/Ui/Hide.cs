/*
 * Hides a game panel by putting a CanvasGroup on it rather than deactivating it. Off records the
 * panel's group state the first time that panel is touched, then zeroes its alpha. On later writes
 * that record back and forgets it. The record lives in one static dictionary keyed by GameObject
 * and shared by every caller. So a second Off on the same panel keeps the first record, and a
 * single On undoes both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RuneChartUI.Ui
{
    // Hiding the game's own UI without setting it inactive, because the game still reads its panels. A canvas
    // group over the panel makes it invisible and, unless asked otherwise, unclickable; taking it off restores
    // the panel as it was: a group we added is destroyed, a group the panel already had gets its values back.
    internal static class Hide
    {
        // What the panel's group looked like before we touched it.
        private sealed class Saved
        {
            public bool Added;
            public float Alpha;
            public bool Interactable;
            public bool Blocks;
            public bool Ignore;
        }

        private static readonly Dictionary<GameObject, Saved> Groups = new Dictionary<GameObject, Saved>();

        public static void Off(GameObject go, bool keepClicks = false)
        {
            if (go == null) return;
            var group = Group(go);
            group.alpha = 0f;
            // With keepClicks true the panel is invisible but still takes clicks and raycasts.
            group.interactable = keepClicks;
            group.blocksRaycasts = keepClicks;
        }

        // A child panel that has to stay visible inside a hidden parent: it ignores the parent's groups.
        public static void Except(GameObject child)
        {
            if (child == null) return;
            var group = Group(child);
            // Without ignoreParentGroups, the child's alpha would be multiplied by a hidden
            // parent's zero.
            group.ignoreParentGroups = true;
            group.alpha = 1f;
            group.interactable = true;
            group.blocksRaycasts = true;
        }

        // Takes our changes off a panel again.
        public static void On(GameObject go)
        {
            if (go == null || !Groups.TryGetValue(go, out var saved)) return;
            // The entry is dropped first, so a later Off records the panel's state afresh.
            Groups.Remove(go);
            var group = go.GetComponent<CanvasGroup>();
            // If the group was removed in the meantime, there is nothing left to restore.
            if (group == null) return;
            if (saved.Added)
            {
                // At once, so an Off later this frame adds and records a group of its own.
                Object.DestroyImmediate(group);
                return;
            }
            group.alpha = saved.Alpha;
            group.interactable = saved.Interactable;
            group.blocksRaycasts = saved.Blocks;
            group.ignoreParentGroups = saved.Ignore;
        }

        public static void Release(GameObject child) => On(child);

        private static CanvasGroup Group(GameObject go)
        {
            var group = go.GetComponent<CanvasGroup>();
            // Only the first touch of a panel is recorded; later calls reuse its group.
            if (!Groups.ContainsKey(go))
            {
                bool added = group == null;
                if (added) group = go.AddComponent<CanvasGroup>();
                Groups[go] = new Saved
                {
                    Added = added,
                    Alpha = group.alpha,
                    Interactable = group.interactable,
                    Blocks = group.blocksRaycasts,
                    Ignore = group.ignoreParentGroups
                };
            }
            else if (group == null)
            {
                // The panel is already recorded but its group is gone. A new group is added and
                // marked as ours, so On destroys it instead of writing the old values back.
                group = go.AddComponent<CanvasGroup>();
                Groups[go].Added = true;
            }
            return group;
        }
    }
}
