/*
 * Reads the Input System's current mouse and keyboard directly. With no such device, the position
 * is zero and every button or key reads false. LeftDown, LeftUp and RightDown are true only on the
 * frame of the change.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace RuneChartUI.Ui
{
    // The mouse position and buttons and the modifier keys, and the mouse in a rect's local space.
    internal static class Pointer
    {
        public static Vector2 Position => Mouse.current == null ? Vector2.zero : Mouse.current.position.ReadValue();
        public static bool LeftDown => Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
        public static bool LeftUp => Mouse.current != null && Mouse.current.leftButton.wasReleasedThisFrame;
        public static bool RightDown => Mouse.current != null && Mouse.current.rightButton.wasPressedThisFrame;
        public static bool Ctrl => Keyboard.current != null && (Keyboard.current.leftCtrlKey.isPressed || Keyboard.current.rightCtrlKey.isPressed);
        public static bool Shift => Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed);

        public static Vector2 Local(RectTransform rect)
        {
            // The null camera fits screen-space overlay canvases. The result is relative to the
            // rect's pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, Position, null, out var local);
            return local;
        }

        /// <summary>
        /// An inactive rect never counts as under the mouse.
        /// </summary>
        public static bool Over(RectTransform rect) =>
            rect.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(rect, Position, null);
    }
}
