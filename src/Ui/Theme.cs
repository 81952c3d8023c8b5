/*
 * Holds the mod's shared palette and builds, on first use, the white alpha-mask sprites that
 * panels tint: a 9-sliced rounded rectangle and its thin rim, a large smooth disc and ring, and a
 * notched up-arrow. Each sprite and the outlined text material is built once into a static field
 * and reused, and Frame and Outline layer rim children over the rounded fill to draw bordered
 * panels. The title font is borrowed lazily from the game's inventory UI and stays null until that
 * UI exists. Typing tracks registered input fields and, through two Harmony postfixes, makes the
 * game act as if its text input were showing and the player took no input while one of them has
 * focus.
 */
using System.Collections.Generic;
using RuneChartUI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Ui
{
    /// <summary>
    /// A fresh, opaque palette: warm dark, soft corners painted straight into the
    /// sprite, a hairline edge around every panel, and small caps titles.
    /// </summary>
    internal static class Style
    {
        /// <summary>
        /// Panel and PanelSoft share one tint and differ only in alpha; Frame picks between them by
        /// its soft flag.
        /// </summary>
        public static readonly Color Panel = new Color(0.075f, 0.062f, 0.048f, 0.97f);
        public static readonly Color PanelSoft = new Color(0.075f, 0.062f, 0.048f, 0.82f);
        /// <summary>
        /// Edge is the full rim Frame draws on every panel; EdgeSoft is the same hue at lower
        /// alpha, used for Frame's inner second rim, button and input borders, and as the fallback
        /// in Of.
        /// </summary>
        public static readonly Color Edge = new Color(0.70f, 0.56f, 0.33f, 0.80f);
        public static readonly Color EdgeSoft = new Color(0.70f, 0.56f, 0.33f, 0.30f);

        public static readonly Color Gold = new Color(0.95f, 0.80f, 0.52f);
        public static readonly Color Body = new Color(0.90f, 0.86f, 0.78f);
        public static readonly Color Quiet = new Color(0.62f, 0.58f, 0.52f);
        public static readonly Color Button = new Color(0.15f, 0.125f, 0.095f, 1f);
        public static readonly Color Selected = new Color(0.46f, 0.36f, 0.19f, 1f);
        /// <summary>
        /// Card, Slot and Well are translucent overlays rather than solid fills, so they lighten or
        /// darken whatever panel sits beneath them.
        /// </summary>
        public static readonly Color Card = new Color(1f, 1f, 1f, 0.035f);
        public static readonly Color Slot = new Color(0f, 0f, 0f, 0.45f);
        public static readonly Color Well = new Color(0f, 0f, 0f, 0.35f);

        public static readonly Color Good = new Color(0.55f, 0.85f, 0.45f);
        public static readonly Color Bad = new Color(0.95f, 0.45f, 0.40f);
        public static readonly Color Health = new Color(0.80f, 0.20f, 0.18f);
        public static readonly Color Stamina = new Color(0.95f, 0.75f, 0.25f);
        public static readonly Color Adrenaline = new Color(0.30f, 0.85f, 0.78f);
        public static readonly Color Eitr = new Color(0.55f, 0.45f, 0.95f);
        public static readonly Color Durability = new Color(0.55f, 0.80f, 0.40f);
        public static readonly Color InUse = new Color(0.30f, 0.22f, 0.10f, 0.75f);

        /// <summary>
        /// These set the generated rounded sprite: a 32-pixel texture, a 7-pixel corner radius, and
        /// a rim about 1.4 pixels thick for the ring variant.
        /// </summary>
        const int Size = 32;
        const float Radius = 7f;
        const float Line = 1.4f;

        /// <summary>
        /// Lazily built caches; each property fills its field on first read and returns the same
        /// object afterwards.
        /// </summary>
        static Sprite _round;
        static Sprite _ring;
        static Material _outlined;
        static Sprite _arrow;
        /// <summary>
        /// Maps a material kind to a translucent tint; any value without a case gets EdgeSoft.
        /// </summary>
        public static Color Of(MaterialKind kind)
        {
            switch (kind)
            {
                case MaterialKind.Wood: return new Color(0.66f, 0.47f, 0.28f, 0.85f);
                case MaterialKind.Stone: return new Color(0.62f, 0.62f, 0.60f, 0.85f);
                case MaterialKind.Flint: return new Color(0.48f, 0.56f, 0.68f, 0.85f);
                case MaterialKind.Bone: return new Color(0.88f, 0.83f, 0.68f, 0.85f);
                case MaterialKind.Leather: return new Color(0.72f, 0.40f, 0.26f, 0.85f);
                case MaterialKind.Bronze: return new Color(0.86f, 0.55f, 0.24f, 0.90f);
                case MaterialKind.Iron: return new Color(0.72f, 0.76f, 0.82f, 0.90f);
                case MaterialKind.Silver: return new Color(0.82f, 0.90f, 1.00f, 0.95f);
                case MaterialKind.Blackmetal: return new Color(0.38f, 0.62f, 0.52f, 0.95f);
                case MaterialKind.Carapace: return new Color(0.30f, 0.78f, 0.84f, 0.95f);
                case MaterialKind.Flametal: return new Color(1.00f, 0.46f, 0.20f, 0.95f);
                case MaterialKind.Root: return new Color(0.48f, 0.74f, 0.36f, 0.90f);
                default: return EdgeSoft;
            }
        }

        static TMP_FontAsset _font;

        /// <summary>The game's own title face, taken from the vanilla UI so
        /// every headline in this mod matches the game's titles.</summary>
        public static TMP_FontAsset Font
        {
            // The font is cached only once the inventory UI and its name label exist; before that
            // the getter returns null and retries on the next read, which is why Label and
            // Outlined check for null.
            get
            {
                if (_font == null && InventoryGui.instance != null && InventoryGui.instance.m_playerName != null)
                {
                    _font = InventoryGui.instance.m_playerName.font;
                }

                return _font;
            }
        }

        static Sprite _disc;

        static Sprite _ringCircle;

        /// <summary>Smooth-edged filled circle for rings and holes.</summary>
        public static Sprite Disc { get { return _disc != null ? _disc : _disc = Smooth(0f); } }

        /// <summary>Smooth-edged ring for anti-aliased outlines and hole borders.</summary>
        public static Sprite RingCircle { get { return _ringCircle != null ? _ringCircle : _ringCircle = Smooth(0.94f); } }

        /// <summary>An up-pointing triangle mask, for the stat trend carets.</summary>
        public static Sprite Arrow
        {
            get
            {
                // Built once as a white mask whose alpha alone carries the shape, so an Image's
                // colour tints it.
                if (_arrow != null) return _arrow;
                var size = 32;
                var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
                {
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Bilinear,
                    hideFlags = HideFlags.HideAndDontSave
                };
                var pixels = new Color32[size * size];
                for (var y = 0; y < size; y++)
                {
                    for (var x = 0; x < size; x++)
                    {
                        // Up-pointing: apex at the top, the base along the bottom.
                        var dx = (x + .5f) / size - .5f;
                        // Texture rows start at the bottom, so depth runs from near 0 at the base
                        // to near 1 at the apex, and half narrows linearly from 0.42 to 0.
                        var depth = (y + .5f) / size;
                        var half = (1f - depth) * .42f;
                        // shift raises the lower edge toward the centre column, cutting a V notch
                        // into the base: at dx 0 a pixel needs depth of at least 0.24, while at
                        // |dx| 0.36 only rows from depth 0.06 to about 0.14 qualify before half
                        // runs out.
                        var shift = .18f - Mathf.Abs(dx) * .5f;
                        var inside = Mathf.Abs(dx) <= half && depth >= .06f + shift;
                        pixels[y * size + x] = new Color32(255, 255, 255, inside ? (byte)255 : (byte)0);
                    }
                }

                texture.SetPixels32(pixels);
                // Passing true for makeNoLongerReadable uploads the pixels and drops the CPU copy,
                // so the texture cannot be read or rewritten afterwards.
                texture.Apply(false, true);
                _arrow = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f), 100);
                _arrow.hideFlags = HideFlags.HideAndDontSave;
                return _arrow;
            }
        }

        /// <summary>
        /// Sliced drawing keeps the rounded corners at their pixel size however far the image is
        /// stretched, using the border that Make sets on the sprite.
        /// </summary>
        public static void Rounded(Image image)
        {
            image.sprite = Round;
            image.type = Image.Type.Sliced;
        }

        /// <summary>A border: the same rounded sprite as a transparent center, thin
        /// opaque rim, stretched over the parent with a small inset.</summary>
        public static void Outline(RectTransform rect, Color color, float inset = 0f)
        {
            // The rim is a separate child image, so a panel can carry its fill plus one or more
            // rims; it ignores raycasts so clicks still reach the parent.
            var edge = new GameObject("Edge", typeof(RectTransform), typeof(Image));
            edge.transform.SetParent(rect, false);
            var image = edge.GetComponent<Image>();
            image.sprite = Ring;
            image.type = Image.Type.Sliced;
            image.color = color;
            image.raycastTarget = false;

            var r = (RectTransform)edge.transform;
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.pivot = new Vector2(.5f, .5f);
            // A positive inset pulls the rim in on all four sides; Frame uses 6 for its second,
            // fainter rim.
            r.offsetMin = new Vector2(inset, inset);
            r.offsetMax = new Vector2(-inset, -inset);
        }

        /// <summary>
        /// Expects an Image already on the panel; it recolours that fill and adds one rim, or two
        /// when not soft.
        /// </summary>
        public static void Frame(RectTransform panel, bool soft = false)
        {
            var image = panel.GetComponent<Image>();
            image.color = soft ? PanelSoft : Panel;
            Rounded(image);
            Outline(panel, Edge);
            if (!soft) Outline(panel, EdgeSoft, 6f);
        }

        /// <summary>Give a label a hard near-black outline so it never dissolves on a
        /// bright biome; the base SDF material is cloned once, so every label
        /// using it shares one material instance.</summary>
        public static void Outlined(TextMeshProUGUI label)
        {
            var font = Font;
            // Without the game font the label keeps its current material, since the clone is made
            // from that font's material.
            if (font == null || font.material == null) return;

            // The keyword and the two properties switch on the TextMeshPro SDF outline; because
            // the material is shared, any change here reaches every outlined label.
            if (_outlined == null)
            {
                _outlined = new Material(font.material)
                {
                    name = "RuneChart UI outlined text",
                    hideFlags = HideFlags.HideAndDontSave
                };
                _outlined.EnableKeyword("OUTLINE_ON");
                _outlined.SetFloat("_OutlineWidth", .20f);
                _outlined.SetColor("_OutlineColor", new Color32(0, 0, 0, 200));
            }

            label.fontSharedMaterial = _outlined;
        }

        /// <summary>
        /// Upper-cases whatever text is already set, so the label must be filled before this call,
        /// and a later text assignment shows as given.
        /// </summary>
        public static void TitleCaps(TextMeshProUGUI label)
        {
            label.text = label.text.ToUpperInvariant();
            label.characterSpacing = 8f;
            label.color = Gold;
        }

        /// <summary>
        /// Fill is 1 inside the shape and fades to 0 over about one pixel at the edge; the ring
        /// variant also multiplies by a term that fades out once a pixel lies more than Line inside
        /// the edge, leaving only the rim.
        /// </summary>
        static Sprite Make(float radius, bool ring, bool sliced = true)
        {
            var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave
            };
            var pixels = new Color32[Size * Size];
            for (var y = 0; y < Size; y++)
            {
                for (var x = 0; x < Size; x++)
                {
                    // At the middle of the left edge (x 0.5, y 16.5) distance is -0.5, so fill is
                    // 1 and the ring term clamp(-0.5 + 1.4 + 0.5) is 1; one pixel further in, -1.5
                    // gives a ring alpha of 0.4, and at the texture centre -15.5 gives 0.
                    var distance = Distance(x + .5f, y + .5f, radius);
                    var fill = Mathf.Clamp01(.5f - distance);
                    var alpha = ring
                        ? fill * Mathf.Clamp01(distance + Line + .5f)
                        : fill;
                    pixels[y * Size + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255));
                }
            }

            texture.SetPixels32(pixels);
            texture.Apply(false, true);
            // The 9-slice border is the radius plus 2, so 9 of the 32 pixels, so each corner slice
            // holds the whole curve and its fade; unsliced sprites get no border.
            var border = sliced ? radius + 2f : 0f;
            var sprite = Sprite.Create(
                texture,
                new Rect(0, 0, Size, Size),
                new Vector2(.5f, .5f),
                100f,
                0,
                SpriteMeshType.FullRect,
                new Vector4(border, border, border, border));
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }

        /// <summary>
        /// A large anti-aliased disc (or ring, when inner is above zero), its edge
        /// painted from the circle's own distance field.
        /// </summary>
        static Sprite Smooth(float inner)
        {
            // A 256-pixel texture keeps the circle's edge smooth when drawn large; unlike Make's
            // sprites it has no slice border.
            const int size = 256;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave
            };
            var pixels = new Color32[size * size];
            const float center = size / 2f;
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var distance = new Vector2(x + .5f - center, y + .5f - center).magnitude;
                    // Alpha is 1 out to 126.5 pixels from the centre, 0.5 at 127 and 0 from 127.5
                    // on, a one-pixel fade at the rim.
                    var alpha = Mathf.Clamp01(center - 1f - distance + .5f);
                    // For a ring, inner is the hole's radius as a share of the half-size:
                    // RingCircle's 0.94 puts the hole's edge near 120.3 pixels, leaving a band
                    // about 7 pixels wide.
                    if (inner > 0f) alpha *= Mathf.Clamp01(distance - center * inner + .5f);
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255));
                }
            }

            texture.SetPixels32(pixels);
            texture.Apply(false, true);
            var sprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f), 100f);
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }

        /// <summary>
        /// Signed distance from a point to the rounded square filling the texture, negative inside,
        /// found by measuring to a square shrunk by radius and subtracting radius; the texture
        /// centre gives -15.5 and the corner pixel (0.5, 0.5) about 2.2, so that corner stays
        /// transparent.
        /// </summary>
        static float Distance(float x, float y, float radius)
        {
            const float half = Size / 2f;
            var dx = Mathf.Abs(x - half) - (half - radius);
            var dy = Mathf.Abs(y - half) - (half - radius);
            var outside = new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude;
            return outside + Mathf.Min(Mathf.Max(dx, dy), 0) - radius;
        }

        /// <summary>
        /// Round and Ring, on the next line, come from Make with the same radius and border, so a
        /// rim drawn by Outline lines up with the fill drawn by Rounded.
        /// </summary>
        public static Sprite Round { get { return _round != null ? _round : _round = Make(Radius, false); } }
        public static Sprite Ring { get { return _ring != null ? _ring : _ring = Make(Radius, true); } }
    }

    /// <summary>
    /// Game HUD hotkeys poll input during Update and survive a focused
    /// TMP field: typing "i" or a number opened the inventory or fired slots.
    /// The ready-made control for this is TextInput.IsVisible, which every vanilla
    /// hotkey checks first – faking that gate for frames that own keyboard makes
    /// typing safe without bypassing anything vanilla already protects.
    /// </summary>
    internal static class Typing
    {
        /// <summary>
        /// Fields stay listed until Unity destroys them; Active prunes those lazily.
        /// </summary>
        static readonly List<TMP_InputField> Fields = new List<TMP_InputField>();

        public static void Register(TMP_InputField field)
        {
            Fields.Add(field);
        }

        /// <summary>
        /// True while any registered field is both focused and active in the hierarchy; a focused
        /// field hidden along with its panel does not count.
        /// </summary>
        public static bool Active
        {
            get
            {
                // Walks backwards so RemoveAt does not shift entries still to be visited; a
                // destroyed field compares equal to null under Unity's overloaded equality and is
                // dropped here.
                for (var i = Fields.Count - 1; i >= 0; i--)
                {
                    var input = Fields[i];
                    if (input == null)
                    {
                        Fields.RemoveAt(i);
                        continue;
                    }

                    if (!input.isFocused || !input.gameObject.activeInHierarchy) continue;
                    return true;
                }

                return false;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
        static class TextInputPatch
        {
            /// <summary>
            /// Only ever raises the result, so when no field is focused the game's own answer
            /// passes through unchanged.
            /// </summary>
            static void Postfix(ref bool __result)
            {
                if (Active) __result = true;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
        static class TakeInputPatch
        {
            /// <summary>
            /// Only ever lowers the result, so player input follows the game's own rules whenever
            /// no field is focused.
            /// </summary>
            static void Postfix(ref bool __result)
            {
                if (Active) __result = false;
            }
        }
    }
}
