/*
 * Starts the mod and drives it. Awake binds the config first, then stops on a machine with no
 * graphics device, so no Harmony patch is applied and no part is made there. Otherwise it patches
 * the whole assembly and registers seven parts in the static Parts list. Update then ticks every
 * registered part once per frame through SafeTick, in the order they were added. The config
 * entries are static fields of UiConfig and stay null until Bind runs in Awake.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RuneChartUI.BuildUi;
using RuneChartUI.Hud;
using RuneChartUI.InventoryUi;
using RuneChartUI.Map;
using RuneChartUI.MenuUi;
using RuneChartUI.Stations;
using RuneChartUI.Ui;
using UnityEngine;
using UnityEngine.Rendering;

namespace RuneChartUI
{
    // One blue UI for the windows the game already has: HUD, inventory and chests, menus, the build menu,
    // the map and stations. Each part can be switched off in the config; a part that fails gives the game's
    // UI back for the rest of the run and the others stay.
    [BepInPlugin(Guid, Name, Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "quarevio.runechartui";
        public const string Name = "RuneChart UI";
        public const string Version = "1.0.0";

        /// <summary>
        /// Set at the very start of Awake, before config binding and part creation, so everything
        /// that runs later can log through it.
        /// </summary>
        internal static ManualLogSource Log { get; private set; } = null!;
        /// <summary>
        /// Shared by the whole mod. The order of adding is the order of ticking, so BuildPart ticks
        /// before BuildSkin within a frame. It stays empty on a server.
        /// </summary>
        internal static readonly List<Part> Parts = new List<Part>();

        private bool _headless;

        /// <summary>
        /// True only while the game's Localization instance exists and reports Czech as the
        /// selected language. Before Localization is up it is false.
        /// </summary>
        internal static bool Cs => Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Czech";

        private void Awake()
        {
            Log = Logger;
            // Binding runs before the server check, so the entries are bound on a server as well.
            UiConfig.Bind(Config);
            // A server runs with the null renderer; there is nothing to draw there.
            _headless = SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;
            if (_headless)
            {
                Log.LogInfo($"{Name} {Version} has nothing to draw on a server.");
                return;
            }
            // PatchAll applies every Harmony patch class in this assembly at once. It is never
            // reached on a server, so none of them run there.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            Parts.Add(new HudPart());
            Parts.Add(new InventoryPart());
            Parts.Add(new MenuPart());
            Parts.Add(new BuildPart());
            Parts.Add(new BuildSkin());
            Parts.Add(new MapPart());
            Parts.Add(new StationPart());
            Log.LogInfo($"{Name} {Version} loaded.");
        }

        // A drawn UI has to follow the game every frame.
        private void Update()
        {
            if (_headless) return;
            // SafeTick catches a part's own exceptions, so one failing part does not stop the rest
            // of this loop.
            foreach (var part in Parts) part.SafeTick();
        }
    }

    // One switch per part and one per HUD widget.
    internal static class UiConfig
    {
        public static ConfigEntry<bool> Hud = null!;
        public static ConfigEntry<bool> Inventory = null!;
        public static ConfigEntry<bool> BuildMenu = null!;
        public static ConfigEntry<string> BuildMenuLayout = null!;
        public static ConfigEntry<bool> Map = null!;
        public static ConfigEntry<bool> Menu = null!;
        public static ConfigEntry<bool> StationPanel = null!;

        public static ConfigEntry<bool> HudMinimap = null!;
        public static ConfigEntry<bool> HudInfo = null!;
        public static ConfigEntry<bool> HudEffects = null!;
        public static ConfigEntry<bool> HudCompass = null!;
        public static ConfigEntry<bool> HudVitals = null!;
        public static ConfigEntry<bool> HudHotbar = null!;

        /// <summary>
        /// Must run before any entry is read. Every part and widget switch defaults to true, so a
        /// fresh config turns on the whole new UI.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            Hud = Part(config, "Hud", "The new HUD. Off: the game's HUD.");
            Inventory = Part(config, "Inventory", "The new inventory, chest and crafting window. Off: the game's.");
            BuildMenu = Part(config, "BuildMenu", "RuneChart UI's look for the build menu. Off: the game's.");
            // A string rather than a bool. The acceptable-value list limits it to Game or
            // RuneChart, with Game as the default.
            BuildMenuLayout = config.Bind("Parts", "BuildMenuLayout", "Game",
                new ConfigDescription(
                    "Game: the game's build menu in RuneChart UI's look. RuneChart: RuneChart UI's own build window with search.",
                    new AcceptableValueList<string>("Game", "RuneChart")));
            Map = Part(config, "Map", "The new large map frame, pins and filters. Off: the game's.");
            Menu = Part(config, "Menu", "The new escape menu. Off: the game's.");
            StationPanel = Part(config, "StationPanel", "A panel with queue, fuel and time when looking at a furnace, kiln or fire.");

            HudMinimap = Widget(config, "Minimap", "Round minimap at the top right.");
            HudInfo = Widget(config, "Info", "Position, wind and time under the minimap.");
            HudEffects = Widget(config, "StatusEffects", "List of status effects with names and time left.");
            HudCompass = Widget(config, "Compass", "Compass bar with map pins at the top.");
            HudVitals = Widget(config, "Vitals", "Health, stamina, eitr and foods at the bottom left.");
            HudHotbar = Widget(config, "Hotbar", "Hotbar with key numbers at the top left.");
        }

        /// <summary>
        /// The null check lets this be read before Bind without throwing. It is true only for the
        /// exact value RuneChart, so any other value, or no binding yet, gives false.
        /// </summary>
        public static bool CustomBuildMenu => BuildMenuLayout != null && BuildMenuLayout.Value == "RuneChart";

        /// <summary>
        /// Part switches go under the Parts section and widget switches under HUD. Both default to
        /// true.
        /// </summary>
        private static ConfigEntry<bool> Part(ConfigFile config, string key, string text) =>
            config.Bind("Parts", key, true, text);

        private static ConfigEntry<bool> Widget(ConfigFile config, string key, string text) =>
            config.Bind("HUD", key, true, text);
    }
}
