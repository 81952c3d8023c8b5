/*
 * Builds three stacked pills in the top-right corner, one each for coordinates, wind and day. Tick
 * writes the player's x and z position every frame. When the environment manager exists, it also
 * turns the wind arrow and writes the wind strength, the day and the clock. Nothing of the game's
 * is hidden, so HideGame and ShowGame do nothing.
 */
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Hud;

// The top-right strip: coordinates, wind and the day with its clock, one pill each. The wind
// pill carries an arrow laid on top of its text, turned relative to the camera.
internal sealed class InfoPills : IHudWidget
{
    public string Name => "Info";
    public bool Enabled => UiConfig.HudInfo.Value;

    private const float Width = 160, Height = 24;
    private const float Top = 236, Row = 30;
    private TextMeshProUGUI _coords, _wind, _day;
    private Image _arrow;

    /// <summary>
    /// Where the strip ends, in canvas units from the top of the screen, for widgets that
    /// must keep clear of it.
    /// </summary>
    public static float Bottom => Top + 3 * Row;

    public void Build(RectTransform root)
    {
        _coords = Pill(root, 0);

        // The wind text makes room on the left for the arrow laid on top of its pill.
        var pill = (RectTransform)Pill(root, 1).transform.parent;
        _wind = pill.GetComponentInChildren<TextMeshProUGUI>();
        // The 24-unit left margin keeps the text clear of the arrow.
        _wind.margin = new Vector4(Height, 0, 0, 0);
        _arrow = Widgets.Icon(pill, 14);
        _arrow.sprite = Style.Arrow;
        _arrow.color = Style.Gold;
        Widgets.Place(_arrow.rectTransform, new Vector2(30, 0), new Vector2(12, 14), Anchor.Left);
        // The pivot is centred so the rotation spins the arrow about its middle. The position is
        // then set to 36, which is 30 plus half the arrow's 12-unit width.
        _arrow.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        _arrow.rectTransform.anchoredPosition = new Vector2(36, 0);

        _day = Pill(root, 2);
    }

    public void Tick(Player player)
    {
        var cs = Plugin.Cs;

        var pos = player.transform.position;
        _coords.text = Format.Coords(pos.x, pos.z);

        var env = EnvMan.instance;
        // Coordinates are already written, so they keep updating even when the wind and day cannot
        // be read.
        if (env == null) return;

        // Relative to the camera's yaw, or the player's facing when there is no camera.
        var wind = env.GetWindDir();
        var yaw = GameCamera.instance != null ? GameCamera.instance.transform.eulerAngles.y
                                              : player.transform.eulerAngles.y;
        _arrow.rectTransform.localEulerAngles = new Vector3(0, 0, HudMath.WindArrowDegrees(wind.x, wind.z, yaw));

        _wind.text = UiText.Wind(cs, HudMath.WindPercent(env.GetWindIntensity()));
        _day.text = UiText.Day(env.GetDay(), Format.Clock(env.GetDayFraction()), cs);
    }

    public void HideGame(global::Hud hud) { }
    public void ShowGame(global::Hud hud) { }

    private static TextMeshProUGUI Pill(RectTransform root, int row)
    {
        var panel = Widgets.Box(root, "Info", Style.PanelSoft);
        Style.Outline(panel, Style.EdgeSoft, 0);
        var right = 45f;
        var y = Top + row * Row;
        // Pills sit 45 units in from the right edge. Row 0 is 236 units down, row 1 is 266 and row
        // 2 is 296.
        Widgets.Place(panel, new Vector2(-right, -y), new Vector2(Width, Height), Anchor.TopRight);
        return Widgets.Fill(panel, string.Empty, 14, Style.Body, TextAlignmentOptions.Center, 4);
    }
}
