/*
 * Draws health, eitr and adrenaline as upright bars in the lower left, with up to three food
 * frames stacked beside them, and restyles the game's stamina panel in place. Build creates every
 * object once; Tick reads the player each frame and only sets fills, texts and visibility.
 * HideGame hides the game's matching panels and skins the stamina panel, recording each change in
 * a Skin and in a list of original bar colours. ShowGame plays those records back and clears them.
 * The records are kept per hud by instance id, so a new hud starts afresh.
 */
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Hud
{
    /// <summary>
    /// Health, eitr and adrenaline as tall bars of their own, the food beside
    /// them in small frames with their own bars.
    ///
    /// The vanilla health, eitr, adrenaline and food panels are left where they
    /// are and hidden; the game's stamina bar stays and is reskinned.
    /// </summary>
    internal sealed class Vitals : IHudWidget
    {
        private const int MaxFoods = 3;
        private const float BarHeight = 230f;

        /// <summary>
        /// Gives read and write access to the GuiBar's private m_originalColor field; each write
        /// below is followed by a call to ResetColor.
        /// </summary>
        private static readonly AccessTools.FieldRef<GuiBar, Color> OriginalColorRef =
            AccessTools.FieldRefAccess<GuiBar, Color>("m_originalColor");
        /// <summary>
        /// The slow stamina bar gets a half-clear gold, at alpha 0.45.
        /// </summary>
        private static readonly Color StaminaSlow = new Color(0.95f, 0.75f, 0.25f, 0.45f);

        private readonly Skin _skin = new Skin();

        /// <summary>
        /// Each stamina GuiBar that was recoloured, paired with the colour it had before, for
        /// ShowGame to put back.
        /// </summary>
        private readonly List<(GuiBar bar, Color original)> _barColors = new List<(GuiBar, Color)>();

        private UiBar _health;
        private UiBar _eitr;
        private UiBar _adrenaline;
        private TextMeshProUGUI _adrenalineText;
        private readonly List<(RectTransform frame, Image icon, TextMeshProUGUI text, UiBar bar)> _foods =
            new List<(RectTransform, Image, TextMeshProUGUI, UiBar)>();
        private TextMeshProUGUI _healthText;

        public string Name => "Vitals";
        public bool Enabled => UiConfig.HudVitals.Value;

        public void Build(RectTransform root)
        {
            _health = Widgets.Bar(root, Style.Health, vertical: true, outlined: true);
            Widgets.Place(_health.Root, new Vector2(40f, 72f), new Vector2(20f, BarHeight), Anchor.BottomLeft);
            Style.Outline(_health.Root, Style.EdgeSoft);

            RectTransform healthPill = Widgets.Box(root, "Health value", Style.Health * new Color(0.7f, 0.7f, 0.7f, 1f), outlined: true);
            // The pill sits under the health bar, spanning x 26 to 74 around the bar's 40 to 60,
            // and y 36 to 62, below the bars' base at 72.
            Widgets.Place(healthPill, new Vector2(26f, 36f), new Vector2(48f, 26f), Anchor.BottomLeft);
            Style.Outline(healthPill, Style.EdgeSoft);
            _healthText = Widgets.Fill(healthPill, string.Empty, 16f, Color.white, TextAlignmentOptions.Center);

            _eitr = Widgets.Bar(root, Style.Eitr, vertical: true, outlined: true);
            Widgets.Place(_eitr.Root, new Vector2(66f, 72f), new Vector2(8f, BarHeight), Anchor.BottomLeft);

            _adrenaline = Widgets.Bar(root, Style.Adrenaline, vertical: true, outlined: true);
            Widgets.Place(_adrenaline.Root, new Vector2(80f, 72f), new Vector2(8f, BarHeight), Anchor.BottomLeft);

            _adrenalineText = Widgets.Label(root, string.Empty, 13f, Style.Adrenaline, TextAlignmentOptions.Bottom);
            Style.Outlined(_adrenalineText);
            // The adrenaline percentage sits at y 304, just above where the bars end at 72 + 230 =
            // 302, across both the eitr and adrenaline columns.
            Widgets.Place(_adrenalineText.rectTransform, new Vector2(64f, 304f), new Vector2(40f, 18f), Anchor.BottomLeft);

            for (int i = 0; i < MaxFoods; i++)
            {
                RectTransform frame = Widgets.Box(root, "Food", Style.PanelSoft, outlined: true);
                // Frames stack upward every 48 units, a 40-unit frame plus an 8-unit gap, so slots
                // 0, 1 and 2 start at y 72, 120 and 168.
                Widgets.Place(frame, new Vector2(100f, 72f + i * 48f), new Vector2(40f, 40f), Anchor.BottomLeft);
                Style.Outline(frame, Style.EdgeSoft);

                Image icon = Widgets.Icon(frame, 30f);
                Widgets.Place(icon.rectTransform, Vector2.zero, new Vector2(30f, 30f), Anchor.Center);

                UiBar bar = Widgets.Bar(frame, Style.Gold);
                Widgets.Place(bar.Root, new Vector2(0f, 2f), new Vector2(32f, 3f), Anchor.BottomCenter);

                // The timer text is parented to the root, not the frame, so it sits to the right
                // of the frame at x 146 and has to be shown and hidden alongside the frame in
                // Tick.
                TextMeshProUGUI text = Widgets.Label(root, string.Empty, 14f, Style.Body,
                    TextAlignmentOptions.MidlineLeft);
                Widgets.Place(text.rectTransform, new Vector2(146f, 72f + i * 48f), new Vector2(60f, 40f), Anchor.BottomLeft);

                _foods.Add((frame, icon, text, bar));
            }
        }

        public void Tick(Player player)
        {
            float health = player.GetHealth();
            float maxHealth = player.GetMaxHealth();
            _health.Set(HudMath.Fraction(health, maxHealth));
            // Rounding up means a player with 0.3 health left reads 1, not 0.
            _healthText.text = Mathf.CeilToInt(health).ToString(CultureInfo.InvariantCulture);

            // The eitr bar is hidden entirely whenever HudMath.ShowEitr turns the maximum down.
            bool hasEitr = HudMath.ShowEitr(player.GetMaxEitr());
            _eitr.Root.gameObject.SetActive(hasEitr);
            if (hasEitr)
            {
                _eitr.Set(HudMath.Fraction(player.GetEitr(), player.GetMaxEitr()));
            }

            float maxAdrenaline = player.GetMaxAdrenaline();
            // Adrenaline shows only while there is some; a zero maximum or an empty pool hides
            // both the bar and its text.
            bool hasAdrenaline = maxAdrenaline > 0f && player.GetAdrenaline() > 0f;
            _adrenaline.Root.gameObject.SetActive(hasAdrenaline);
            _adrenalineText.gameObject.SetActive(hasAdrenaline);
            if (hasAdrenaline)
            {
                float fraction = HudMath.Fraction(player.GetAdrenaline(), maxAdrenaline);
                _adrenaline.Set(fraction);
                // Flooring means 100% appears only at a full fraction, so 0.999 reads 99%.
                _adrenalineText.text = Mathf.FloorToInt(fraction * 100f).ToString(CultureInfo.InvariantCulture) + "%";
            }

            List<Player.Food> foods = player.GetFoods();
            for (int i = 0; i < _foods.Count; i++)
            {
                (RectTransform frame, Image icon, TextMeshProUGUI text, UiBar bar) = _foods[i];
                // Slot i shows the game's food i. Slots past the end of the list, or with a null
                // entry or item, are hidden along with their text.
                bool showing = i < foods.Count && foods[i]?.m_item != null;
                frame.gameObject.SetActive(showing);
                text.gameObject.SetActive(showing);
                if (!showing)
                {
                    continue;
                }

                Player.Food food = foods[i];
                icon.sprite = food.m_item.GetIcon();
                text.text = Format.Minutes(food.m_time);
                // The game keeps burn time per food.
                float total = food.m_item.m_shared.m_foodBurnTime;
                // A food with 600 of its 1800 burn seconds left is passed to HudMath.Fraction as
                // 600 over 1800.
                bar.Set(HudMath.Fraction(food.m_time, total));
            }
        }

        public void HideGame(global::Hud hud)
        {
            Hide.Off(hud.m_healthPanel != null ? hud.m_healthPanel.gameObject : null);
            // Stamina comes off the plate, with its bars.
            if (hud.m_staminaBar2Root != null && hud.m_healthPanel != null &&
                hud.m_staminaBar2Root.IsChildOf(hud.m_healthPanel))
            {
                // The stamina root is handed to Hide.Except so it is dealt with apart from the
                // health panel it sits under; ShowGame hands it back with Hide.Release.
                Hide.Except(hud.m_staminaBar2Root.gameObject);
            }

            // Skinning runs before the other panels are hidden, and it runs again on each
            // HideGame. The Has checks make a repeat call leave already dressed images and already
            // recorded colours alone.
            SkinStamina(hud);
            Hide.Off(hud.m_eitrBarRoot != null ? hud.m_eitrBarRoot.gameObject : null);
            Hide.Off(hud.m_adrenalineBarRoot != null ? hud.m_adrenalineBarRoot.gameObject : null);
            Hide.Off(hud.m_foodBarRoot != null ? hud.m_foodBarRoot.gameObject : null);
        }

        public void ShowGame(global::Hud hud)
        {
            Hide.On(hud.m_healthPanel != null ? hud.m_healthPanel.gameObject : null);
            Hide.Release(hud.m_staminaBar2Root != null ? hud.m_staminaBar2Root.gameObject : null);

            // Images go back first through the Skin. Then each bar has its recorded colour written
            // back and applied by ResetColor, and bars that now compare to null are skipped.
            _skin.Undo();
            foreach ((GuiBar bar, Color original) in _barColors)
            {
                if (bar != null)
                {
                    OriginalColorRef(bar) = original;
                    bar.ResetColor();
                }
            }
            _barColors.Clear();
            // Clearing the id makes the next SkinStamina start with empty records, even for the
            // same hud.
            _skinnedFor = 0;

            Hide.On(hud.m_eitrBarRoot != null ? hud.m_eitrBarRoot.gameObject : null);
            Hide.On(hud.m_adrenalineBarRoot != null ? hud.m_adrenalineBarRoot.gameObject : null);
            Hide.On(hud.m_foodBarRoot != null ? hud.m_foodBarRoot.gameObject : null);
        }

        private int _skinnedFor;

        private void SkinStamina(global::Hud hud)
        {
            RectTransform stamina = hud.m_staminaBar2Root;
            if (stamina == null)
            {
                return;
            }

            // A new hud is skinned afresh; what was recorded for the old one
            // is dropped.
            if (_skinnedFor != hud.GetInstanceID())
            {
                // The old records are forgotten rather than undone. The colour list is cleared
                // with them, so ShowGame will not write colours into the old hud's bars.
                _skin.Forget();
                _barColors.Clear();
                _skinnedFor = hud.GetInstanceID();
            }
            // The two bars are dressed first so they can be left out of the body search and out of
            // the second pass.
            Image fast = BarImage(hud.m_staminaBar2Fast, Style.Stamina);
            Image slow = BarImage(hud.m_staminaBar2Slow, StaminaSlow);

            // The panel's backing is the largest piece of artwork in it,
            // whatever the game has called it — so it is found by size, not
            // by name.
            Image body = null;
            float bodyArea = 0f;
            // The bars, edge pieces and masked images are left out; a mask's image is also its
            // clip shape, so changing its sprite would change what it cuts. Only a strictly larger
            // area replaces the pick, so on a tie the first image found wins. If every image is
            // skipped, body stays null and the pass below clears the rest to transparent without
            // framing any.
            foreach (Image candidate in stamina.GetComponentsInChildren<Image>(true))
            {
                if (candidate == fast || candidate == slow || Skin.IsEdge(candidate) ||
                    candidate.GetComponent<Mask>() != null)
                {
                    continue;
                }
                Rect r = candidate.rectTransform.rect;
                float area = r.width * r.height;
                if (area > bodyArea)
                {
                    bodyArea = area;
                    body = candidate;
                }
            }

            foreach (Image image in stamina.GetComponentsInChildren<Image>(true))
            {
                if (image == fast || image == slow || Skin.IsEdge(image) ||
                    image.GetComponent<Mask>() != null || _skin.Has(image))
                {
                    continue;
                }
                if (image == body)
                {
                    _skin.Dress(image, Style.Round, Image.Type.Sliced, Style.PanelSoft);
                    _skin.Frame(image.gameObject, Style.EdgeSoft);
                }
                else
                {
                    // Every other image keeps its sprite and type but goes fully transparent, so
                    // the layout stays and only the new plate and the bars are seen.
                    _skin.Dress(image, image.sprite, image.type, Color.clear);
                }
            }

            if (hud.m_staminaText != null)
            {
                _skin.Tint(hud.m_staminaText, Style.Body);
            }
        }

        private Image BarImage(GuiBar bar, Color color)
        {
            if (bar == null || bar.m_bar == null)
            {
                return null;
            }
            Image image = bar.m_bar.GetComponent<Image>();
            // An image already in the Skin is returned untouched, so a second call does not record
            // the recoloured value as the original. It is still returned so the caller can exclude
            // it.
            if (image == null || _skin.Has(image))
            {
                return image;
            }
            // The old colour is recorded before it is overwritten, and ResetColor is called
            // afterwards so the bar takes up the new value.
            _barColors.Add((bar, OriginalColorRef(bar)));
            OriginalColorRef(bar) = color;
            _skin.Dress(image, Style.Round, Image.Type.Sliced, color);
            bar.ResetColor();
            return image;
        }
    }
}
