/*
 * Replaces the game's pause menu with its own overlay while that menu is open. Each Tick checks
 * that the game's menu dialog is visible and that none of its own sub-dialogs (settings, player
 * list, popup) are open. If so, it applies Hide.Off to the game dialog and shows the overlay;
 * otherwise Close hides the overlay and applies Hide.On to the dialog. The overlay is built lazily
 * and holds one Mirror per game button, each resolving its button through the current Menu
 * instance. Refresh then updates the labels on every tick and stacks only the buttons whose
 * Mirror.Tick returns true, sizing the panel to fit.
 */
using System.Collections.Generic;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.MenuUi
{
    internal sealed class MenuPart : Part
    {
        private const float Width = 360f;
        private const float ButtonHeight = 46f;
        private const float Gap = 8f;

        private readonly List<Mirror> _buttons = new List<Mirror>();

        private RectTransform _root;
        private RectTransform _panel;
        private TextMeshProUGUI _player;
        private TextMeshProUGUI _day;
        private TextMeshProUGUI _saved;

        public override string Name => "Menu";

        protected override bool Wanted() => UiConfig.Menu.Value;

        protected override void Tick()
        {
            Menu menu = Menu.instance;
            // Any of these conditions hands control back to the game's own dialog, including while
            // a settings window, player list or popup opened from the menu is showing.
            if (menu == null || !Menu.IsVisible() || menu.m_menuDialog == null || !menu.m_menuDialog.gameObject.activeInHierarchy || Style.Font == null || GameDialogOpen(menu))
            {
                Close(menu);
                return;
            }
            if (_root == null) Build(menu);
            Hide.Off(menu.m_menuDialog.gameObject);
            _root.gameObject.SetActive(true);
            Refresh(menu);
        }

        protected override void Restore() { Close(Menu.instance); }

        /// <summary>
        /// The game's settings window instance is non-null while settings are open; GameDialogOpen
        /// uses this to let that window take over.
        /// </summary>
        private static readonly HarmonyLib.AccessTools.FieldRef<Menu, GameObject> SettingsRef = HarmonyLib.AccessTools.FieldRefAccess<Menu, GameObject>("m_settingsInstance");

        private static bool GameDialogOpen(Menu menu)
        {
            return SettingsRef(menu) != null || menu.PlayerListActive || UnifiedPopup.IsVisible();
        }

        private void Close(Menu menu)
        {
            if (_root != null && _root.gameObject.activeSelf) _root.gameObject.SetActive(false);
            if (menu != null && menu.m_menuDialog != null) Hide.On(menu.m_menuDialog.gameObject);
        }

        private void Build(Menu menu)
        {
            _root = Overlay.Create("Menu", Overlay.Menu);
            // Full-screen black shade at 45% alpha that dims the game behind the panel.
            Widgets.Stretch(Widgets.Box(_root, "Shade", new Color(0f, 0f, 0f, 0.45f), false), 0f);
            _panel = Widgets.Box(_root, "Menu", Style.Panel);
            Style.Frame(_panel);

            TextMeshProUGUI title = Widgets.Label(_panel, UiText.Menu(Plugin.Cs), 26f, Style.Gold, TextAlignmentOptions.Center);
            Style.TitleCaps(title);
            Widgets.Place(title.rectTransform, new Vector2(0f, -18f), new Vector2(Width, 34f), Anchor.TopCenter);
            _player = Widgets.Label(_panel, string.Empty, 16f, Style.Body, TextAlignmentOptions.Center);
            Widgets.Place(_player.rectTransform, new Vector2(0f, -54f), new Vector2(Width, 22f), Anchor.TopCenter);
            _day = Widgets.Label(_panel, string.Empty, 14f, Style.Quiet, TextAlignmentOptions.Center);
            Widgets.Place(_day.rectTransform, new Vector2(0f, -76f), new Vector2(Width, 20f), Anchor.TopCenter);
            _saved = Widgets.Label(_panel, string.Empty, 13f, Style.Quiet, TextAlignmentOptions.Center);
            // The last-save line is anchored 14 px above the panel bottom, so it follows the panel
            // as its height changes.
            Widgets.Place(_saved.rectTransform, new Vector2(0f, 14f), new Vector2(340f, 20f), Anchor.BottomCenter);

            // Each lambda reads Menu.instance when called, so mirrors follow the current menu
            // object rather than the one passed to Build.
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_continueButton));
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_saveButton));
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_settingsButton));
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_playerListButton));
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_inviteButton));
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_skipButton));
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_logoutButton));
            _buttons.Add(new Mirror(_panel, () => Menu.instance?.m_quitButton));
        }

        private void Refresh(Menu menu)
        {
            bool cs = Plugin.Cs;
            Player local = Player.m_localPlayer;
            _player.text = local != null ? local.GetPlayerName() : string.Empty;
            _day.text = EnvMan.instance != null ? UiText.Day(EnvMan.instance.GetDay(), Format.Clock(EnvMan.instance.GetDayFraction()), cs) : string.Empty;
            _saved.text = menu.lastSaveText != null && menu.lastSaveText.gameObject.activeInHierarchy ? menu.lastSaveText.text : string.Empty;
            // Buttons start 112 below the top, under the title, name and day lines, and each shown
            // one adds 54; six visible buttons give 436 and a panel height of 476.
            float y = 112f;
            foreach (Mirror entry in _buttons)
                if (entry.Tick(false))
                {
                    Widgets.Place(entry.Rect, new Vector2(0f, -y), new Vector2(300f, ButtonHeight), Anchor.TopCenter);
                    y += ButtonHeight + Gap;
                }
            _panel.sizeDelta = new Vector2(Width, y + 40f);
            // The panel is re-centred on every refresh.
            _panel.anchoredPosition = Vector2.zero;
        }
    }
}
