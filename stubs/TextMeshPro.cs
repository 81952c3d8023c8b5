// Stand-in for TextMeshPro (TMPro): text graphics with a rough measure (half the font size a
// character, 1.2 lines) and an input field that Engine focuses by click and feeds typed text.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, MidlineLeft, Midline, MidlineRight
    }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material material { get; set; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = string.Empty;
        public string text { get => _text; set => _text = value ?? string.Empty; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public FontStyles fontStyle { get; set; }
        public float characterSpacing { get; set; }
        public Vector4 margin { get; set; }
        public Material fontSharedMaterial { get; set; }

        public float preferredWidth => GetPreferredValues(text, float.PositiveInfinity, 0f).x;

        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            float lineWidth = 0f, widest = 0f;
            int lines = 1;
            // Every character counts, rich-text tags included, since richText is never read;
            // TextMeshPro skips tags when rich text is on. At fontSize 16 each character advances
            // 8, so "<b>Hi</b>" measures 72 wide here, not the width of "Hi" alone.
            foreach (char c in value ?? string.Empty)
            {
                float advance = fontSize * .5f + characterSpacing * fontSize / 100f;
                if (c == '\n' || (textWrappingMode == TextWrappingModes.Normal && lineWidth + advance > width))
                {
                    lines++;
                    widest = Math.Max(widest, lineWidth);
                    lineWidth = 0f;
                    if (c == '\n') continue;
                }
                lineWidth += advance;
            }
            return new Vector2(Math.Max(widest, lineWidth), lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        private string _text = string.Empty;
        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public TMP_FontAsset fontAsset { get; set; }
        public float pointSize { get; set; }
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set
            {
                value ??= string.Empty;
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                bool changed = value != _text;
                _text = value;
                if (textComponent != null) textComponent.text = value;
                if (placeholder != null) placeholder.enabled = value.Length == 0;
                if (changed) onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => Engine.Focus(this);
        public override void Select() => Engine.Focus(this);
        public void DeactivateInputField() { if (isFocused) Engine.Focus(null); }
        internal void SetFocus(bool focused) => isFocused = focused;
    }
}
