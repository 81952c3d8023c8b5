/*
 * Builds the root for one drawn window: a screen-space overlay canvas that survives scene loads
 * and starts inactive, so the caller fills it and then switches it on. Higher sorting orders draw
 * on top, so Menu covers Window, Window covers Station and Station covers Hud.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Ui
{
    // One window drawn over the game: its own overlay canvas, scaled from a 1920x1080 reference, with a
    // sorting order per kind of window.
    internal static class Overlay
    {
        public const int Hud = 50;
        public const int Station = 60;
        public const int Window = 31000;
        public const int Menu = 31500;

        public static RectTransform Create(string name, int sortingOrder)
        {
            var go = new GameObject("RuneChart UI " + name, typeof(RectTransform), typeof(Canvas),
                typeof(CanvasScaler), typeof(GraphicRaycaster));
            Object.DontDestroyOnLoad(go);
            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;
            var scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            go.SetActive(false);
            return (RectTransform)go.transform;
        }

        /// <summary>
        /// The size is in scaled canvas units. For example, on a 3840x2160 screen the scale factor
        /// is 2, so this returns 1920x1080.
        /// </summary>
        public static Vector2 Size(RectTransform root) => root.rect.size;
    }
}
