// The start: does the host's part (BepInEx inside the game) in the stand-in host. It loads the plug-in
// as BepInEx does, sets up a small world and opens each window as a player would, printing the drawn UI
// after each. "--server" runs it with the null graphics device, as a dedicated server has.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using RuneChartUI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "run", "BepInEx", "config");
if (args.Contains("--server")) SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
var world = World.Create();
var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) { Engine.Step(3); return; }

void Show(string title, params string[] canvases)
{
    Console.WriteLine("\n=== " + title + " ===");
    foreach (var block in Engine.Render().Split("\n[").Select((b, i) => i == 0 ? b : "[" + b))
        if (canvases.Any(c => block.StartsWith("[" + c))) Console.Write(block.TrimEnd('\n') + "\n");
}

Engine.Step(2);
Show("HUD", "RuneChart UI HUD");

Engine.PressKey(Key.Tab);
Engine.Step();
Show("Inventory (Tab)", "RuneChart UI Inventory");

Engine.PressKey(Key.Tab);
world.LookAt(world.Chest);
Engine.PressKey(Key.E);
Engine.Step();
var stone = Engine.Named("Slot").Skip(32).First();
Engine.Click(stone.transform);
Engine.Click(Engine.Named("Slot").ElementAt(3).transform);
Engine.Step();
Show("Chest (E), stone moved into the player's grid", "RuneChart UI Inventory");
world.Inventory.Hide();
world.LookAt(null);

Engine.PressKey(Key.Escape);
Engine.Step();
Show("Escape menu", "RuneChart UI Menu");
Engine.PressKey(Key.Escape);

Mouse.current.rightButton.Press();
Engine.Step();
Mouse.current.rightButton.Release();
Engine.Step();
Show("Build menu (hammer, right click)", "Hud", "RuneChart UI Build");
var layout = plugin.Config.Bind("Parts", "BuildMenuLayout", "Game", "");
layout.Value = "RuneChart";
Engine.Step();
Engine.Click(Engine.Named("Input").Single().transform);
Engine.Type("drevena");
Show("Build menu, RuneChart layout, search \"drevena\"", "RuneChart UI Build");
Engine.Click(Engine.Texts().First(t => t.text == "Dřevěná postel"));
Engine.Step();
Console.WriteLine("Selected piece: " + world.Player.GetSelectedPiece().m_name);
layout.Value = "Game";
Mouse.current.rightButton.Press();
Engine.Step();
Mouse.current.rightButton.Release();

Engine.PressKey(Key.M);
Engine.Step();
Mouse.current.MoveTo(Engine.ScreenRect(world.Map.m_mapImageLarge).center + new Vector2(150f, -80f));
for (int click = 0; click < 2; click++)
{
    Mouse.current.leftButton.Press();
    Engine.Step();
    Mouse.current.leftButton.Release();
}
Engine.Type("Mine");
Engine.Click(Engine.Texts().First(t => t.text == "Save"));
Engine.Step();
Show("Large map (M), a pin named \"Mine\" by a double click", "RuneChart UI Map");
Engine.PressKey(Key.M);

world.LookAt(world.Smelter);
Engine.Step(2);
Show("Looking at the smelter", "RuneChart UI Station");
world.LookAt(world.Fire);
Engine.Step(2);
Show("Looking at the fire", "RuneChart UI Station");
