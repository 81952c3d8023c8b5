// Stand-in for the game's map (Minimap; global namespace): the small and large map images over the
// explored texture, pins with their icon filter, zoom and centring, and the game's pin naming prompt.
// M opens and closes the large map; a double click on it (the topmost under the pointer) places a pin and asks for its name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public sealed class Minimap : MonoBehaviour
{
    public static Minimap instance { get; private set; }

    public enum MapMode { None, Small, Large }
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea, Hildir1, Hildir2, Hildir3 }

    public sealed class PinData
    {
        public string m_name = string.Empty;
        public PinType m_type;
        public Sprite m_icon;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public bool m_shouldDelete;
    }

    public MapMode m_mode = MapMode.Small;
    public GameObject m_smallRoot, m_largeRoot;
    public RawImage m_mapImageSmall, m_mapImageLarge;
    public TMP_Text m_biomeNameSmall;
    public RectTransform m_pinRootLarge, m_pinNameRootLarge;
    public Toggle m_publicPosition;
    public GameObject m_nameInput;
    public float m_pixelSize = 64f;
    public int m_textureSize = 256;
    public float m_minZoom = .01f, m_maxZoom = 1f;
    public float m_smallZoom = .1f;
    public readonly Dictionary<PinType, Sprite> m_icons = new Dictionary<PinType, Sprite>();

    private List<PinData> m_pins = new List<PinData>();
    private bool[] m_visibleIconTypes = Enumerable.Repeat(true, Enum.GetValues(typeof(PinType)).Length).ToArray();
    private PinData m_namePin;
    private bool m_pinUpdateRequired;
    private float m_largeZoom = .5f;
    private Vector3 m_mapOffset;
    private float m_lastClick = -10f;

    private void Awake()
    {
        instance = this;
        GetComponent<Canvas>().sortingOrder = 5;
        foreach (PinType type in Enum.GetValues(typeof(PinType))) m_icons[type] = GameUi.Icon("mapicon_" + type.ToString().ToLowerInvariant());
        var material = new Material(new Shader { name = "Custom/Minimap" }) { mainTexture = new Texture2D(m_textureSize, m_textureSize) };
        m_smallRoot = GameUi.Panel(transform, "small", new Vector2(800f, 380f), new Vector2(250f, 250f), new Color(0f, 0f, 0f, .6f)).gameObject;
        m_mapImageSmall = GameUi.Panel(m_smallRoot.transform, "map", Vector2.zero, new Vector2(240f, 240f)).gameObject.AddComponent<RawImage>();
        m_mapImageSmall.material = material;
        m_biomeNameSmall = GameUi.Text(m_smallRoot.transform, "biome", "", new Vector2(0f, -140f), new Vector2(200f, 30f));
        m_largeRoot = GameUi.Panel(transform, "large", Vector2.zero, Vector2.zero, new Color(0f, 0f, 0f, .8f)).gameObject;
        GameUi.Stretch((RectTransform)m_largeRoot.transform);
        m_mapImageLarge = GameUi.Panel(m_largeRoot.transform, "map", Vector2.zero, new Vector2(1000f, 1000f)).gameObject.AddComponent<RawImage>();
        m_mapImageLarge.material = material;
        m_pinRootLarge = GameUi.Panel(m_largeRoot.transform, "pins", Vector2.zero, new Vector2(1000f, 1000f));
        m_pinNameRootLarge = GameUi.Panel(m_largeRoot.transform, "pinNames", Vector2.zero, new Vector2(1000f, 1000f));
        m_publicPosition = GameUi.Panel(m_largeRoot.transform, "PublicPosition", new Vector2(800f, -480f), new Vector2(40f, 40f), Color.gray).gameObject.AddComponent<Toggle>();
        m_nameInput = GameUi.Panel(m_largeRoot.transform, "PinNameInput", Vector2.zero, new Vector2(400f, 60f), new Color(.2f, .2f, .2f)).gameObject;
        m_nameInput.SetActive(false);
        SetMapMode(MapMode.Small);
    }

    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
        m_smallRoot.SetActive(mode == MapMode.Small);
        m_largeRoot.SetActive(mode == MapMode.Large);
        if (mode != MapMode.Large) HidePinTextInput(false);
    }

    private void Update()
    {
        var player = Player.m_localPlayer;
        var keys = Keyboard.current;
        if (keys != null && keys[Key.M].wasPressedThisFrame && !TextInput.IsVisible() && !Menu.IsVisible() && !InventoryGui.IsVisible())
            SetMapMode(m_mode == MapMode.Large ? MapMode.Small : MapMode.Large);
        if (keys != null && keys.escapeKey.wasPressedThisFrame && m_mode == MapMode.Large && !TextInput.IsVisible())
            SetMapMode(MapMode.Small);
        if (player == null) return;
        m_biomeNameSmall.text = Localization.instance.Localize(player.GetCurrentBiome());
        var (x, y) = WorldToMap(player.transform.position);
        m_mapImageSmall.uvRect = new Rect(x - m_smallZoom / 2f, y - m_smallZoom / 2f, m_smallZoom, m_smallZoom);
        if (m_mode != MapMode.Large) return;
        CenterMap(player.transform.position + m_mapOffset);
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.wasPressedThisFrame && m_namePin == null
            && Engine.Pointed == m_mapImageLarge.gameObject)
        {
            if (Time.time - m_lastClick < .5f) ShowPinNameInput(ScreenToWorldPoint(mouse.position.ReadValue()));
            m_lastClick = Time.time;
        }
    }

    private (float x, float y) WorldToMap(Vector3 p) =>
        ((p.x / m_pixelSize + m_textureSize / 2f) / m_textureSize, (p.z / m_pixelSize + m_textureSize / 2f) / m_textureSize);

    private void CenterMap(Vector3 centerPoint)
    {
        var (x, y) = WorldToMap(centerPoint);
        m_mapImageLarge.uvRect = new Rect(x - m_largeZoom / 2f, y - m_largeZoom / 2f, m_largeZoom, m_largeZoom);
    }

    private Vector3 ScreenToWorldPoint(Vector3 mousePos)
    {
        var rect = m_mapImageLarge.rectTransform;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, mousePos, null, out var local);
        var size = rect.rect.size;
        var uv = m_mapImageLarge.uvRect;
        float u = uv.x + (local.x - rect.rect.xMin) / size.x * uv.width;
        float v = uv.y + (local.y - rect.rect.yMin) / size.y * uv.height;
        return new Vector3((u * m_textureSize - m_textureSize / 2f) * m_pixelSize, 0f, (v * m_textureSize - m_textureSize / 2f) * m_pixelSize);
    }

    private Sprite GetSprite(PinType type) => m_icons.TryGetValue(type, out var sprite) ? sprite : null;

    private void ToggleIconFilter(PinType type)
    {
        m_visibleIconTypes[(int)type] = !m_visibleIconTypes[(int)type];
        m_pinUpdateRequired = true;
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        var pin = new PinData { m_pos = pos, m_type = type, m_name = name, m_save = save, m_checked = isChecked, m_icon = GetSprite(type) };
        m_pins.Add(pin);
        m_pinUpdateRequired = true;
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
        m_pinUpdateRequired = true;
    }

    public List<PinData> GetPins() => m_pins;

    // Places a new pin and opens the game's prompt for its name.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowPinNameInput(Vector3 pos)
    {
        m_namePin = AddPin(pos, PinType.Icon0, "", true, false);
        m_nameInput.SetActive(true);
        TextInput.m_visible = true;
    }

    /// <summary>
    /// The delayTextInput argument is ignored here, so text input counts as closed at once; the
    /// game's map uses it to hold off text input for a short moment.
    /// </summary>
    private void HidePinTextInput(bool delayTextInput)
    {
        m_namePin = null;
        m_nameInput.SetActive(false);
        TextInput.m_visible = false;
    }

    public void OnPinTextEntered(string t)
    {
        if (m_namePin != null) m_namePin.m_name = t;
        HidePinTextInput(false);
    }
}
