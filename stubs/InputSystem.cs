// Stand-in for Unity's Input System (UnityEngine.InputSystem): a mouse and a keyboard whose state a
// run sets. Pressed and released flags hold for the frame they were set in; Engine clears them.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    namespace Controls
    {
        public class ButtonControl
        {
            public bool isPressed { get; private set; }
            public bool wasPressedThisFrame { get; private set; }
            public bool wasReleasedThisFrame { get; private set; }

            public void Press() { if (!isPressed) wasPressedThisFrame = true; isPressed = true; }
            public void Release() { if (isPressed) wasReleasedThisFrame = true; isPressed = false; }
            internal void EndFrame() { wasPressedThisFrame = wasReleasedThisFrame = false; }
        }

        public class KeyControl : ButtonControl { }

        public class Vector2Control
        {
            internal Vector2 Value;
            public Vector2 ReadValue() => Value;
        }
    }

    /// <summary>
    /// Holds only a few keys, numbered in an order of its own, whereas Unity's Key enum has far
    /// more members and gives these keys other numeric values, so casts between keys and ints do
    /// not match the real package.
    /// </summary>
    public enum Key { None, Space, Enter, Escape, Tab, Backspace, A, B, C, D, E, F, G, H, I, M, S, W, LeftShift, RightShift, LeftCtrl, RightCtrl, Digit1, Digit2, Digit3 }

    public sealed class Mouse
    {
        public static Mouse current { get; set; }
        public Controls.Vector2Control position { get; } = new Controls.Vector2Control();
        public Controls.Vector2Control scroll { get; } = new Controls.Vector2Control();
        public Controls.ButtonControl leftButton { get; } = new Controls.ButtonControl();
        public Controls.ButtonControl rightButton { get; } = new Controls.ButtonControl();
        public Controls.ButtonControl middleButton { get; } = new Controls.ButtonControl();

        public void MoveTo(Vector2 point) => position.Value = point;
        public void Scroll(float wheel) => scroll.Value = new Vector2(0f, wheel);

        internal void EndFrame()
        {
            leftButton.EndFrame();
            rightButton.EndFrame();
            middleButton.EndFrame();
            scroll.Value = Vector2.zero;
        }
    }

    public sealed class Keyboard
    {
        private readonly Dictionary<Key, Controls.KeyControl> _keys = new Dictionary<Key, Controls.KeyControl>();

        public static Keyboard current { get; set; }
        public Controls.KeyControl this[Key key] => _keys.TryGetValue(key, out var k) ? k : _keys[key] = new Controls.KeyControl();
        public Controls.KeyControl escapeKey => this[Key.Escape];
        public Controls.KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public Controls.KeyControl rightCtrlKey => this[Key.RightCtrl];
        public Controls.KeyControl leftShiftKey => this[Key.LeftShift];
        public Controls.KeyControl rightShiftKey => this[Key.RightShift];

        // Text typed this frame, handed to the focused input field ('\b' erases, '\n' submits).
        public string Typed { get; set; } = string.Empty;

        internal void EndFrame()
        {
            foreach (var key in _keys.Values) key.EndFrame();
            Typed = string.Empty;
        }
    }
}
