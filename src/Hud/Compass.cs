/*
 * Draws a heading strip with 24 fixed ticks, one every 15°, and up to 14 pin markers, all placed
 * on each Tick by their angular offset from the camera's facing. Tick first moves the ticks. It
 * then gathers map pins within 2000 units on the ground plane and merges the ones that sit close
 * together on the strip. Finally it sorts the groups nearest first, fills the pooled markers in
 * that order and hides the rest. A merged group finds its pin again through the index in _pinByKey
 * stored as each mark's key.
 */
using System.Collections.Generic;
using System.Globalization;
using RuneChartUI.Core;
using RuneChartUI.Map;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Hud;

/// <summary>
/// A compass strip along the top of the screen. Markers are laid out over a line
/// that covers a full turn, keyed to where the camera is pointing, and clipped so
/// that the part outside the visible span is simply not drawn.
/// </summary>
internal sealed class Compass : IHudWidget
{
  private const float Width = 500f;
  private const float Height = 26f;

  /// <summary>
  /// Half the visible span, in degrees.
  /// </summary>
  private const float HalfFov = 90f;

  /// <summary>Markers closer together than this merge into one.</summary>
  private const float MinGap = 0.06f;

  private const int MaxMarks = 14;

  /// <summary>
  /// Each tick keeps its fixed bearing in degrees so that Tick can work out its place again.
  /// </summary>
  private readonly List<(RectTransform root, Image icon, TextMeshProUGUI label, float bearing)> _ticks =
    new List<(RectTransform, Image, TextMeshProUGUI, float)>();

  private readonly List<(RectTransform root, Image icon, TextMeshProUGUI label)> _marks =
    new List<(RectTransform, Image, TextMeshProUGUI)>();

  private readonly List<CompassMark> _scratch = new List<CompassMark>();
  /// <summary>
  /// This list is cleared and refilled on each Tick, and a CompassMark's key is its index here.
  /// </summary>
  private readonly List<Minimap.PinData> _pinByKey = new List<Minimap.PinData>();
  private readonly List<float> _offsets = new List<float>();

  private readonly TextCache _names = new TextCache(s => Localization.instance.Localize(s));

  private RectTransform _bar;

  /// <summary>Width of a pin's label.</summary>
  private const float LabelWidth = 120f;

  /// <summary>Pins farther than this are left off the strip.</summary>
  private const float MaxDistance = 2000f;
  public string Name
  {
    get { return "Compass"; }
  }
  public bool Enabled
  {
    get { return UiConfig.HudCompass.Value; }
  }

  public void Build(RectTransform root)
  {
    _bar = Widgets.Box(root, "Compass", Style.PanelSoft);
    _bar.GetComponent<Image>().raycastTarget = false;
    Widgets.Place(_bar, new Vector2(0f, -16f), new Vector2(Width, Height), Anchor.TopCenter);

    Style.Outline(_bar, Style.EdgeSoft, 0f);

    // Markers are placed by maths rather than by a layout group, so their
    // anchors move every tick. A mask keeps them from drifting across the
    // edges once they run off the end of the strip.
    _bar.gameObject.AddComponent<RectMask2D>();

    // A tick every 15°, with the four cardinal points lettered.
    string[] letters = Plugin.Cs ? new[] { "S", "V", "J", "Z" } : new[] { "N", "E", "S", "W" };

    // The index b / 90 picks the letter, so the letters follow the bearings 0, 90, 180 and 270.
    for (int b = 0; b < 360; b += 15)
    {
      bool point = b % 90 == 0;
      RectTransform tick = Widgets.Holder(_bar, "Tick");
      Widgets.Place(tick, Vector2.zero, new Vector2(24f, Height));

      Image dot = Widgets.Icon(tick, 2f);
      dot.sprite = null;
      dot.color = point ? Style.Gold : Style.Quiet;
      // Cardinal points get a zero-height dot and a letter instead; multiples of 45° get a 2×8
      // mark and all other ticks a 1×5 mark.
      Widgets.Place(dot.rectTransform, new Vector2(0f, 2), new Vector2(b % 45 == 0 ? 2 : 1, point ? 0 : b % 45 == 0 ? 8 : 5), Anchor.BottomCenter);

      TextMeshProUGUI label = null;
      if (point)
      {
        label = Widgets.Fill(tick, letters[b / 90], 14f, Style.Gold, TextAlignmentOptions.Center);
      }
      _ticks.Add((tick, dot, label, b));
    }

    for (int i = 0; i < MaxMarks; i++)
    {
      // Pin markers are parented to root rather than to the masked bar, so the RectMask2D does not
      // clip their icons or the labels below the strip.
      RectTransform tick = Widgets.Holder(root, "Compass pin");

      Image icon = Widgets.Icon(tick, 15f);
      Widgets.Place(icon.rectTransform, new Vector2(0, -2), new Vector2(15f, 15f), Anchor.TopCenter);

      TextMeshProUGUI label = Widgets.Label(tick, string.Empty, 11f, Style.Body,
        TextAlignmentOptions.Top);
      Widgets.Place(label.rectTransform, new Vector2(0f, -28f), new Vector2(LabelWidth, 30f), Anchor.TopCenter);
      label.textWrappingMode = TextWrappingModes.Normal;
      tick.gameObject.SetActive(false);

      _marks.Add((tick, icon, label));
    }
  }

  public void Tick(Player player)
  {
    // Falls back to the player's facing when there is no game camera.
    Vector3 forward = (GameCamera.instance != null ? GameCamera.instance.transform : player.transform).forward;
    float heading = CompassMath.Bearing(forward.x, forward.z);

    // The fixed ticks give the orientation.
    foreach (var t in _ticks)
    {
      float? off = CompassMath.Offset(t.bearing, heading, HalfFov);

      t.root.gameObject.SetActive(off.HasValue);
      if (off.HasValue)
      {
        // Offsets are scaled by 238 px (half the 500 px strip less 12), so an offset of 0.5 is
        // placed 119 px from the centre.
        t.root.anchoredPosition = new Vector2(off.Value * (Width / 2 - 12), 0);
      }
    }

    _scratch.Clear();
    _pinByKey.Clear();

    Minimap map = Minimap.instance;
    if (map != null)
    {
      Vector3 me = player.transform.position;

      foreach (Minimap.PinData pin in GameMap.Pins(map))
      {
        if (!GameMap.Drawable(pin) || pin.m_type == Minimap.PinType.Player)
        {
          continue;
        }

        Vector3 d = pin.m_pos - me;
        // The distance is compared squared on the ground plane, so height is ignored and no square
        // root is taken.
        if (d.x * d.x + d.z * d.z > MaxDistance * MaxDistance)
        {
          continue;
        }

        float? off = CompassMath.Offset(CompassMath.Bearing(d.x, d.z), heading, HalfFov);
        if (off == null)
        {
          continue;
        }

        _pinByKey.Add(pin);
        // The key is the pin's index in _pinByKey, read after the Add, so it is Count - 1.
        _scratch.Add(new CompassMark(off.Value, new Vector2(d.x, d.z).magnitude, _names.Get(pin.m_name), _pinByKey.Count - 1));
      }
    }

    List<CompassGroup> sorted = CompassMath.Merge(_scratch, MinGap);
    // Nearest groups come first, so when more than 14 groups remain, the loop below drops the
    // farthest.
    sorted.Sort((a, b) => a.Nearest.Distance.CompareTo(b.Nearest.Distance));

    _offsets.Clear();
    foreach (var g in sorted)
    {
      _offsets.Add(g.Offset);
    }

    // The 120 px label width is converted to offset units (120 / 238 ≈ 0.50), and labelled[i]
    // belongs to sorted group i because _offsets follows the sorted order.
    bool[] labelled = CompassMath.LabelsShown(_offsets, LabelWidth / (Width / 2 - 12));

    int shown = 0;
    foreach (CompassGroup g in sorted)
    {
      if (shown >= _marks.Count)
      {
        break;
      }

      var m = _marks[shown++];
      Minimap.PinData pin = _pinByKey[g.Nearest.Key];

      m.root.gameObject.SetActive(true);
      Widgets.Place(m.root, new Vector2(g.Offset * (Width / 2 - 12), -16f), new Vector2(LabelWidth,
        Height), Anchor.TopCenter);

      m.icon.sprite = pin.m_icon;

      // A merged group shows its count, such as ×3, in place of a name.
      string name = g.Count > 1 ? "×" + g.Count.ToString(CultureInfo.InvariantCulture)
        : g.Nearest.Name;

      // shown has already been incremented, so shown - 1 is this group's index; a pin with no name
      // shows only its distance.
      m.label.text = labelled[shown - 1]
        ? (string.IsNullOrEmpty(name) ? string.Empty : name + "\n") + Format.Distance(g.Nearest.Distance)
        : string.Empty;
    }

    for (int i = shown; i < _marks.Count; i++)
    {
      _marks[i].root.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// The game's own HUD is left as it is for this widget.
  /// </summary>
  public void HideGame(global::Hud hud)
  {
  }

  public void ShowGame(global::Hud hud)
  {
  }
}
