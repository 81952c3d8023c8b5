/*
 * One HUD widget as HudPart drives it: Build once into the HUD overlay, then each frame HideGame
 * before Tick; ShowGame hands the game's own piece back.
 */
using UnityEngine;

namespace RuneChartUI.Hud;

internal interface IHudWidget
{
    string Name { get; }
    bool Enabled { get; }
    void Build(RectTransform root);
    void Tick(Player player);
    void HideGame(global::Hud hud);
    void ShowGame(global::Hud hud);
}
