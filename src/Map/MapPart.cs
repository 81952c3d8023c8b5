/*
 * Each tick while the game's large map is open and a local player exists, this hides the game's
 * own large-map UI except the map image and draws an overlay on top of that image. The overlay has
 * a frame, a pooled set of pin icons with names, the player arrow, per-type filter chips with
 * counts, a hint box, zoom buttons and a share toggle. Tick builds the widgets once and then
 * re-lays them out every tick from the map image's current rectangle, so the overlay follows the
 * image. Close reverses the hiding and tells PinDialog the map closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RuneChartUI.Core;
using RuneChartUI.Ui;

namespace RuneChartUI.Map
{
    /// <summary>The map tool that stands in for the game's large map while UiConfig.Map is on.</summary>
    internal sealed class MapPart : Part
    {
        /// <summary>
        /// Size of the pin pool built once in Build; pins past the first 400 drawable ones are not
        /// shown in a tick.
        /// </summary>
        private const int MaxPins = 400;
        private const float PinSize = 26f;
        private const float PlayerSize = 22f;
        /// <summary>
        /// The − button multiplies the current zoom value by 1.5 and + multiplies it by 1/1.5
        /// (about 0.667), so one press of each returns to the starting value.
        /// </summary>
        private const float ZoomStep = 1.5f;
        /// <summary>
        /// Width of the title box; the chips row starts 14 px to its right.
        /// </summary>
        private const float InfoWidth = 190f;

        private RectTransform _root;
        private RectTransform _frame;
        private RectTransform _pinLayer;
        private Image _player;
        private RectTransform _infoBox;
        private RectTransform _chipsRow;
        private TextMeshProUGUI _hints;
        private RectTransform _hintsBox;
        private RectTransform _zoomBox;
        private Button _share;

        public override string Name => "Map";
        /// <summary>
        /// True from a tick that shows the overlay until the next Close; Close uses it so
        /// PinDialog.MapClosed runs once per closing.
        /// </summary>
        public static bool Active { get; private set; }
        protected override bool Wanted() => UiConfig.Map.Value;

        protected override void Tick()
        {
            var map = Minimap.instance;
            var player = Player.m_localPlayer;
            // Any missing piece closes the overlay and restores the game map; this repeats every
            // tick while the map is shut, and Active keeps the PinDialog notice to the first time.
            if (map == null || player == null || map.m_mode != Minimap.MapMode.Large || map.m_largeRoot == null
                || map.m_mapImageLarge == null || Style.Font == null)
            { Close(map); return; }
            // Built lazily here, after the font check above, and only once.
            if (_root == null) Build();

            // The game's map and pin images are hidden; only its texture is kept, under our own drawing.
            Hide.Off(map.m_largeRoot);
            // The map image stays visible because it still supplies the texture and the rectangle
            // that MapRect measures; Close undoes these calls with On and Release.
            Hide.Except(map.m_mapImageLarge.gameObject);
            Hide.Off(map.m_pinRootLarge != null ? map.m_pinRootLarge.gameObject : null);
            Hide.Off(map.m_pinNameRootLarge != null ? map.m_pinNameRootLarge.gameObject : null);
            _root.gameObject.SetActive(true);
            Active = true;

            // The rectangle is in root-local units with its origin at the root's bottom-left.
            var r = MapRect(map);
            // The frame extends 6 px past the map on each side: a map at (100, 50) sized 800×600
            // gives a frame at (94, 44) sized 812×612.
            Widgets.Place(_frame, new Vector2(r.x - 6, r.y - 6), new Vector2(r.width + 12, r.height + 12),
                Anchor.BottomLeft);
            Widgets.Place(_pinLayer, new Vector2(r.x, r.y), new Vector2(r.width, r.height), Anchor.BottomLeft);

            // ---- One large heading ----
            Widgets.Place(_infoBox, new Vector2(r.x + 14, r.yMax - 14), new Vector2(InfoWidth, 40), Anchor.BottomLeft);
            // Changing the pivot after Place makes the given point the box's top-left corner, so
            // the box hangs 14 px below the map's top edge.
            _infoBox.pivot = new Vector2(0, 1);
            Widgets.Place(_chipsRow, new Vector2(r.x + 14 + InfoWidth + 14, r.yMax - 14),
                new Vector2(Mathf.Max(100, r.width - InfoWidth - 42), 40), Anchor.BottomLeft);
            _chipsRow.pivot = new Vector2(0, 1);

            // ---- Hints and zoom below the heading ----
            float hintsW = Mathf.Min(_hints.preferredWidth + 28, r.width * 0.65f);
            Widgets.Place(_hintsBox, new Vector2(r.x + 14, r.y + 14), new Vector2(hintsW, 40), Anchor.BottomLeft);
            Widgets.Place(_zoomBox, new Vector2(r.xMax - 14, r.y + 14), new Vector2(150, 40), Anchor.BottomLeft);
            // With a bottom-right pivot, the zoom box's right edge sits 14 px inside the map's
            // right edge.
            _zoomBox.pivot = new Vector2(1, 0);

            var pub = map.m_publicPosition;
            // The share button mirrors the game's public-position toggle: it is shown only while
            // that toggle is active, and its color shows isOn.
            _share.gameObject.SetActive(pub != null && pub.gameObject.activeInHierarchy);
            if (pub != null)
            {
                // The right edge sits 8 px left of the 150 px zoom box.
                Widgets.Place((RectTransform)_share.transform, new Vector2(r.xMax - 14 - 150 - 8, r.y + 14),
                    new Vector2(170, 40), Anchor.BottomLeft);
                ((RectTransform)_share.transform).pivot = new Vector2(1, 0);
                _share.interactable = pub.interactable;
                _share.GetComponent<Image>().color = pub.isOn ? Style.Selected : Style.Button;
            }

            // The pins run before the chips and the dialog, and all three run on every visible
            // tick.
            DrawPins(map, player, r);
            Chips(map);
            PinDialog.Tick();
        }

        protected override void Restore() => Close(Minimap.instance);

        private void Close(Minimap map)
        {
            if (Active) PinDialog.MapClosed();
            Active = false;
            if (_root != null && _root.gameObject.activeSelf) _root.gameObject.SetActive(false);
            if (map != null)
            {
                Hide.On(map.m_largeRoot);
                Hide.Release(map.m_mapImageLarge != null ? map.m_mapImageLarge.gameObject : null);
                Hide.On(map.m_pinRootLarge != null ? map.m_pinRootLarge.gameObject : null);
                Hide.On(map.m_pinNameRootLarge != null ? map.m_pinNameRootLarge.gameObject : null);
            }
        }

        private void Build()
        {
            bool cs = Plugin.Cs;
            _root = Overlay.Create("Map", Overlay.Window);

            _frame = Widgets.Holder(_root, "Frame");
            Style.Outline(_frame, Style.Edge, 0);
            // The frame's outline images ignore raycasts, so clicks on the frame reach the map
            // underneath.
            foreach (var img in _frame.GetComponentsInChildren<Image>()) img.raycastTarget = false;

            _pinLayer = Widgets.Holder(_root, "Pins");
            // Clips the pins and their names at the map's edges.
            _pinLayer.gameObject.AddComponent<RectMask2D>();
            // The whole pool is created up front and hidden; DrawPins only activates and moves
            // entries, so it makes no per-tick widget objects.
            for (int i = 0; i < MaxPins; i++)
            {
                var holder = Widgets.Holder(_pinLayer, "Pin");
                var img = Widgets.Icon(holder, PinSize);
                Widgets.Place(img.rectTransform, Vector2.zero, new Vector2(PinSize, PinSize), Anchor.Center);
                var name = Widgets.Label(holder, string.Empty, 13, Style.Body, TextAlignmentOptions.Top);
                name.fontStyle = FontStyles.Bold;
                Style.Outlined(name);
                // With a top-center pivot, the name hangs just below the icon.
                Widgets.Place(name.rectTransform, new Vector2(0, -PinSize / 2 - 1), new Vector2(200, 18), Anchor.Center);
                name.rectTransform.pivot = new Vector2(0.5f, 1);
                holder.gameObject.SetActive(false);
                _pins.Add((holder, img, name));
            }
            // The arrow is a later sibling than every pin, and DrawPins also moves it to the end
            // each tick.
            _player = Widgets.Icon(_pinLayer, PlayerSize);
            _player.sprite = Style.Arrow;
            _player.color = Style.Gold;

            _infoBox = Widgets.Box(_root, "Info", Style.PanelSoft);
            _infoBox.GetComponent<Image>().raycastTarget = false;
            Style.Outline(_infoBox, Style.EdgeSoft, 0);
            var title = Widgets.Label(_infoBox, UiText.Map(cs), 18, Style.Gold, TextAlignmentOptions.MidlineLeft);
            Style.TitleCaps(title);
            Widgets.Place(title.rectTransform, Vector2.zero, new Vector2(InfoWidth, 40), Anchor.Center);
            title.alignment = TextAlignmentOptions.Center;

            _chipsRow = Widgets.Holder(_root, "Filters");

            _hintsBox = Widgets.Box(_root, "Hints", Style.PanelSoft);
            _hintsBox.GetComponent<Image>().raycastTarget = false;
            Style.Outline(_hintsBox, Style.EdgeSoft, 0);
            _hints = Widgets.Fill(_hintsBox, UiText.MapHints(cs), 15, Style.Body, TextAlignmentOptions.Center);

            _zoomBox = Widgets.Holder(_root, "Zoom");
            // "−" passes ZoomStep and "+" passes its inverse.
            var minus = Widgets.MakeButton(_zoomBox, "−", () => Zoom(ZoomStep), 20);
            Widgets.Place((RectTransform)minus.transform, new Vector2(0, 0), new Vector2(40, 40), Anchor.BottomLeft);
            var plus = Widgets.MakeButton(_zoomBox, "+", () => Zoom(1f / ZoomStep), 20);
            Widgets.Place((RectTransform)plus.transform, new Vector2(46, 0), new Vector2(40, 40), Anchor.BottomLeft);
            var center = Widgets.MakeButton(_zoomBox, "◎", ToPlayer, 20);
            Widgets.Place((RectTransform)center.transform, new Vector2(92, 0), new Vector2(58, 40), Anchor.BottomLeft);
            // A click flips the game's toggle only when it exists and is interactable; the
            // button's color catches up on the next Tick.
            _share = Widgets.MakeButton(_root, UiText.SharePosition(cs), () =>
            {
                var t = Minimap.instance != null ? Minimap.instance.m_publicPosition : null;
                if (t != null && t.interactable) t.isOn = !t.isOn;
            }, 15);

            PinDialog.Build(_root);
        }

        /// <summary>
        /// Corner 0 (bottom-left) and corner 2 (top-right) of the map image are mapped into
        /// root-local points with no camera. Those points are measured from the root's center, so
        /// adding half the root size moves them to the bottom-left origin that the placement uses.
        /// For example, in a 1920×1080 root, the local point (-400, -300) becomes (560, 240).
        /// </summary>
        private Rect MapRect(Minimap map)
        {
            var size = Overlay.Size(_root);
            map.m_mapImageLarge.rectTransform.GetWorldCorners(_corners);
            Vector2 min, max;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_root, _corners[0], null, out min);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_root, _corners[2], null, out max);
            min += size / 2;
            max += size / 2;
            return new Rect(min, max - min);
        }

        /// <summary>
        /// The map image's uvRect is the visible window of the texture; MapMath.ToLocal converts
        /// map coordinates through it into pixels inside rect, and a null result skips the pin.
        /// </summary>
        private void DrawPins(Minimap map, Player player, Rect rect)
        {
            var uv = map.m_mapImageLarge.uvRect;
            int used = 0;
            // Drawn straight from the game's own pin list.
            foreach (var p in GameMap.Pins(map))
            {
                if (used >= _pins.Count) break;
                if (!GameMap.Drawable(p) || !GameMap.TypeVisible(map, p.m_type)) continue;
                var (mx, my) = GameMap.WorldToMap(map, p.m_pos);
                var pos = MapMath.ToLocal(mx, my, uv.x, uv.y, uv.width, uv.height, rect.width, rect.height);
                if (pos == null) continue;
                // used counts the filled pool entries; the loop below hides the rest.
                var entry = _pins[used++];
                entry.root.gameObject.SetActive(true);
                Widgets.Place(entry.root, new Vector2(pos.Value.x, pos.Value.y), new Vector2(PinSize, PinSize), Anchor.BottomLeft);
                entry.root.pivot = new Vector2(0.5f, 0.5f);
                entry.icon.sprite = p.m_icon;
                // Checked pins get a 45% alpha icon and the quiet name color.
                entry.icon.color = p.m_checked ? new Color(1, 1, 1, 0.45f) : Color.white;
                entry.name.text = _names.Get(p.m_name);
                entry.name.color = p.m_checked ? Style.Quiet : Style.Body;
            }
            // The activeSelf check avoids calling SetActive on entries that are already hidden.
            for (int i = used; i < _pins.Count; i++)
                if (_pins[i].root.gameObject.activeSelf) _pins[i].root.gameObject.SetActive(false);

            var (px, py) = GameMap.WorldToMap(map, player.transform.position);
            var playerAt = MapMath.ToLocal(px, py, uv.x, uv.y,
                uv.width, uv.height, rect.width, rect.height);
            _player.gameObject.SetActive(playerAt != null);
            if (playerAt != null)
            {
                Widgets.Place(_player.rectTransform, new Vector2(playerAt.Value.x, playerAt.Value.y), new Vector2(20, 22), Anchor.BottomLeft);
                _player.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                // A yaw of 90 gives a z rotation of −90, which turns the arrow clockwise on
                // screen.
                _player.rectTransform.localEulerAngles = new Vector3(0, 0, -player.transform.eulerAngles.y);
                _player.transform.SetAsLastSibling();
            }
        }

        private readonly List<(RectTransform root, Image icon, TextMeshProUGUI name)> _pins = new List<(RectTransform, Image, TextMeshProUGUI)>();

        /// <summary>
        /// Counts the pins per type, leaving out player, ping and shout pins and any pins marked
        /// for deletion or without an icon. A chip is created the first time its type has pins,
        /// then reused and hidden while the count is zero. Shown chips are laid out left to right
        /// by type number, 82 px apart: if types 0 and 3 have pins, their chips go at x 0 and x 82.
        /// </summary>
        private void Chips(Minimap map)
        {
            _types.Clear();
            foreach (var p in GameMap.Pins(map))
            {
                if (p == null || p.m_shouldDelete || p.m_icon == null) continue;
                if (p.m_type == Minimap.PinType.Player || p.m_type == Minimap.PinType.Ping
                    || p.m_type == Minimap.PinType.Shout) continue;
                _types.Add((int)p.m_type);
            }
            // The count array covers at least 18 types, or more if the game reports more visible
            // types.
            int count = Math.Max(GameMap.VisibleTypes(map).Length, 18);
            var counts = MapMath.CountByType(_types, count);
            float x = 0;
            for (int t = 0; t < counts.Length; t++)
            {
                var type = (Minimap.PinType)t;
                bool exists = counts[t] > 0;
                if (!_chips.TryGetValue(type, out var chip))
                {
                    // A type with no pins and no chip yet gets no chip.
                    if (!exists) continue;
                    var button = Widgets.MakeButton(_chipsRow, string.Empty, () =>
                    {
                        // type is declared inside the loop, so each lambda toggles its own type.
                        if (Minimap.instance != null) GameMap.ToggleFilter(Minimap.instance, type);
                    }, 14);
                    var icon = Widgets.Icon(button.transform, 22);
                    Widgets.Place(icon.rectTransform, new Vector2(8, 0), new Vector2(22, 22), Anchor.Left);
                    var sprite = GameMap.GetSprite(map, type);
                    // If the game has no sprite for the type, the chip falls back to the icon of
                    // the first pin of that type.
                    icon.sprite = sprite != null ? sprite : FirstIcon(map, type);
                    var label = button.GetComponentInChildren<TextMeshProUGUI>();
                    label.alignment = TextAlignmentOptions.MidlineLeft;
                    // The 34 px left margin clears the 22 px icon placed at x 8.
                    label.margin = new Vector4(34, 0, 6, 0);
                    chip = (button, icon, label);
                    _chips[type] = chip;
                }
                chip.button.gameObject.SetActive(exists);
                if (!exists) continue;
                chip.label.text = counts[t].ToString(CultureInfo.InvariantCulture);
                bool vis = GameMap.TypeVisible(map, type);
                // Types filtered out of the map are drawn dimmed.
                chip.icon.color = vis ? Color.white : new Color(1, 1, 1, 0.3f);
                chip.label.color = vis ? Style.Body : Style.Quiet;
                chip.button.GetComponent<Image>().color = vis ? Style.Button : Style.Well;
                Widgets.Place((RectTransform)chip.button.transform, new Vector2(x, 0), new Vector2(76, 36), Anchor.TopLeft);
                x += 82;
            }
        }

        private readonly Dictionary<Minimap.PinType, (Button button, Image icon, TextMeshProUGUI label)> _chips
            = new Dictionary<Minimap.PinType, (Button, Image, TextMeshProUGUI)>();

        private readonly Vector3[] _corners = new Vector3[4];
        private readonly List<int> _types = new List<int>();
        /// <summary>
        /// Pin names go through this cache, which wraps Localization.instance.Localize.
        /// </summary>
        private readonly TextCache _names = new TextCache(s => Localization.instance.Localize(s));

        /// <summary>
        /// Returns null when no pin of the type has an icon.
        /// </summary>
        private static Sprite FirstIcon(Minimap map, Minimap.PinType type)
        {
            foreach (var p in GameMap.Pins(map))
                if (p != null && p.m_type == type && p.m_icon != null) return p.m_icon;
            return null;
        }

        /// <summary>
        /// Reads the current large-map zoom and sets it to that value times factor.
        /// </summary>
        private static void Zoom(float factor)
        {
            var map = Minimap.instance;
            if (map != null) GameMap.SetLargeZoom(map, GameMap.LargeZoom(map) * factor);
        }

        private static void ToPlayer()
        {
            var map = Minimap.instance;
            if (map != null && Player.m_localPlayer != null) GameMap.CenterOnPlayer(map, Player.m_localPlayer);
        }
    }
}
