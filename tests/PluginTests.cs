using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using RuneChartUI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Xunit;

namespace RuneChartUI.Tests;

// The plug-in loaded as BepInEx loads it, in the stand-in host with a small world.
[Collection("host")]
public class PluginTests
{
    internal static World Load(bool server = false)
    {
        Plugin.Parts.Clear();
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "runechart-tests", Path.GetRandomFileName());
        SystemInfo.graphicsDeviceType = server ? GraphicsDeviceType.Null : GraphicsDeviceType.Vulkan;
        var world = World.Create();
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
    public void ServerDrawsNothing()
    {
        Load(server: true);
        Engine.Step(2);
        Assert.Empty(Plugin.Parts);
        Assert.Contains(ManualLogSource.Lines, l => l.Contains("nothing to draw on a server"));
    }

    [Fact]
    public void HudDrawsVitalsAndHidesTheGamesPanel()
    {
        var world = Load();
        Engine.Step(2);
        Assert.Contains(Engine.Texts(), t => t.text == "20");
        Assert.False(Engine.Shown(world.Hud.m_healthPanel));
        UiConfig.Hud.Value = false;
        Engine.Step();
        Assert.True(Engine.Shown(world.Hud.m_healthPanel));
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
