/*
 * Loads the plug-in as BepInEx would, on a freshly built small world with a config folder of its
 * own, and checks it from outside: config binding and read-back, the seven parts, the server case,
 * and how a part that throws or is switched off gives the game its own panels back. Load is also
 * used by the other test classes. The host collection keeps these tests from running alongside
 * each other, since the engine and Plugin.Parts are shared between them.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using RuneChartUI;
using RuneChartUI.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Xunit;

namespace RuneChartUI.Tests;

// The plug-in loaded as BepInEx loads it, in the stand-in host with a small world.
[Collection("host")]
public class PluginTests
{
    internal static World Load(bool server = false, string config = null)
    {
        // Parts is static, so it is emptied before each load; otherwise parts from an earlier test
        // would still be counted.
        Plugin.Parts.Clear();
        // A new random folder for each load means no config file from an earlier test is read
        // back; a given config is written there under the plug-in's Guid before the plug-in is
        // added.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "runechart-tests", Path.GetRandomFileName());
        if (config != null)
        {
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), config);
        }
        // A Null graphics device stands for a server, which ServerDrawsNothing relies on.
        SystemInfo.graphicsDeviceType = server ? GraphicsDeviceType.Null : GraphicsDeviceType.Vulkan;
        var world = World.Create();
        // The world is built first, so the game's objects already exist when the plug-in component
        // is added.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        return world;
    }

    [Fact]
    public void LoadBindsConfigAndRegistersSevenParts()
    {
        Load();
        Assert.Equal(7, Plugin.Parts.Count);
        Assert.True(UiConfig.Hud.Value);
        Assert.Equal("Game", UiConfig.BuildMenuLayout.Value);
        var file = File.ReadAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"));
        Assert.Contains("BuildMenuLayout = Game", file);
    }

    [Fact]
    public void ConfigValuesAreReadBackFromTheFile()
    {
        var world = Load(config: "[Parts]\nHud = false\nBuildMenuLayout = RuneChart\n");
        // Two steps let the parts run before the game's health panel is checked; with Hud false,
        // that panel stays shown.
        Engine.Step(2);
        Assert.False(UiConfig.Hud.Value);
        Assert.True(UiConfig.CustomBuildMenu);
        Assert.True(Engine.Shown(world.Hud.m_healthPanel));
    }

    // A part that hides a game panel and then throws, as a part meeting a game it does not know would.
    private sealed class Throwing : Part
    {
        public GameObject Panel;
        public override string Name => "Throwing";
        protected override bool Wanted() => true;
        /// <summary>
        /// Hiding the panel before throwing leaves it hidden, so the test can see Restore give it
        /// back.
        /// </summary>
        protected override void Tick() { Hide.Off(Panel); throw new System.InvalidOperationException("broken"); }
        protected override void Restore() => Hide.On(Panel);
    }

    [Fact]
    public void APartThatThrowsLogsOnceGivesTheGameItsUiAndTheOthersGoOn()
    {
        var world = Load();
        var panel = world.Hud.m_buildHud.transform.parent.gameObject;
        // Inserted first so that it runs ahead of the real parts; the HUD still drawing 15
        // afterwards shows that the rest go on.
        Plugin.Parts.Insert(0, new Throwing { Panel = panel });
        // Three steps, yet a single log line is expected.
        Engine.Step(3);
        Assert.Single(ManualLogSource.Lines, l => l.Contains("Throwing stopped"));
        Assert.True(Engine.Shown(panel.transform));
        world.Player.m_health = 15f;
        Engine.Step();
        Assert.Contains(Engine.Texts(), t => t.text == "15");
    }

    [Fact]
    public void APanelHiddenAgainInTheFrameItWasGivenBackStaysHidden()
    {
        var panel = new GameObject("Panel");
        // This runs without Load, because Hide needs no plug-in; Off, On and Off again within one
        // frame must end with the panel hidden.
        Hide.Off(panel);
        Engine.Step();
        Hide.On(panel);
        Hide.Off(panel);
        Engine.Step();
        Assert.False(Engine.Shown(panel.transform));
    }

    [Fact]
    public void APartSwitchedOffGivesTheGameItsWindow()
    {
        var world = Load();
        // After Tab, the plug-in's window takes the place of the game's inventory root, which is
        // hidden.
        Engine.PressKey(Key.Tab);
        Assert.False(Engine.Shown(world.Inventory.m_inventoryRoot));
        UiConfig.Inventory.Value = false;
        Engine.Step();
        Assert.True(Engine.Shown(world.Inventory.m_inventoryRoot));
        Assert.DoesNotContain(Engine.Texts(), t => t.text == "INVENTORY");
    }

    [Fact]
    public void ServerDrawsNothing()
    {
        Load(server: true);
        Engine.Step(2);
        // On a Null graphics device no parts are registered, and the reason is logged.
        Assert.Empty(Plugin.Parts);
        Assert.Contains(ManualLogSource.Lines, l => l.Contains("nothing to draw on a server"));
    }

    [Fact]
    public void HudDrawsVitalsAndHidesTheGamesPanel()
    {
        var world = Load();
        Engine.Step(2);
        // 20 is the health World gives the player.
        Assert.Contains(Engine.Texts(), t => t.text == "20");
        Assert.False(Engine.Shown(world.Hud.m_healthPanel));
        UiConfig.Hud.Value = false;
        Engine.Step();
        Assert.True(Engine.Shown(world.Hud.m_healthPanel));
    }

    [Fact]
    public void HudShowsChangedValuesAndRetiresAWidgetThatThrows()
    {
        var world = Load();
        Engine.Step(2);
        world.Player.m_health = 15f;
        Engine.Step();
        Assert.Contains(Engine.Texts(), t => t.text == "15");
        // With the food's shared data removed, the vitals widget throws; the game's health panel
        // comes back while other HUD text such as Rested is still drawn.
        world.Player.m_foods[0].m_item.m_shared = null;
        Engine.Step(2);
        Assert.True(Engine.Shown(world.Hud.m_healthPanel));
        Assert.Contains(ManualLogSource.Lines, l => l.Contains("HUD Vitals stopped"));
        Assert.Contains(Engine.Texts(), t => t.text == "Rested");
    }

    [Fact]
    public void InventoryOpensWithTab()
    {
        Load();
        Engine.Step();
        Engine.PressKey(Key.Tab);
        Engine.Step();
        Assert.Contains(Engine.Texts(), t => t.text == "INVENTORY");
    }
}
