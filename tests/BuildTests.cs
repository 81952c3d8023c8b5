/*
 * Drives the hammer's build menu through the plug-in with mouse and keyboard input: the game
 * layout recolours the game's own piece window and restores its exact colour when the option is
 * turned off, while the RuneChart layout keeps that window hidden and picks a piece from a search
 * typed without accents.
 */
using System.Linq;
using RuneChartUI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace RuneChartUI.Tests;

// Job 7: the hammer's build menu in both layouts.
[Collection("host")]
public class BuildTests
{
    private static void RightClick()
    {
        // The press and the release fall in separate engine steps, so the press is seen in one
        // frame and the release in the next.
        Mouse.current.rightButton.Press();
        Engine.Step();
        Mouse.current.rightButton.Release();
        Engine.Step();
    }

    [Fact]
    public void GameLayoutDressesTheGamesMenuAndGivesItBackExactly()
    {
        var world = PluginTests.Load();
        var window = world.Hud.m_pieceSelectionWindow.GetComponent<Image>();
        var original = window.color;
        RightClick();
        Assert.True(Engine.Shown(window));
        Assert.NotEqual(original, window.color);
        UiConfig.BuildMenu.Value = false;
        Engine.Step();
        Assert.Equal(original, window.color);
    }

    [Fact]
    public void RuneChartLayoutSearchesWithoutDiacriticsAndChoosesThePiece()
    {
        var world = PluginTests.Load();
        UiConfig.BuildMenuLayout.Value = "RuneChart";
        RightClick();
        Assert.False(Engine.Shown(world.Hud.m_pieceSelectionWindow.transform));
        Engine.Click(Engine.Named("Input").Single().transform);
        var start = world.Player.transform.position;
        // W is held while typing, and the unchanged position shows that keys typed into the search
        // do not move the player.
        Keyboard.current[Key.W].Press();
        Engine.Type("drevena");
        Keyboard.current[Key.W].Release();
        Assert.Equal(start, world.Player.transform.position);
        var row = Engine.Texts().Single(t => t.text == "Dřevěná postel");
        Engine.Click(row);
        Engine.Step();
        Assert.Equal("Dřevěná postel", world.Player.GetSelectedPiece().m_name);
    }
}
