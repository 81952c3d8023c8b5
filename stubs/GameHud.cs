// Stand-in for the game's HUD, escape menu and popup (global namespace, as the game names them).
// Each builds its own UI in Awake, as the game's prefabs come, and keeps it up to date in Update.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public sealed class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    private Color m_originalColor = Color.white;
    private float m_value = 1f;

    public void SetValue(float value)
    {
        m_value = Mathf.Clamp01(value);
        if (m_bar != null) m_bar.anchorMax = new Vector2(m_value, 1f);
    }

    public void ResetColor()
    {
        var image = m_bar != null ? m_bar.GetComponent<Image>() : null;
        if (image != null) image.color = m_originalColor;
    }

    internal static GuiBar Make(Transform parent, string name, Color color)
    {
        var root = GameUi.Panel(parent, name, Vector2.zero, new Vector2(200f, 10f));
        var bar = root.gameObject.AddComponent<GuiBar>();
        bar.m_bar = GameUi.Panel(root, "bar", Vector2.zero, Vector2.zero, color);
        GameUi.Stretch(bar.m_bar);
        bar.m_originalColor = color;
        return bar;
    }
}

public sealed class HotkeyBar : MonoBehaviour
{
    private readonly List<Image> m_icons = new List<Image>();

    private void Update()
    {
        var player = Player.m_localPlayer;
        if (player == null) return;
        while (m_icons.Count < 8)
        {
            var slot = GameUi.Panel(transform, "slot" + m_icons.Count, new Vector2(m_icons.Count * 70f, 0f), new Vector2(64f, 64f), new Color(0f, 0f, 0f, .5f));
            m_icons.Add(GameUi.Panel(slot, "icon", Vector2.zero, new Vector2(48f, 48f), Color.white).GetComponent<Image>());
        }
        for (int i = 0; i < 8; i++)
        {
            var item = player.GetInventory().GetItemAt(i, 0);
            m_icons[i].sprite = item?.GetIcon();
            m_icons[i].enabled = item != null;
        }
    }
}

public sealed class Hud : MonoBehaviour
{
    public static Hud instance { get; private set; }

    public GameObject m_rootObject;
    public RectTransform m_healthPanel;
    public TMP_Text m_healthText;
    public RectTransform m_staminaBar2Root;
    public GuiBar m_staminaBar2Fast;
    public GuiBar m_staminaBar2Slow;
    public TMP_Text m_staminaText;
    public RectTransform m_eitrBarRoot;
    public RectTransform m_adrenalineBarRoot;
    public RectTransform m_foodBarRoot;
    public RectTransform m_statusEffectListRoot;
    public RectTransform m_gpRoot;
    public GameObject m_buildHud;
    public GameObject m_pieceSelectionWindow;
    public RectTransform m_pieceListRoot;
    public RectTransform m_pieceCategoryRoot;
    public TMP_Text m_buildSelection;
    private Piece.PieceCategory? m_shownCategory;

    private void Awake()
    {
        instance = this;
        m_rootObject = GameUi.Panel(transform, "hudroot", Vector2.zero, Vector2.zero).gameObject;
        GameUi.Stretch((RectTransform)m_rootObject.transform);
        var root = m_rootObject.transform;
        m_healthPanel = GameUi.Panel(root, "healthpanel", new Vector2(-800f, -400f), new Vector2(160f, 160f), new Color(.2f, .1f, .1f, .8f));
        m_healthText = GameUi.Text(m_healthPanel, "HealthText", "", Vector2.zero, new Vector2(80f, 30f));
        m_staminaBar2Root = GameUi.Panel(m_healthPanel, "staminapanel", new Vector2(0f, -100f), new Vector2(220f, 30f), new Color(.3f, .3f, .2f, .8f));
        m_staminaBar2Slow = GuiBar.Make(m_staminaBar2Root, "stamina_slow", new Color(1f, .9f, .5f, .5f));
        m_staminaBar2Fast = GuiBar.Make(m_staminaBar2Root, "stamina_fast", new Color(1f, .8f, .2f));
        m_staminaText = GameUi.Text(m_staminaBar2Root, "StaminaText", "", Vector2.zero, new Vector2(80f, 30f));
        m_eitrBarRoot = GameUi.Panel(root, "EitrBar", new Vector2(-700f, -400f), new Vector2(20f, 160f), new Color(.5f, .4f, .9f));
        m_adrenalineBarRoot = GameUi.Panel(root, "AdrenalineBar", new Vector2(-670f, -400f), new Vector2(20f, 160f), new Color(.3f, .8f, .7f));
        m_foodBarRoot = GameUi.Panel(root, "FoodBar", new Vector2(-620f, -400f), new Vector2(60f, 160f), new Color(.2f, .2f, .1f, .8f));
        m_statusEffectListRoot = GameUi.Panel(root, "StatusEffects", new Vector2(700f, 300f), new Vector2(200f, 300f));
        m_gpRoot = GameUi.Panel(root, "GuardianPower", new Vector2(-800f, -250f), new Vector2(64f, 64f), new Color(.2f, .2f, .2f, .8f));
        GameUi.Panel(root, "HotKeyBar", new Vector2(-700f, 450f), new Vector2(600f, 70f)).gameObject.AddComponent<HotkeyBar>();

        m_buildHud = GameUi.Panel(root, "BuildHud", Vector2.zero, Vector2.zero).gameObject;
        GameUi.Stretch((RectTransform)m_buildHud.transform);
        var window = GameUi.Panel(m_buildHud.transform, "PieceSelection", Vector2.zero, new Vector2(900f, 500f), new Color(.25f, .2f, .15f, .95f));
        m_pieceSelectionWindow = window.gameObject;
        m_pieceCategoryRoot = GameUi.Panel(window, "Categories", new Vector2(0f, 220f), new Vector2(880f, 40f), new Color(.15f, .12f, .1f));
        m_pieceListRoot = GameUi.Panel(window, "PieceList", new Vector2(0f, -10f), new Vector2(880f, 380f), new Color(.1f, .08f, .06f));
        m_buildSelection = GameUi.Text(window, "SelectedPiece", "", new Vector2(0f, -225f), new Vector2(880f, 30f));
        m_pieceSelectionWindow.SetActive(false);
    }

    public static bool IsPieceSelectionVisible() =>
        instance != null && instance.m_buildHud.activeInHierarchy && instance.m_pieceSelectionWindow.activeSelf;

    public void TogglePieceSelection() => m_pieceSelectionWindow.SetActive(!m_pieceSelectionWindow.activeSelf);

    private void Update()
    {
        var player = Player.m_localPlayer;
        if (player == null) return;
        m_healthText.text = Mathf.CeilToInt(player.GetHealth()).ToString();
        m_staminaBar2Fast.SetValue(player.GetStamina() / player.GetMaxStamina());
        m_staminaBar2Slow.SetValue(player.GetStamina() / player.GetMaxStamina());
        m_staminaText.text = Mathf.CeilToInt(player.GetStamina()).ToString();
        m_eitrBarRoot.gameObject.SetActive(player.GetMaxEitr() > 0f);

        var effects = player.GetSEMan().GetStatusEffects();
        while (m_statusEffectListRoot.childCount < effects.Count)
            GameUi.Text(m_statusEffectListRoot, "StatusEffect", "", new Vector2(0f, -30f * m_statusEffectListRoot.childCount), new Vector2(200f, 28f));
        for (int i = 0; i < m_statusEffectListRoot.childCount; i++)
        {
            var line = m_statusEffectListRoot.GetChild(i).gameObject;
            line.SetActive(i < effects.Count);
            if (i < effects.Count) line.GetComponent<TMP_Text>().text = Localization.instance.Localize(effects[i].m_name);
        }

        // The hammer's build menu opens and closes on the right mouse button.
        bool building = player.m_buildPieces != null;
        m_buildHud.SetActive(building);
        if (building && Mouse.current != null && Mouse.current.rightButton.wasPressedThisFrame && !InventoryGui.IsVisible() && !Menu.IsVisible())
            TogglePieceSelection();
        if (!IsPieceSelectionVisible()) { m_shownCategory = null; return; }
        UpdatePieceList(player);
    }

    private void UpdatePieceList(Player player)
    {
        var table = player.m_buildPieces;
        var selected = table.GetSelectedPiece();
        m_buildSelection.text = selected != null ? Localization.instance.Localize(selected.m_name) : "";
        if (m_shownCategory == table.m_selectedCategory) return;
        m_shownCategory = table.m_selectedCategory;
        foreach (Transform t in m_pieceCategoryRoot.Children.Concat(m_pieceListRoot.Children).ToList()) Destroy(t.gameObject);
        var categories = table.GetCategories();
        for (int i = 0; i < categories.Count; i++)
        {
            var category = categories[i];
            GameUi.Button(m_pieceCategoryRoot, "Tab", category.ToString(), new Vector2(-330f + i * 210f, 0f), () => table.SetCategory((int)category));
        }
        var pieces = table.GetPiecesInSelectedCategory();
        for (int i = 0; i < pieces.Count; i++)
        {
            var at = new Vector2Int(i % 15, i / 15);
            var icon = GameUi.Button(m_pieceListRoot, "PieceIcon", "", new Vector2(-410f + at.x * 58f, 160f - at.y * 58f), () => player.SetSelectedPiece(at));
            ((RectTransform)icon.transform).sizeDelta = new Vector2(52f, 52f);
            var image = GameUi.Panel(icon.transform, "icon", Vector2.zero, new Vector2(44f, 44f), Color.white).GetComponent<Image>();
            image.sprite = pieces[i].m_icon;
        }
    }
}

// The game's yes/no popup; it stays until one of its buttons is pressed.
public static class UnifiedPopup
{
    private static readonly List<GameObject> Open = new List<GameObject>();

    public static bool IsVisible() => Open.Any(p => p != null && p.activeInHierarchy);

    /// <summary>
    /// This stub takes the text and a yes action, where the game's UnifiedPopup.Push takes a popup
    /// object.
    /// </summary>
    public static void Push(string text, Action yes)
    {
        var canvas = GameUi.Make<Canvas>("UnifiedPopup");
        canvas.sortingOrder = 32000;
        var panel = GameUi.Panel(canvas.transform, "Popup", Vector2.zero, new Vector2(400f, 180f), new Color(.2f, .15f, .1f));
        GameUi.Text(panel, "Text", text, new Vector2(0f, 40f), new Vector2(380f, 40f));
        GameUi.Button(panel, "Yes", "Yes", new Vector2(-100f, -50f), () => { Pop(canvas.gameObject); yes?.Invoke(); });
        GameUi.Button(panel, "No", "No", new Vector2(100f, -50f), () => Pop(canvas.gameObject));
        Open.Add(canvas.gameObject);
    }

    private static void Pop(GameObject popup)
    {
        Open.Remove(popup);
        UnityEngine.Object.Destroy(popup);
    }
}

// The escape menu: Escape opens and closes it while no other window has the key.
public sealed class Menu : MonoBehaviour
{
    public static Menu instance { get; private set; }

    public RectTransform m_root;
    public RectTransform m_menuDialog;
    public Button m_continueButton, m_saveButton, m_settingsButton, m_playerListButton,
        m_inviteButton, m_skipButton, m_logoutButton, m_quitButton;
    public TMP_Text lastSaveText;
    public GameObject m_playerList;
    public bool m_loggedOut, m_quit;
    private GameObject m_settingsInstance;

    public bool PlayerListActive => m_playerList != null && m_playerList.activeSelf;

    private void Awake()
    {
        instance = this;
        GetComponent<Canvas>().sortingOrder = 100;
        m_root = GameUi.Panel(transform, "Menu", Vector2.zero, Vector2.zero);
        GameUi.Stretch(m_root);
        m_menuDialog = GameUi.Panel(m_root, "MenuDialog", Vector2.zero, new Vector2(300f, 500f), new Color(.2f, .15f, .1f, .95f));
        m_continueButton = GameUi.Button(m_menuDialog, "Continue", "Continue", new Vector2(0f, 200f), Hide);
        // This Save button only shows a label with the current day and writes nothing, whereas the
        // game's Save button saves the game.
        m_saveButton = GameUi.Button(m_menuDialog, "Save", "Save", new Vector2(0f, 150f), () => { lastSaveText.text = "Saved " + EnvMan.instance?.GetDay(); lastSaveText.gameObject.SetActive(true); });
        m_settingsButton = GameUi.Button(m_menuDialog, "Settings", "Settings", new Vector2(0f, 100f), OpenSettings);
        m_playerListButton = GameUi.Button(m_menuDialog, "PlayerList", "Players", new Vector2(0f, 50f), () => m_playerList.SetActive(true));
        m_inviteButton = GameUi.Button(m_menuDialog, "Invite", "Invite", new Vector2(0f, 0f), null);
        m_skipButton = GameUi.Button(m_menuDialog, "Skip", "Skip", new Vector2(0f, -50f), null);
        // Confirming only sets m_loggedOut and hides the menu; the game's Logout leaves the world.
        m_logoutButton = GameUi.Button(m_menuDialog, "Logout", "Logout", new Vector2(0f, -100f), () => UnifiedPopup.Push("Log out?", () => { m_loggedOut = true; Hide(); }));
        // Confirming only sets m_quit and hides the menu, where the game's Exit closes the
        // application.
        m_quitButton = GameUi.Button(m_menuDialog, "Exit", "Exit", new Vector2(0f, -150f), () => UnifiedPopup.Push("Quit?", () => { m_quit = true; Hide(); }));
        // Invite is offered only on a platform with friends, skip only while sleeping.
        m_inviteButton.gameObject.SetActive(false);
        m_skipButton.gameObject.SetActive(false);
        lastSaveText = GameUi.Text(m_menuDialog, "LastSave", "", new Vector2(0f, -220f), new Vector2(280f, 30f));
        lastSaveText.gameObject.SetActive(false);
        m_playerList = GameUi.Panel(m_root, "PlayerList", Vector2.zero, new Vector2(500f, 400f), new Color(.2f, .15f, .1f)).gameObject;
        GameUi.Button(m_playerList.transform, "Close", "Close", new Vector2(0f, -160f), () => m_playerList.SetActive(false));
        m_playerList.SetActive(false);
        m_root.gameObject.SetActive(false);
    }

    public static bool IsVisible() => instance != null && instance.m_root.gameObject.activeSelf;

    public void Show() => m_root.gameObject.SetActive(true);

    public void Hide()
    {
        m_root.gameObject.SetActive(false);
        m_playerList.SetActive(false);
    }

    private void OpenSettings()
    {
        var settings = GameUi.Panel(m_root, "Settings", Vector2.zero, new Vector2(800f, 600f), new Color(.2f, .15f, .1f)).gameObject;
        GameUi.Button(settings.transform, "Back", "Back", new Vector2(0f, -260f), () => { Destroy(settings); m_settingsInstance = null; });
        m_settingsInstance = settings;
    }

    private void Update()
    {
        var keys = Keyboard.current;
        if (keys == null || !keys.escapeKey.wasPressedThisFrame || TextInput.IsVisible() || InventoryGui.IsVisible()
            || (Minimap.instance != null && Minimap.instance.m_mode == Minimap.MapMode.Large)) return;
        if (Hud.IsPieceSelectionVisible()) { Hud.instance.TogglePieceSelection(); return; }
        if (IsVisible()) Hide(); else Show();
    }
}
