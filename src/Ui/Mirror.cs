/*
 * Wraps one game button. The constructor builds a look-alike through Widgets.MakeButton, and its
 * click forwards to the game's button. The game's button is fetched anew through the delegate on
 * every call, so it may change or vanish between calls. Tick shows or hides the copy and copies
 * the game's interactable state. When the copy has no caption of its own, Tick also copies the
 * game's caption text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RuneChartUI.Core;

namespace RuneChartUI.Ui
{
    // One of the game's own buttons drawn again. The click still happens on the game's button, so nothing of
    // what it does changes; the picture comes from here. Without a caption of its own it shows the text of
    // the game's button.
    internal sealed class Mirror
    {
        private readonly Func<Button> _game;
        private readonly bool _gameCaption;
        private TMP_Text _gameText;
        // The button the caption text belongs to; the text is looked up again when the game's button changes.
        private Button _textOf;

        public Mirror(Transform parent, Func<Button> game, string caption = "", float fontSize = 17f)
        {
            _game = game;
            // A null or empty caption makes the copy follow the game's caption text.
            _gameCaption = string.IsNullOrEmpty(caption);
            Button = Widgets.MakeButton(parent, caption, Click, fontSize);
        }

        public Button Button { get; }
        public RectTransform Rect => (RectTransform)Button.transform;

        // Whether the game itself is offering this button right now.
        public bool Offered
        {
            get
            {
                Button game = _game();
                return game != null && PartPolicy.Visible(game.gameObject.activeInHierarchy, game.interactable);
            }
        }

        // False when the game is not offering this button right now: the copy goes away too.
        // alsoWhenDisabled keeps the copy, not clickable, while the game's button is shown but disabled.
        public bool Tick(bool alsoWhenDisabled = false)
        {
            Button game = _game();
            // Example: if the game's button is active but not interactable, the copy is hidden by
            // default. With alsoWhenDisabled it stays shown but not clickable.
            bool shown = game != null && game.gameObject.activeInHierarchy
                && (alsoWhenDisabled || game.interactable);
            Button.gameObject.SetActive(shown);
            if (shown)
            {
                Button.interactable = game.interactable;
                if (_gameCaption)
                {
                    if (_textOf != game)
                    {
                        _textOf = game;
                        // Looked up once per game button. Passing true includes inactive children
                        // in the search.
                        _gameText = game.GetComponentInChildren<TMP_Text>(true);
                    }
                    // The caption is written only when it differs, not on every call.
                    if (_gameText != null && Widgets.Caption(Button) != _gameText.text) Widgets.SetCaption(Button, _gameText.text);
                }
            }
            return shown;
        }

        private void Click()
        {
            Button game = _game();
            // Checked again at click time, because the game's button may have changed since the
            // last Tick.
            if (game != null && game.interactable) game.onClick.Invoke();
        }
    }
}
