/*
 * Static helpers that reach the minimap's non-public pin list, icon filter, name pin, zoom and
 * centring through Harmony field refs and delegates bound once at type initialisation. Reads hand
 * back the game's own objects, so changes made through them reach the map directly; null fields
 * fall back to fresh empty collections that are not stored back. Setters write straight into the
 * minimap's fields, and PinsChanged raises the flag the map uses to mark its pins for update.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RuneChartUI.Core;
using UnityEngine;

namespace RuneChartUI.Map
{
    internal static class GameMap
    {
        private static readonly AccessTools.FieldRef<Minimap, List<Minimap.PinData>> PinsRef = AccessTools.FieldRefAccess<Minimap, List<Minimap.PinData>>("m_pins");
        private static readonly AccessTools.FieldRef<Minimap, bool[]> VisibleTypesRef = AccessTools.FieldRefAccess<Minimap, bool[]>("m_visibleIconTypes");
        private static readonly AccessTools.FieldRef<Minimap, Minimap.PinData> NamePinRef = AccessTools.FieldRefAccess<Minimap, Minimap.PinData>("m_namePin");
        private static readonly AccessTools.FieldRef<Minimap, bool> PinUpdateRef = AccessTools.FieldRefAccess<Minimap, bool>("m_pinUpdateRequired");
        private static readonly AccessTools.FieldRef<Minimap, float> LargeZoomRef = AccessTools.FieldRefAccess<Minimap, float>("m_largeZoom");
        private static readonly AccessTools.FieldRef<Minimap, Vector3> MapOffsetRef = AccessTools.FieldRefAccess<Minimap, Vector3>("m_mapOffset");
        private static readonly Action<Minimap, Minimap.PinType> ToggleIconFilterCall = AccessTools.MethodDelegate<Action<Minimap, Minimap.PinType>>(AccessTools.Method(typeof(Minimap), "ToggleIconFilter"), null, true);
        private static readonly Func<Minimap, Vector3, Vector3> ScreenToWorldCall = AccessTools.MethodDelegate<Func<Minimap, Vector3, Vector3>>(AccessTools.Method(typeof(Minimap), "ScreenToWorldPoint"), null, true);
        private static readonly Func<Minimap, Minimap.PinType, Sprite> GetSpriteCall = AccessTools.MethodDelegate<Func<Minimap, Minimap.PinType, Sprite>>(AccessTools.Method(typeof(Minimap), "GetSprite"), null, true);
        private static readonly Action<Minimap, bool> HidePinTextInputCall = AccessTools.MethodDelegate<Action<Minimap, bool>>(AccessTools.Method(typeof(Minimap), "HidePinTextInput"), null, true);
        private static readonly Action<Minimap, Vector3> CenterMapCall = AccessTools.MethodDelegate<Action<Minimap, Vector3>>(AccessTools.Method(typeof(Minimap), "CenterMap"), null, true);

        /// <summary>
        /// Returns the map's live list; the empty fallback list is detached, so items added to it
        /// never reach the map.
        /// </summary>
        public static List<Minimap.PinData> Pins(Minimap map) { return PinsRef(map) ?? new List<Minimap.PinData>(); }
        public static bool[] VisibleTypes(Minimap map) { return VisibleTypesRef(map) ?? Array.Empty<bool>(); }

        public static bool TypeVisible(Minimap map, Minimap.PinType type)
        {
            bool[] filter = VisibleTypes(map);
            int index = (int)type;
            // Any type index outside the filter array counts as visible; with the empty fallback
            // array, every type is visible.
            return index < 0 || index >= filter.Length || filter[index];
        }

        public static void ToggleFilter(Minimap map, Minimap.PinType type) { ToggleIconFilterCall(map, type); }

        /// <summary>
        /// Uses the horizontal x and z world coordinates, scaled by the map's pixel size and
        /// texture size.
        /// </summary>
        public static (float X, float Y) WorldToMap(Minimap map, Vector3 position) { return MapMath.WorldToMap(position.x, position.z, map.m_pixelSize, map.m_textureSize); }
        public static Vector3 ScreenToWorld(Minimap map, Vector3 screen) { return ScreenToWorldCall(map, screen); }
        public static Sprite GetSprite(Minimap map, Minimap.PinType type) { return GetSpriteCall(map, type); }

        public static Minimap.PinData NamePin(Minimap map) { return NamePinRef(map); }
        public static void ClearNamePin(Minimap map) { NamePinRef(map) = null; }
        public static void SetNamePin(Minimap map, Minimap.PinData pin) { NamePinRef(map) = pin; }
        public static void HideNameInput(Minimap map) { HidePinTextInputCall(map, false); }
        public static void PinsChanged(Minimap map) { PinUpdateRef(map) = true; }

        public static float LargeZoom(Minimap map) { return LargeZoomRef(map); }
        /// <summary>
        /// Clamped into the map's zoom range; with a range of 0.1 to 1, a request of 1.5 stores 1.
        /// </summary>
        public static void SetLargeZoom(Minimap map, float zoom) { LargeZoomRef(map) = Mathf.Clamp(zoom, map.m_minZoom, map.m_maxZoom); }
        /// <summary>
        /// The pan offset is cleared before centring, so any manual panning is discarded.
        /// </summary>
        public static void CenterOnPlayer(Minimap map, Player player) { MapOffsetRef(map) = Vector3.zero; CenterMapCall(map, player.transform.position); }

        /// <summary>
        /// A pin is drawable only if it exists, is not flagged for deletion, and has an icon.
        /// </summary>
        public static bool Drawable(Minimap.PinData pin) { return pin != null && !pin.m_shouldDelete && pin.m_icon != null; }
    }
}
