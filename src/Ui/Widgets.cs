/*
 * Builds the HUD's common UI pieces from bare GameObjects styled through Style: boxes, labels,
 * buttons, icons, bars, input fields and a clipped list. Most builders return the new
 * RectTransform or component unplaced, leaving Place or Stretch to position it afterwards. UiBar
 * and ScrollView wrap what Bar and Scroll build and must be driven by the caller: Set with a
 * fraction, and Tick every frame to apply the mouse wheel. Hover turns event-system pointer
 * callbacks into an Inside flag and two events.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Ui
{
    /// <summary>
    /// Composite widgets the HUD views share: plain RectTransforms placed by
    /// hand, a texture-free bar, aligned text helpers and a clipped
    /// scroller driven by the shared scroll contract.
    /// </summary>
    internal static class Widgets
    {
        /// <summary>
        /// Every box carries an Image, so it shows the colour and, unless rounded is false, the
        /// sliced rounded sprite; the Image stays a raycast target unless the caller turns that
        /// off.
        /// </summary>
        public static RectTransform Box(Transform parent, string name, Color color, bool rounded = true, bool outlined = false, bool block = true)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var image = go.GetComponent<Image>();
            image.color = color;
            if (rounded) Style.Rounded(image);
            image.raycastTarget = block;
            if (outlined) Style.Outline((RectTransform)go.transform, Style.EdgeSoft);
            return (RectTransform)go.transform;
        }

        /// <summary>A transform whose children are laid out manually (stretched box,
        /// not a layout group).</summary>
        public static RectTransform Holder(Transform parent, string name)
        {
            // Has no Image, so it draws nothing and catches no pointer events; it only groups and
            // positions children.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>Screen pivot of an anchor point.</summary>
        public static Vector2 Point(Anchor anchor)
        {
            // The same vector serves as anchor and pivot in Place; any anchor without a case falls
            // back to the middle, (0.5, 0.5).
            switch (anchor)
            {
                case Anchor.TopLeft: return new Vector2(0f, 1f);
                case Anchor.TopRight: return new Vector2(1f, 1f);
                case Anchor.TopCenter: return new Vector2(.5f, 1f);
                case Anchor.BottomLeft: return new Vector2(0f, 0f);
                case Anchor.BottomRight: return new Vector2(1f, 0f);
                case Anchor.BottomCenter: return new Vector2(.5f, 0f);
                case Anchor.Left: return new Vector2(0f, .5f);
                case Anchor.Right: return new Vector2(1f, .5f);
                default: return new Vector2(.5f, .5f);
            }
        }

        /// <summary>
        /// Anchors and pivot share one point, so position is measured from that corner or edge of
        /// the parent and the box grows away from it: with TopRight, position (-10, -10) puts the
        /// box's top-right corner 10 units in from the parent's.
        /// </summary>
        public static void Place(RectTransform rect, Vector2 position, Vector2 size, Anchor anchor = Anchor.TopLeft)
        {
            var point = Point(anchor);
            rect.anchorMin = rect.anchorMax = point;
            rect.pivot = point;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
        }

        public static void Place(Transform rect, Vector2 position, Vector2 size, Anchor anchor = Anchor.TopLeft) =>
            Place((RectTransform)rect, position, size, anchor);

        /// <summary>
        /// Anchors to the parent's full rect; inset trims every side, so 8 makes the box 16 units
        /// smaller in each direction.
        /// </summary>
        public static void Stretch(RectTransform rect, float inset = 0f)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(.5f, .5f);
            rect.offsetMin = new Vector2(inset, inset);
            rect.offsetMax = new Vector2(-inset, -inset);
        }

        public static TextMeshProUGUI Label(Transform parent, string text, float size, Color color,
                                            TextAlignmentOptions alignment = TextAlignmentOptions.MidlineLeft)
        {
            // Text is single-line and cut with an ellipsis, shows tag-like text literally because
            // rich text is off, and never blocks clicks.
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var label = go.AddComponent<TextMeshProUGUI>();
            // Without the game font, TextMeshPro keeps its default font asset, so labels made
            // before the inventory UI exists stay on that face.
            if (Style.Font != null) label.font = Style.Font;
            label.fontSize = size;
            label.color = color;
            label.alignment = alignment;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.raycastTarget = false;
            label.richText = false;
            label.text = text;
            return label;
        }

        /// <summary>Full-box, padded, read-only text inside the parent.</summary>
        public static TextMeshProUGUI Fill(Transform parent, string text, float size, Color color,
                                           TextAlignmentOptions alignment, float inset = 0f, float outline = 0f)
        {
            var label = Label(parent, text, size, color, alignment);
            Stretch(label.rectTransform, inset);
            if (outline > 0f) Style.Outlined(label);
            return label;
        }

        /// <summary>A bordered button with a centered caption; callers size and
        /// place it afterwards.</summary>
        public static Button MakeButton(Transform parent, string caption, Action onClick, float fontSize = 18f)
        {
            var go = Box(parent, "Button", Style.Button);
            var button = go.gameObject.AddComponent<Button>();
            var background = go.GetComponent<Image>();
            button.targetGraphic = background;
            // Button.colors is a struct, so it is copied, edited and written back; colour tinting
            // multiplies the Image colour by these values, so components above 1 brighten the base
            // on hover and lower ones dim it when pressed or disabled.
            var colors = button.colors;
            colors.highlightedColor = new Color(1.30f, 1.25f, 1.15f);
            colors.pressedColor = new Color(.85f, .80f, .75f);
            colors.disabledColor = new Color(.55f, .55f, .55f, .6f);
            button.colors = colors;
            // Wrapped in a lambda because onClick takes a UnityAction, not a System.Action.
            button.onClick.AddListener(() => onClick());
            Style.Outline(go, Style.EdgeSoft);
            // The caption is the button's only TextMeshProUGUI, which is what Caption and
            // SetCaption find.
            Fill(go, caption, fontSize, Style.Body, TextAlignmentOptions.Center, 4f);
            return button;
        }

        public static string Caption(Button button)
        {
            // Gives an empty string when no label is found.
            return button.GetComponentInChildren<TextMeshProUGUI>()?.text ?? string.Empty;
        }

        public static void SetCaption(Button button, string text)
        {
            var label = button.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null) label.text = text;
        }

        public static Image Icon(Transform parent, float size)
        {
            var go = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var image = go.GetComponent<Image>();
            // preserveAspect keeps the sprite undistorted inside the square size, and ignoring
            // raycasts lets the parent receive clicks.
            image.preserveAspect = true;
            image.raycastTarget = false;
            ((RectTransform)go.transform).sizeDelta = new Vector2(size, size);
            return image;
        }

        /// <summary>A texture-free progress bar: a plain box filled left-to-right
        /// or bottom-to-top through its anchorMax.</summary>
        public static UiBar Bar(Transform parent, Color fill, bool vertical = false, bool outlined = false)
        {
            var root = Box(parent, "Bar", Style.Well, outlined: outlined);
            root.GetComponent<Image>().raycastTarget = false;
            var fillRect = Box(root, "Fill", fill);
            fillRect.GetComponent<Image>().raycastTarget = false;
            // The fill's pivot and lower anchor sit at the parent's bottom-left; UiBar.Set moves
            // only anchorMax, so the fill grows right or up from there.
            fillRect.pivot = Vector2.zero;
            fillRect.anchorMin = Vector2.zero;
            fillRect.offsetMin = fillRect.offsetMax = Vector2.zero;
            return new UiBar(root, fillRect, vertical);
        }

        /// <summary>A RectMask2D viewport with a top-anchored, content-sized child the
        /// shared wheel contract offsets.</summary>
        public static ScrollView Scroll(Transform parent, float spacing = 4f)
        {
            // A fully transparent, unrounded Image; RectMask2D clips the content to the viewport's
            // rect.
            var viewport = Box(parent, "Viewport", new Color(0f, 0f, 0f, 0f), false);
            viewport.gameObject.AddComponent<RectMask2D>();
            var content = Holder(viewport, "Content");
            // Content spans the viewport's width and hangs from its top edge; with sizeDelta zero
            // its width matches the viewport, and ContentSizeFitter sets its height to the
            // layout's preferred height.
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = new Vector2(1, 1);
            content.pivot = new Vector2(.5f, 1);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;
            // The layout sizes each child, stretching width to fill but leaving each height at the
            // child's preferred size.
            var layout = content.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.spacing = spacing;
            layout.childControlHeight = true;
            layout.childControlWidth = true;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            return new ScrollView(viewport, content);
        }

        /// <summary>A bordered TMP InputField with a masked text area and an italic
        /// placeholder; the caller owns focus policy.</summary>
        public static TMP_InputField Input(Transform parent, string placeholder, int maxLength)
        {
            // Text and placeholder sit in an area inset 8 units and masked by RectMask2D, so long
            // text clips at the padding rather than the border; the field is not passed to
            // Typing.Register here, so a caller that wants game hotkeys held off must register it.
            var go = Box(parent, "Input", Style.Well);
            Style.Outline(go, Style.EdgeSoft);
            var area = Holder(go, "Text Area");
            Stretch(area, 8f);
            area.gameObject.AddComponent<RectMask2D>();
            var text = Fill(area, string.Empty, 17f, Style.Body, TextAlignmentOptions.MidlineLeft);
            var hint = Fill(area, placeholder, 17f, Style.Quiet, TextAlignmentOptions.MidlineLeft);
            hint.fontStyle = FontStyles.Italic;
            var field = go.gameObject.AddComponent<TMP_InputField>();
            field.textViewport = area;
            field.textComponent = text;
            field.placeholder = hint;
            // In TMP_InputField a characterLimit of 0 means no limit.
            field.characterLimit = maxLength;
            field.fontAsset = Style.Font;
            field.pointSize = 17f;
            return field;
        }

        /// <summary>Attach (or fetch) pointer enter/exit forwarding.</summary>
        public static Hover Hover(GameObject go)
        {
            // Reuses an existing Hover so repeated calls do not stack components that would each
            // raise their own events. Unity's own null test, as ?? would take the editor's
            // placeholder for a missing component.
            Hover hover = go.GetComponent<Hover>();
            return hover != null ? hover : go.AddComponent<Hover>();
        }

        public static void Clear(Transform parent)
        {
            // Counts down by index; Destroy takes effect at the end of the frame, so childCount
            // and GetChild still see the old children until then, and code running later this
            // frame must not assume the parent is empty.
            for (var i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>Texture-free bar: a plain box whose fill grows along
    /// an anchored axis.</summary>
    internal sealed class UiBar
    {
        readonly RectTransform _fill;
        readonly bool _vertical;
        /// <summary>
        /// Starts at -1, outside the clamped range, so the constructor's Set(0) always applies and
        /// hides the fill.
        /// </summary>
        float _last = -1f;

        public UiBar(RectTransform root, RectTransform fill, bool vertical)
        {
            Root = root;
            _fill = fill;
            _vertical = vertical;
            Set(0f);
        }

        public RectTransform Root { get; }

        public Image FillImage => _fill.GetComponent<Image>();

        /// <summary>
        /// Clamps to 0..1 and returns early when the value is about the same as last time, so
        /// calling it every frame costs little.
        /// </summary>
        public void Set(float fraction)
        {
            fraction = Mathf.Clamp01(fraction);
            if (Mathf.Approximately(fraction, _last)) return;
            _last = fraction;
            // With the fill's anchorMin at zero, 0.6 on a horizontal bar gives anchorMax (0.6, 1),
            // spanning 60% of the width at full height; zeroing offsetMax keeps the edge exactly
            // on that anchor.
            _fill.anchorMax = _vertical ? new Vector2(1f, fraction) : new Vector2(fraction, 1f);
            _fill.offsetMax = Vector2.zero;
            // Below 0.1% the fill object is switched off, so an empty bar shows only the well
            // behind it.
            _fill.gameObject.SetActive(fraction > .001f);
        }
    }

    /// <summary>A masked vertical scroller that follows the shared offset contract.</summary>
    internal sealed class ScrollView
    {
        public ScrollView(RectTransform viewport, RectTransform content)
        {
            Viewport = viewport;
            Content = content;
        }

        public RectTransform Viewport { get; }

        public RectTransform Content { get; }

        /// <summary>
        /// Content's upward shift in units; 0 shows the top of the list.
        /// </summary>
        float _offset;

        /// <summary>
        /// Call once per frame: it rereads both heights, takes wheel input only while the pointer
        /// is over the viewport, lets WheelScroll.Next derive the new offset from the old one, the
        /// wheel delta, the step and the two heights, and moves the content up by it.
        /// </summary>
        public void Tick(float step = 60f)
        {
            var content = Content.rect.height;
            var view = Viewport.rect.height;
            var over = Pointer.Over(Viewport);
            var wheel = over ? ZInput.GetMouseScrollWheel() : 0f;
            _offset = Core.WheelScroll.Next(_offset, wheel, step, content, view);
            Content.anchoredPosition = new Vector2(0f, _offset);
        }

        /// <summary>
        /// Resets the stored offset as well as the position, so the next Tick starts from the top
        /// instead of returning to the old scroll.
        /// </summary>
        public void ToTop()
        {
            _offset = 0f;
            Content.anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>Forwards Unity event-system pointer events into plain callbacks.</summary>
    internal sealed class Hover : MonoBehaviour,
                                  UnityEngine.EventSystems.IPointerEnterHandler,
                                  UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// Set by enter and exit events and cleared in OnDisable, so a disabled object does not
        /// still report the pointer inside when re-enabled; Exited is not raised in that case.
        /// </summary>
        public bool Inside { get; private set; }

        public event Action Entered;

        public event Action Exited;

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Inside = true;
            Entered?.Invoke();
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Inside = false;
            Exited?.Invoke();
        }

        void OnDisable()
        {
            Inside = false;
        }
    }
}
