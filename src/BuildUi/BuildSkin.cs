/*
 * The Game layout of the build menu: while the game's piece selection window shows, its images and
 * texts are dressed in RuneChart UI's look through a Skin; Restore gives every sprite, colour and
 * text colour back exactly.
 */
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.BuildUi
{
    internal sealed class BuildSkin : Part
    {
        private readonly Skin _skin = new Skin();
        private GameObject _window;

        public override string Name => "BuildSkin";

        protected override bool Wanted() => UiConfig.BuildMenu.Value && !UiConfig.CustomBuildMenu;

        protected override void Tick()
        {
            var hud = global::Hud.instance;
            if (hud == null || !global::Hud.IsPieceSelectionVisible()) return;
            // A new window of the game is dressed afresh; the old one's records are dropped.
            if (_window != hud.m_pieceSelectionWindow)
            {
                _skin.Forget();
                _window = hud.m_pieceSelectionWindow;
            }
            foreach (Image image in _window.GetComponentsInChildren<Image>(true))
            {
                if (Skin.IsEdge(image) || _skin.Has(image)) continue;
                bool window = image.gameObject == _window;
                bool button = image.GetComponent<Button>() != null;
                if (window || button)
                {
                    _skin.Dress(image, Style.Round, Image.Type.Sliced, window ? Style.Panel : Style.Button);
                    _skin.Frame(image.gameObject, window ? Style.Edge : Style.EdgeSoft, 0f);
                }
                else if (image.sprite == null) _skin.Dress(image, image.sprite, image.type, Style.Well);
            }
            foreach (TMP_Text text in _window.GetComponentsInChildren<TMP_Text>(true)) _skin.Tint(text, Style.Body);
        }

        protected override void Restore()
        {
            if (_window != null) _skin.Undo();
            else _skin.Forget();
            _window = null;
        }
    }
}
