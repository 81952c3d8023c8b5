/*
 * Draws the game's small map into a round corner disc of its own, with pins, a player arrow and
 * the region name. Build creates every object once: the masked disc holding the map image, a fixed
 * pool of pin icons and the arrow, plus a ring and a name pill that sit on the root beside the
 * disc rather than inside it. Each Tick shows or hides all three together by the game's map mode.
 * It then renders the visible part of the map through its material into a private render texture
 * and refills the pin pool from the first slot on. HideGame and ShowGame switch the game's own
 * small map off and on.
 */
using System;
using System.Collections.Generic;
using RuneChartUI.Core;
using RuneChartUI.Map;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Hud
{
    /// <summary>
    /// The corner minimap: the game's own small map, cropped into a gilt disc.
    ///
    /// The map material is drawn by GL into a render texture over the part of
    /// the map the game is showing, and the disc's mask cuts it round. Pins are
    /// placed from the map's own coordinates and left out past the disc's edge.
    /// </summary>
    internal sealed class RoundMinimap : IHudWidget
    {
        public const float Diameter = 190f;
        public const float Right = 30f;
        public const float Top = 34f;

        private const int MaxPins = 40;
        /// <summary>
        /// The render texture is a fixed square, drawn once per tick and scaled down into the
        /// 190-unit disc.
        /// </summary>
        private const int TextureSize = 512;

        private RectTransform _disc;
        private RectTransform _ring;
        private RawImage _map;
        private Image _player;
        private TextMeshProUGUI _biome;
        private RectTransform _biomePill;
        private RenderTexture _texture;
        private bool _logged;
        private readonly List<Image> _pins = new List<Image>();

        public string Name => "Minimap";
        public bool Enabled => UiConfig.HudMinimap.Value;

        public void Build(RectTransform root)
        {
            // The plate sits in a corner, so beyond it there is nothing — the
            // disc is drawn and cut to fit, not framed inside a square.
            _disc = Widgets.Box(root, "Minimap", Style.Panel);
            // The disc is the plate: its cut edge is the whole outline, with no
            // square framework underneath it to stick out past the curve.
            Image plate = _disc.GetComponent<Image>();
            plate.sprite = Style.Disc;
            plate.raycastTarget = false;
            Widgets.Place(_disc, new Vector2(-Right, -Top), new Vector2(Diameter, Diameter), Anchor.TopRight);
            // With showMaskGraphic left on, the disc sprite is both the visible plate and the clip
            // shape, so the map, pins and arrow made below as its children are cut round by it.
            _disc.gameObject.AddComponent<Mask>().showMaskGraphic = true;

            GameObject mapGo = new GameObject("Map", typeof(RectTransform), typeof(RawImage));
            mapGo.transform.SetParent(_disc, false);
            _map = mapGo.GetComponent<RawImage>();
            _map.raycastTarget = false;
            Widgets.Stretch((RectTransform)mapGo.transform);

            // All pins are made up front and hidden. Tick only swaps their sprites and positions,
            // so no objects are created per frame and no more than MaxPins are ever drawn.
            for (int i = 0; i < MaxPins; i++)
            {
                Image pin = Widgets.Icon(_disc, 16f);
                pin.gameObject.SetActive(false);
                _pins.Add(pin);
            }

            // Made after the pins, the arrow is a later sibling and so draws on top of them.
            _player = Widgets.Icon(_disc, 16f);
            _player.sprite = Style.Arrow;
            _player.color = Style.Gold;
            Widgets.Place(_player.rectTransform, Vector2.zero, new Vector2(16f, 18f), Anchor.Center);

            // The ring tracks the disc rather than framing it, so a disc that
            // comes and goes is never glimpsed through a border.
            _ring = Widgets.Holder(root, "Ring");
            Image ringCircle = _ring.gameObject.AddComponent<Image>();
            ringCircle.sprite = Style.RingCircle;
            ringCircle.color = Style.Edge;
            ringCircle.raycastTarget = false;
            // The ring is a sibling on the root, so the disc's mask does not clip it. Shifted 4
            // units toward the corner and made 8 units larger, it reaches 4 units past the disc on
            // every side: 198 across around the 190 disc.
            Widgets.Place(_ring, new Vector2(-Right + 4f, -Top + 4f), new Vector2(Diameter + 8f, Diameter + 8f), Anchor.TopRight);

            _biomePill = Widgets.Box(root, "Biome", Style.Panel, outlined: true);
            Style.Outline(_biomePill, Style.Edge);
            // An x of -Right - Diameter / 2, which is -125, puts the pill over the disc's centre
            // line. The top-middle pivot lets the width set in Tick grow evenly both ways around
            // that line.
            Widgets.Place(_biomePill, new Vector2(-Right - Diameter / 2f, -2f), new Vector2(110f, 24f), Anchor.TopRight);
            _biomePill.pivot = new Vector2(0.5f, 1f);
            _biome = Widgets.Fill(_biomePill, string.Empty, 13f, Style.Gold,
                TextAlignmentOptions.Center, outline: 2f);
            _biome.overflowMode = TextOverflowModes.Overflow;
        }

        public void Tick(Player player)
        {
            Minimap map = Minimap.instance;
            // The disc, ring and name show only while the game has its small map up. In any other
            // mode, or before the map exists, all three are hidden and nothing is drawn.
            bool show = map != null && map.m_mapImageSmall != null && map.m_mode == Minimap.MapMode.Small;
            _ring.gameObject.SetActive(show);
            _disc.gameObject.SetActive(show);
            _biomePill.gameObject.SetActive(show);
            if (!show)
            {
                return;
            }

            // The game's small map image is still read here for its material and uvRect, even
            // though HideGame hides its root.
            RawImage source = map.m_mapImageSmall;
            Draw(source);

            _biome.text = map.m_biomeNameSmall != null ? map.m_biomeNameSmall.text : string.Empty;
            // The pill is the text width plus 28 of padding, kept between 80 and the disc's width.
            // A 40-wide name gives 80, a 120-wide one gives 148, and anything over 162 stops at
            // 190.
            _biomePill.sizeDelta = new Vector2(Mathf.Clamp(_biome.preferredWidth + 28f, 80f, Diameter), 24f);

            // Yaw is negated because it turns clockwise seen from above, while a UI z rotation
            // turns anticlockwise on screen; this way, turning right turns the arrow right.
            _player.rectTransform.localEulerAngles = new Vector3(0f, 0f, -player.transform.eulerAngles.y);

            // The visible part of the map, in the map's own coordinates.
            Rect uv = source.uvRect;
            float radius = Diameter / 2f;

            int used = 0;
            foreach (Minimap.PinData pin in GameMap.Pins(map))
            {
                // Pins past the fortieth drawn one are not shown.
                if (used >= _pins.Count)
                {
                    break;
                }
                // The player's own pin is skipped because the arrow already marks the player.
                if (!GameMap.Drawable(pin) || pin.m_type == Minimap.PinType.Player)
                {
                    continue;
                }
                (float mapX, float mapY) = GameMap.WorldToMap(map, pin.m_pos);
                (float cx, float cy)? local = MapMath.ToLocal(
                    mapX, mapY, uv.x, uv.y, uv.width, uv.height,
                    Diameter, Diameter);

                // Past the cut edge a pin is left out rather than drawn over
                // the ring.
                Vector2 at = new Vector2(local.GetValueOrDefault().cx - radius, local.GetValueOrDefault().cy - radius);
                // Subtracting the radius from ToLocal's result gives a position measured from the
                // disc's centre, as the Center anchor below needs. It is worked out from the
                // default value before the null check, and that check then drops a null result
                // anyway. Keeping the centre within radius - 8, which is 87, keeps a 16-wide icon
                // inside the cut: at (85, 0) a pin shows, at (90, 0) it is skipped.
                if (local == null || at.magnitude > radius - 8f)
                {
                    continue;
                }

                // used counts only the pins actually placed, so slots fill from the front in pin
                // order each tick.
                Image icon = _pins[used++];
                icon.sprite = pin.m_icon;
                icon.gameObject.SetActive(true);
                Widgets.Place(icon.rectTransform, at, new Vector2(16f, 16f), Anchor.Center);
            }

            // Slots left over from an earlier tick with more pins are hidden here.
            for (; used < _pins.Count; used++)
            {
                _pins[used].gameObject.SetActive(false);
            }
        }

        private void Draw(RawImage source)
        {
            // Without a material there is nothing to draw with, and the map image keeps whatever
            // texture it last had.
            Material material = source.material;
            if (material == null)
            {
                return;
            }

            // The texture is made again if it was never made, or if IsCreated reports it lost; a
            // lost one is destroyed first, as nothing else ever frees it.
            if (_texture == null || !_texture.IsCreated())
            {
                if (_texture != null) UnityEngine.Object.Destroy(_texture);
                _texture = new RenderTexture(TextureSize, TextureSize, 0, RenderTextureFormat.ARGB32)
                {
                    name = "RuneChart UI minimap",
                    hideFlags = HideFlags.HideAndDontSave,
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp,
                };
                _texture.Create();
            }

            Rect uv = source.uvRect;

            // The active target is saved and restored around the drawing, so whatever rendering
            // follows still draws where it expects.
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = _texture;
            GL.PushMatrix();
            // LoadOrtho maps 0 to 1 onto the whole texture, so the quad below covers it exactly.
            GL.LoadOrtho();
            // Clearing to transparent first keeps the last tick's picture from showing through,
            // and it leaves the texture blank when the pass below fails.
            GL.Clear(false, true, Color.clear);

            if (material.SetPass(0))
            {
                GL.Begin(GL.QUADS);
                GL.Color(Color.white);
                // Each corner of the quad takes the matching corner of uvRect. Only the part of
                // the map the game is showing is copied, stretched over the full texture.
                GL.TexCoord2(uv.xMin, uv.yMin); GL.Vertex3(0f, 0f, 0f);
                GL.TexCoord2(uv.xMin, uv.yMax); GL.Vertex3(0f, 1f, 0f);
                GL.TexCoord2(uv.xMax, uv.yMax); GL.Vertex3(1f, 1f, 0f);
                GL.TexCoord2(uv.xMax, uv.yMin); GL.Vertex3(1f, 0f, 0f);
                GL.End();
            }
            else if (!_logged)
            {
                // The flag keeps the warning to a single line rather than one each tick.
                _logged = true;
                Plugin.Log.LogWarning("Minimap: the map shader " + material.shader?.name + " has no pass to draw with.");
            }

            GL.PopMatrix();
            RenderTexture.active = previous;

            _map.texture = _texture;
        }

        public void HideGame(global::Hud hud)
        {
            if (Minimap.instance != null)
            {
                // Hide.Off and Hide.On are called as a pair on the same game object, so what is
                // hidden while the widget is on comes back when it is turned off.
                Hide.Off(Minimap.instance.m_smallRoot);
            }
        }

        public void ShowGame(global::Hud hud)
        {
            if (Minimap.instance != null)
            {
                Hide.On(Minimap.instance.m_smallRoot);
            }
        }
    }
}
