/*
 * Shows a floating panel for whatever smelter or fire the local player is hovering over, and hides
 * it whenever there is no such target or another screen is open. Each Tick looks for a Smelter in
 * the hovered object's parents first and a Fireplace only if none is found. The panel is built
 * once, on first use. For a smelter it reads the queued item names from the station's network
 * data, groups them into rows, and adds a fuel row and a time line. For a fire it shows only fuel
 * and burn time. Both show methods lay out rows from the top, adding up a running y offset, and
 * return the final height, which Tick applies to the panel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Stations
{
    /// <summary>
    /// Panel part whose widgets persist between frames and are only shown, hidden, moved and
    /// relabelled.
    /// </summary>
    internal sealed class StationPart : Part
    {
        /// <summary>
        /// Content rows are 236 wide at x 12, which leaves a 12-pixel margin on each side of this
        /// width.
        /// </summary>
        private const float Width = 260f;
        /// <summary>
        /// Only this many grouped item kinds get a row; any further kinds from the queue are not
        /// displayed.
        /// </summary>
        private const int MaxQueueRows = 5;

        /// <summary>
        /// Delegates bound once at type initialisation to the game's non-public smelter methods, so
        /// reading each frame avoids repeated reflection lookups.
        /// </summary>
        private static readonly Func<Smelter, float> SmelterFuel = AccessTools.MethodDelegate<Func<Smelter, float>>(AccessTools.Method(typeof(Smelter), "GetFuel"), null, true);
        private static readonly Func<Smelter, int> SmelterQueue = AccessTools.MethodDelegate<Func<Smelter, int>>(AccessTools.Method(typeof(Smelter), "GetQueueSize"), null, true);
        private static readonly Func<Smelter, float> SmelterBake = AccessTools.MethodDelegate<Func<Smelter, float>>(AccessTools.Method(typeof(Smelter), "GetBakeTimer"), null, true);
        /// <summary>
        /// Field refs for the stations' network view, which gives the ZDO holding the synced queue
        /// and fuel values.
        /// </summary>
        private static readonly AccessTools.FieldRef<Smelter, ZNetView> SmelterView = AccessTools.FieldRefAccess<Smelter, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<Fireplace, ZNetView> FireView = AccessTools.FieldRefAccess<Fireplace, ZNetView>("m_nview");

        private RectTransform _root;
        private RectTransform _panel;
        private TextMeshProUGUI _title;
        private RectTransform _fuelRow;
        private Image _fuelIcon;
        private TextMeshProUGUI _fuelText;
        private UiBar _fuelBar;
        private TextMeshProUGUI _time;
        /// <summary>
        /// Pre-built queue rows created in Build and reused every frame; _items is a scratch list
        /// cleared on each smelter refresh.
        /// </summary>
        private readonly List<(RectTransform Row, Image Icon, TextMeshProUGUI Text)> _queue = new List<(RectTransform, Image, TextMeshProUGUI)>();
        private readonly List<string> _items = new List<string>();

        public override string Name => "StationPanel";

        protected override bool Wanted() => UiConfig.StationPanel.Value;

        protected override void Tick()
        {
            Player local = Player.m_localPlayer;
            GameObject hover = local != null ? local.GetHoverObject() : null;
            // The panel is suppressed while the inventory, pause menu, build piece selection or
            // large map is open, or before the UI font is available.
            bool block = InventoryGui.IsVisible() || Menu.IsVisible() || global::Hud.IsPieceSelectionVisible()
                         || (Minimap.instance != null && Minimap.instance.m_mode == Minimap.MapMode.Large)
                         || Style.Font == null;

            Smelter smelter = hover != null && !block ? hover.GetComponentInParent<Smelter>() : null;
            // A Fireplace is searched only when no Smelter was found, so a smelter takes priority
            // if an object's parents carry both.
            Fireplace fire = hover != null && !block && smelter == null ? hover.GetComponentInParent<Fireplace>() : null;
            if (smelter == null && fire == null) { Restore(); return; }

            // Lazy build: widgets are created on the first frame a station is hovered and kept
            // afterwards.
            if (_root == null) Build();
            _root.gameObject.SetActive(true);

            // The show method returns the content height it laid out, so the panel box always fits
            // the rows currently visible.
            float height = smelter != null ? ShowSmelter(smelter) : ShowFire(fire);
            _panel.sizeDelta = new Vector2(Width, height);
        }

        protected override void Restore()
        {
            // Deactivates only when active, so calling this every idle frame does no redundant
            // work.
            if (_root != null && _root.gameObject.activeSelf) _root.gameObject.SetActive(false);
        }

        private void Build()
        {
            _root = Overlay.Create("Station", Overlay.Station);
            _panel = Widgets.Box(_root, "Station", Style.PanelSoft);
            _panel.GetComponent<Image>().raycastTarget = false;
            Style.Outline(_panel, Style.EdgeSoft, 0f);
            Widgets.Place(_panel, new Vector2(60f, 0f), new Vector2(Width, 100f), Anchor.Center);
            // With the pivot at the left-middle edge, the panel starts 60 px right of screen
            // centre, and height changes extend it equally up and down.
            _panel.pivot = new Vector2(0f, 0.5f);

            _title = Widgets.Label(_panel, string.Empty, 17f, Style.Gold, TextAlignmentOptions.Left);
            Widgets.Place(_title.rectTransform, new Vector2(12f, -8f), new Vector2(236f, 24f), Anchor.TopLeft);

            for (int i = 0; i < MaxQueueRows; i++)
            {
                RectTransform row = Widgets.Holder(_panel, "Queued");
                // Rows are stacked 26 apart below the 36-pixel title area, so row i sits at 36 +
                // 26·i; the fifth row is at 140.
                Widgets.Place(row, new Vector2(12f, -36f - i * 26f), new Vector2(236f, 24f), Anchor.TopLeft);
                Image icon = Widgets.Icon(row, 22f);
                Widgets.Place(icon.rectTransform, Vector2.zero, new Vector2(22f, 22f), Anchor.Left);
                TextMeshProUGUI text = Widgets.Label(row, string.Empty, 14f, Style.Body, TextAlignmentOptions.Left);
                Widgets.Place(text.rectTransform, new Vector2(30f, 0f), new Vector2(206f, 24f), Anchor.Left);
                _queue.Add((row, icon, text));
            }

            _fuelRow = Widgets.Holder(_panel, "Fuel");
            _fuelIcon = Widgets.Icon(_fuelRow, 22f);
            Widgets.Place(_fuelIcon.rectTransform, Vector2.zero, new Vector2(22f, 22f), Anchor.Left);
            _fuelText = Widgets.Label(_fuelRow, string.Empty, 14f, Style.Body, TextAlignmentOptions.Left);
            // Inside the 30-high fuel row, the text sits 4 above its centre line and the 4-high
            // bar sits 10 below it.
            Widgets.Place(_fuelText.rectTransform, new Vector2(30f, 4f), new Vector2(206f, 20f), Anchor.Left);
            _fuelBar = Widgets.Bar(_fuelRow, Style.Stamina, false);
            Widgets.Place(_fuelBar.Root, new Vector2(30f, -10f), new Vector2(206f, 4f), Anchor.Left);

            // The time label is not placed here; PlaceTime positions it below whatever rows are
            // visible.
            _time = Widgets.Label(_panel, string.Empty, 14f, Style.Quiet, TextAlignmentOptions.Left);
        }

        private float ShowSmelter(Smelter smelter)
        {
            bool cs = Plugin.Cs;
            _title.text = Localization.instance.Localize(smelter.m_name);

            ZNetView view = SmelterView(smelter);
            ZDO zdo = view != null ? view.GetZDO() : null;
            // The queue count comes from the game method, while each entry is read from the ZDO
            // key "item" plus the index written with invariant digits; without a ZDO the loop adds
            // nothing.
            int size = SmelterQueue(smelter);
            _items.Clear();
            for (int i = 0; i < size && zdo != null; i++)
                _items.Add(zdo.GetString("item" + i.ToString(CultureInfo.InvariantCulture), ""));
            // Groups the raw names into (prefab name, count) pairs.
            List<(string Item, int Count)> counts = StationMath.CountQueue(_items);

            float y = 36f;
            // y starts below the title and grows by 26 per shown row; two item kinds give 36 + 52
            // = 88.
            for (int i = 0; i < _queue.Count; i++)
            {
                (RectTransform row, Image icon, TextMeshProUGUI text) = _queue[i];
                bool show = i < counts.Count;
                row.gameObject.SetActive(show);
                if (!show) continue;
                // If the prefab cannot be found, the icon is disabled and the raw queued name is
                // shown instead of a localized one.
                ItemDrop drop = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(counts[i].Item)?.GetComponent<ItemDrop>() : null;
                icon.sprite = drop != null ? drop.m_itemData.GetIcon() : null;
                icon.enabled = drop != null;
                string name = drop != null ? Localization.instance.Localize(drop.m_itemData.m_shared.m_name) : counts[i].Item;
                text.text = name + "  ×" + counts[i].Count.ToString(CultureInfo.InvariantCulture);
                y += 26f;
            }
            // An empty queue still uses the first row to show the empty text, so the fuel row
            // never sits directly under the title; y becomes 62.
            if (counts.Count == 0)
            {
                (RectTransform row, Image icon, TextMeshProUGUI text) = _queue[0];
                row.gameObject.SetActive(true);
                icon.enabled = false;
                text.text = UiText.Empty(cs);
                y += 26f;
            }

            // Smelters with no fuel item hide the fuel row and pass zero fuel to the time
            // estimate.
            bool hasFuel = smelter.m_fuelItem != null;
            float fuel = hasFuel ? SmelterFuel(smelter) : 0f;
            _fuelRow.gameObject.SetActive(hasFuel);
            if (hasFuel)
            {
                // A 4-pixel gap, then the 30-high row plus 2 of spacing, which accounts for the 32
                // added below.
                y += 4f;
                Widgets.Place(_fuelRow, new Vector2(12f, -y), new Vector2(236f, 30f), Anchor.TopLeft);
                _fuelIcon.sprite = smelter.m_fuelItem.m_itemData.GetIcon();
                _fuelIcon.enabled = true;
                // Fuel is floored for display, so 7.6 of 20 reads "7/20".
                _fuelText.text = UiText.Fuel(cs) + "  " + Mathf.FloorToInt(fuel).ToString(CultureInfo.InvariantCulture) + "/" + smelter.m_maxFuel.ToString(CultureInfo.InvariantCulture);
                _fuelBar.Set(HudMath.Fraction(fuel, smelter.m_maxFuel));
                y += 32f;
            }

            float? seconds = StationMath.SmelterSeconds(size, smelter.m_secPerProduct, SmelterBake(smelter), fuel, smelter.m_fuelPerProduct, hasFuel);
            // With no estimate, the no-fuel text appears only when items are queued and the
            // smelter uses fuel; otherwise the time line is hidden.
            string time = seconds.HasValue ? UiText.TimeLeft(cs) + "  " + Format.Duration(seconds.Value)
                : (size > 0 && hasFuel ? UiText.NoFuel(cs) : string.Empty);
            return PlaceTime(time, y);
        }

        private float ShowFire(Fireplace fire)
        {
            bool cs = Plugin.Cs;
            _title.text = Localization.instance.Localize(fire.m_name);
            // Fires have no queue, so every queue row is hidden.
            foreach ((RectTransform row, Image icon, TextMeshProUGUI text) in _queue) row.gameObject.SetActive(false);

            float y = 36f;
            ZNetView view = FireView(fire);
            ZDO zdo = view != null ? view.GetZDO() : null;
            // Fuel comes from the synced "fuel" float and is read as 0 when there is no view or
            // ZDO.
            float fuel = zdo != null ? zdo.GetFloat("fuel", 0f) : 0f;
            _fuelRow.gameObject.SetActive(!fire.m_infiniteFuel);
            if (!fire.m_infiniteFuel)
            {
                Widgets.Place(_fuelRow, new Vector2(12f, -y), new Vector2(236f, 30f), Anchor.TopLeft);
                _fuelIcon.sprite = fire.m_fuelItem != null ? fire.m_fuelItem.m_itemData.GetIcon() : null;
                _fuelIcon.enabled = fire.m_fuelItem != null;
                // Fire fuel is rounded up rather than floored, so 0.2 remaining still reads 1
                // until it reaches zero.
                _fuelText.text = UiText.Fuel(cs) + "  " + Mathf.CeilToInt(fuel).ToString(CultureInfo.InvariantCulture) + "/" + fire.m_maxFuel.ToString(CultureInfo.InvariantCulture);
                _fuelBar.Set(HudMath.Fraction(fuel, fire.m_maxFuel));
                y += 32f;
            }

            float? seconds = StationMath.FireSeconds(fuel, fire.m_secPerFuel, fire.m_infiniteFuel);
            // A null estimate is shown as burning indefinitely, zero or less as no fuel, and
            // anything else as a formatted duration.
            string time = seconds == null ? UiText.Burning(cs) + "  ∞"
                : seconds.Value <= 0f ? UiText.NoFuel(cs)
                : UiText.Burning(cs) + "  " + Format.Duration(seconds.Value);
            return PlaceTime(time, y);
        }

        /// <summary>
        /// Places the time line at y when the text is non-empty, then adds 8 of bottom padding. For
        /// example, two item kinds plus fuel give 88 → 92 for the fuel row → 124 for the time line
        /// → 148, for a height of 156.
        /// </summary>
        private float PlaceTime(string time, float y)
        {
            _time.gameObject.SetActive(time.Length > 0);
            if (time.Length > 0)
            {
                Widgets.Place(_time.rectTransform, new Vector2(12f, -y), new Vector2(236f, 22f), Anchor.TopLeft);
                _time.text = time;
                y += 24f;
            }
            return y + 8f;
        }
    }
}
