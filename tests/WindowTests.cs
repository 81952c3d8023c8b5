/*
 * Plays the plug-in's inventory, escape menu, map and station panel as a player would, with key
 * presses and clicks on what the plug-in draws. Each test then checks the game's own state: item
 * counts, menu flags, pin lists and filters. Elements are found by their shown text, by object
 * name in the order Engine.Named returns them, or by the sprite on a button's icon.
 */
using System.Linq;
using RuneChartUI.Map;
using RuneChartUI.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace RuneChartUI.Tests;

// The plug-in's windows over the game's, loaded through Plugin and used as a player would.
[Collection("host")]
public class WindowTests
{
    /// <summary>
    /// Takes the first element that shows exactly this text.
    /// </summary>
    private static Component Text(string text) => Engine.Texts().First(t => t.text == text);

    [Fact]
    public void InventoryMovesAStackFromTheChestAndCrafts()
    {
        var world = PluginTests.Load();
        Engine.Step();
        world.LookAt(world.Chest);
        Engine.PressKey(Key.E);
        Engine.Step();
        // The test treats the slots after the first 32 as the chest's, whose first slot holds the
        // 12 stone, and slot 3 as an empty slot of the player's, so the two clicks move the whole
        // stack.
        Engine.Click(Engine.Named("Slot").Skip(32).First().transform);
        Engine.Click(Engine.Named("Slot").ElementAt(3).transform);
        Engine.Step();
        Assert.Equal(12, world.Player.GetInventory().CountItems("Stone"));
        Assert.Equal(0, world.Chest.GetInventory().CountItems("Stone"));

        int wood = world.Player.GetInventory().CountItems("Wood"), clubs = world.Player.GetInventory().CountItems("Club");
        Engine.Click(Text("Club"));
        Engine.Step();
        Engine.Click(Engine.Texts().Last(t => t.text == "Craft"));
        // 150 steps let the crafting finish; the club recipe in World takes 6 wood at its first
        // level.
        Engine.Step(150);
        Assert.Equal(clubs + 1, world.Player.GetInventory().CountItems("Club"));
        Assert.Equal(wood - 6, world.Player.GetInventory().CountItems("Wood"));

        // A new inventory screen, as after loading another world: the window is built for it anew.
        world.Inventory.Hide();
        // The old screen is hidden before it is destroyed, and the next step must build the
        // plug-in's window for the new one.
        Object.Destroy(world.Inventory.gameObject);
        world.Inventory = GameUi.Make<InventoryGui>("InventoryGui");
        Engine.Step();
        Engine.PressKey(Key.E);
        Engine.Step();
        // The same two slots clicked in reverse order put the stone back in the chest.
        Engine.Click(Engine.Named("Slot").ElementAt(3).transform);
        Engine.Click(Engine.Named("Slot").Skip(32).First().transform);
        Engine.Step();
        Assert.Equal(12, world.Chest.GetInventory().CountItems("Stone"));
    }

    [Fact]
    public void EscapeMenuPressesTheGamesButtonsAndGivesItsDialogsBack()
    {
        var world = PluginTests.Load();
        Engine.Step();
        Engine.PressKey(Key.Escape);
        Engine.Step();
        // The plug-in's menu is drawn while the game's dialog stays hidden.
        Assert.False(Engine.Shown(world.Menu.m_menuDialog));
        // Players presses the game's own button, which opens the player list and brings back the
        // game's dialog in place of the plug-in's MENU.
        Engine.Click(Text("Players"));
        Engine.Step();
        Assert.True(world.Menu.PlayerListActive);
        Assert.True(Engine.Shown(world.Menu.m_menuDialog));
        Assert.DoesNotContain(Engine.Texts(), t => t.text == "MENU");
        // Once the player list is closed, Continue shuts the menu, and the game's dialog is left
        // with no CanvasGroup or at full opacity.
        world.Menu.m_playerList.SetActive(false);
        Engine.Step();
        Engine.Click(Text("Continue"));
        Engine.Step();
        Assert.False(Menu.IsVisible());
        var group = world.Menu.m_menuDialog.GetComponent<CanvasGroup>();
        Assert.True(group == null || group.alpha == 1f);

        // The game's popup behind Exit and Logout is answered, and No gives the plug-in's menu back.
        Engine.PressKey(Key.Escape);
        Engine.Step();
        Engine.Click(Text("Exit"));
        Engine.Step();
        // Answering No to the game's exit popup does not quit, and the plug-in's MENU shows again.
        Engine.Click(Text("No"));
        Engine.Step();
        Assert.False(world.Menu.m_quit);
        Assert.Contains(Engine.Texts(), t => t.text == "MENU");
        Engine.Click(Text("Logout"));
        Engine.Step();
        Engine.Click(Text("Yes"));
        Engine.Step();
        Assert.True(world.Menu.m_loggedOut);
        Assert.False(Menu.IsVisible());
    }

    // The button that holds an icon of the given sprite, as the map's chips and the pin dialog's types do.
    private static Component ButtonWithIcon(string sprite) =>
        Engine.Named("Button").Select(b => b.transform).Last(b => b.GetComponentsInChildren<Image>().Any(i => i.sprite != null && i.sprite.name == sprite));

    [Fact]
    public void MapChipTogglesTheGamesFilterAndTheDialogNamesANewPin()
    {
        var world = PluginTests.Load();
        Engine.Step();
        Engine.PressKey(Key.M);
        Engine.Step();
        // Eikthyr labels are counted before the click, because hiding the boss type in the game's
        // filter must remove exactly one of them.
        int eikthyr = Engine.Texts().Count(t => t.text == "Eikthyr");
        Engine.Click(ButtonWithIcon("mapicon_boss"));
        Engine.Step();
        Assert.False(GameMap.TypeVisible(world.Map, Minimap.PinType.Boss));
        Assert.Equal(eikthyr - 1, Engine.Texts().Count(t => t.text == "Eikthyr"));

        int pins = world.Map.GetPins().Count;
        // The game's name input is kept inactive while the plug-in's dialog takes the name, the
        // type and Save.
        world.Map.ShowPinNameInput(new Vector3(50f, 0f, 50f));
        Engine.Step();
        Assert.False(world.Map.m_nameInput.activeSelf);
        Engine.Type("Mine");
        Engine.Click(ButtonWithIcon("mapicon_icon2"));
        Engine.Click(Text("Save"));
        Engine.Step();
        var pin = world.Map.GetPins().Last();
        Assert.Equal(("Mine", Minimap.PinType.Icon2), (pin.m_name, pin.m_type));
        Assert.Contains(Engine.Texts(), t => t.text == "Mine");

        world.Map.ShowPinNameInput(new Vector3(80f, 0f, 50f));
        Engine.Step();
        // Escape cancels this second dialog, so only the pin saved through the first one is added.
        Engine.PressKey(Key.Escape);
        Engine.Step();
        Assert.Equal(pins + 1, world.Map.GetPins().Count);
    }

    [Fact]
    public void StationPanelShowsTheSmelterOrTheFireLookedAt()
    {
        var world = PluginTests.Load();
        // The player looks at a part of the smelter, whose parent is the station.
        var part = new GameObject("collider");
        part.transform.SetParent(world.Smelter.transform);
        world.LookAt(part.transform);
        Engine.Step(2);
        // ×2 comes from the two copper ores queued in World, and the fuel of 5 from AddFuel(5).
        Assert.Contains(Engine.Texts(), t => t.text == "Copper ore  ×2");
        Assert.Contains(Engine.Texts(), t => t.text == "Fuel  5/20");
        world.LookAt(world.Fire);
        Engine.Step(2);
        // The fire was given 4 wood in World.
        Assert.Contains(Engine.Texts(), t => t.text == "Fuel  4/10");
        Assert.Contains(Engine.Texts(), t => t.text.StartsWith("Burning"));
        // With the inventory open the panel's text is gone, and after the inventory is closed and
        // the player looks at nothing it stays gone.
        Engine.PressKey(Key.Tab);
        Engine.Step();
        Assert.DoesNotContain(Engine.Texts(), t => t.text.StartsWith("Fuel"));
        Engine.PressKey(Key.Tab);
        world.LookAt(null);
        Engine.Step(2);
        Assert.DoesNotContain(Engine.Texts(), t => t.text.StartsWith("Fuel"));
    }
}
