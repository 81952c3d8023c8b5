/*
 * The RuneChart layout of the build menu: while the game's piece selection window shows, it is
 * hidden and RuneChart UI's own window is drawn over an overlay: the hammer's categories, the
 * pieces of the chosen one with icon and name, and a search over every category that matches each
 * typed word without diacritics. Choosing a piece chooses it through the game's own selection.
 * Restore gives the game's window back.
 */
using System.Collections.Generic;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.BuildUi
{
    internal sealed class BuildPart : Part
    {
        private const float Width = 720f;
        private const float Height = 560f;

        private RectTransform _root;
        private RectTransform _panel;
        private RectTransform _tabs;
        private TextMeshProUGUI _heading;
        private TMP_InputField _search;
        private ScrollView _list;
        private string _shownKey;
        private readonly TextCache _names = new TextCache(s => Localization.instance.Localize(s));

        public override string Name => "BuildMenu";

        protected override bool Wanted() => UiConfig.BuildMenu.Value && UiConfig.CustomBuildMenu;

        protected override void Tick()
        {
            var hud = global::Hud.instance;
            var player = Player.m_localPlayer;
            if (hud == null || player == null || player.m_buildPieces == null || !global::Hud.IsPieceSelectionVisible() || Style.Font == null)
            {
                Restore();
                return;
            }
            if (_root == null) Build();
            Hide.Off(hud.m_pieceSelectionWindow);
            _root.gameObject.SetActive(true);
            Refresh(player.m_buildPieces);
            _list.Tick(80f);
        }

        protected override void Restore()
        {
            if (_search != null) _search.DeactivateInputField();
            if (_root != null) _root.gameObject.SetActive(false);
            _shownKey = null;
            var hud = global::Hud.instance;
            if (hud != null) Hide.On(hud.m_pieceSelectionWindow);
        }

        private void Build()
        {
            bool cs = Plugin.Cs;
            _root = Overlay.Create("Build", Overlay.Window);
            _panel = Widgets.Box(_root, "Build", Style.Panel);
            Widgets.Place(_panel, Vector2.zero, new Vector2(Width, Height), Anchor.Center);
            Style.Frame(_panel);

            var title = Widgets.Label(_panel, UiText.Build(cs), 24f, Style.Gold);
            Style.TitleCaps(title);
            Widgets.Place(title.rectTransform, new Vector2(24f, -16f), new Vector2(300f, 32f), Anchor.TopLeft);

            _search = Widgets.Input(_panel, UiText.Search(cs), 40);
            Widgets.Place((RectTransform)_search.transform, new Vector2(-24f, -16f), new Vector2(260f, 36f), Anchor.TopRight);
            Typing.Register(_search);

            _tabs = Widgets.Holder(_panel, "Categories");
            Widgets.Place(_tabs, new Vector2(24f, -62f), new Vector2(Width - 48f, 36f), Anchor.TopLeft);

            _heading = Widgets.Label(_panel, string.Empty, 15f, Style.Quiet);
            Widgets.Place(_heading.rectTransform, new Vector2(24f, -104f), new Vector2(Width - 48f, 22f), Anchor.TopLeft);

            var listing = Widgets.Box(_panel, "Pieces", Style.Well);
            Widgets.Place(listing, new Vector2(24f, -130f), new Vector2(Width - 48f, Height - 154f), Anchor.TopLeft);
            _list = Widgets.Scroll(listing, 2f);
            Widgets.Stretch(_list.Viewport, 4f);
        }

        // Rebuilds the tabs and rows when the category, the search or the pieces change.
        private void Refresh(PieceTable table)
        {
            string query = _search.text ?? string.Empty;
            bool searching = query.Trim().Length > 0;
            var pieces = new List<Piece>();
            foreach (var piece in searching ? table.m_pieces : table.GetPiecesInSelectedCategory())
                if (!searching || TextMatch.Matches(_names.Get(piece.m_name), query)) pieces.Add(piece);

            string key = (int)table.m_selectedCategory + "|" + query + "|" + pieces.Count + "|" + table.m_pieces.Count;
            if (key == _shownKey) return;
            _shownKey = key;

            bool cs = Plugin.Cs;
            Widgets.Clear(_tabs);
            float x = 0f;
            foreach (var category in table.GetCategories())
            {
                var tab = Widgets.MakeButton(_tabs, category.ToString(), () => table.SetCategory((int)category), 15f);
                Widgets.Place((RectTransform)tab.transform, new Vector2(x, 0f), new Vector2(130f, 34f), Anchor.TopLeft);
                tab.GetComponent<Image>().color = !searching && category == table.m_selectedCategory ? Style.Selected : Style.Button;
                x += 136f;
            }
            _heading.text = searching ? UiText.AllResults(cs) + "  ·  " + pieces.Count : string.Empty;

            Widgets.Clear(_list.Content);
            _list.ToTop();
            foreach (var piece in pieces)
            {
                var chosen = piece;
                var row = Widgets.MakeButton(_list.Content, _names.Get(piece.m_name), () => Choose(table, chosen), 16f);
                row.gameObject.AddComponent<LayoutElement>().preferredHeight = 44f;
                var name = row.GetComponentInChildren<TextMeshProUGUI>();
                name.alignment = TextAlignmentOptions.MidlineLeft;
                name.margin = new Vector4(50f, 0f, 8f, 0f);
                var icon = Widgets.Icon(row.transform, 34f);
                icon.sprite = piece.m_icon;
                Widgets.Place(icon.rectTransform, new Vector2(8f, 0f), new Vector2(34f, 34f), Anchor.Left);
            }
        }

        // The game's own choice: the piece's category, then its place in that category.
        private static void Choose(PieceTable table, Piece piece)
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            table.SetCategory((int)piece.m_category);
            int index = table.GetPiecesInSelectedCategory().IndexOf(piece);
            if (index >= 0) player.SetSelectedPiece(new Vector2Int(index % 15, index / 15));
        }
    }
}
