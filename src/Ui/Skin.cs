/*
 * Restyles the game's existing images and texts in place and adds outline children, while
 * remembering every change. Dress and Tint save the original only the first time each image or
 * text is touched. Frame keeps each edge it adds. Undo writes the saved values back and destroys
 * the edges. Forget then empties every record, so the same Skin can dress again from scratch.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RuneChartUI.Ui
{
    // Dressing the game's own windows with the blue family's pieces, from the outside. Every change keeps
    // what was there before, so the undo is exact: the game's own sprites, colours and text colours come back
    // and the drawn frames are destroyed.
    internal sealed class Skin
    {
        public const string EdgeName = "RuneChart UI edge";

        private sealed class Saved
        {
            public Sprite Sprite;
            public Image.Type Type;
            public Color Color;
        }

        private readonly Dictionary<Image, Saved> _images = new Dictionary<Image, Saved>();
        private readonly Dictionary<TMP_Text, Color> _texts = new Dictionary<TMP_Text, Color>();
        private readonly List<GameObject> _added = new List<GameObject>();
        /// <summary>
        /// Holds only windows framed with a zero inset.
        /// </summary>
        private readonly HashSet<GameObject> _framed = new HashSet<GameObject>();

        // Whether this image was dressed here.
        public bool Has(Image image) => _images.ContainsKey(image);

        // Whether the image belongs to an edge drawn by Frame.
        public static bool IsEdge(Image image) => image.gameObject.name == EdgeName;

        public void Dress(Image image, Sprite sprite, Image.Type type, Color color)
        {
            // Dressing an image twice keeps the first saved look, so Undo returns to the game's
            // drawing, not to an earlier dress.
            if (!_images.ContainsKey(image)) _images[image] = new Saved { Sprite = image.sprite, Type = image.type, Color = image.color };
            image.sprite = sprite;
            image.type = type;
            image.color = color;
        }

        public void Tint(TMP_Text text, Color color)
        {
            if (!_texts.ContainsKey(text)) _texts[text] = text.color;
            text.color = color;
        }

        // An outline around a window; without an inset each window is framed only once.
        public void Frame(GameObject go, Color color, float inset = 0f)
        {
            // With a zero inset, a second Frame on the same window is skipped. Any other inset
            // adds a new edge on each call.
            if (inset == 0f && !_framed.Add(go)) return;
            Style.Outline((RectTransform)go.transform, color, inset);
            // The new edge goes behind the window's other children.
            var edges = go.transform.GetChild(go.transform.childCount - 1);
            edges.SetAsFirstSibling();
            edges.name = EdgeName;
            _added.Add(edges.gameObject);
        }

        // Puts everything back the way the game drew it, destroying the frames.
        public void Undo()
        {
            foreach (var pair in _images)
            {
                // Unity's null check also skips images destroyed since they were dressed.
                if (pair.Key == null) continue;
                pair.Key.sprite = pair.Value.Sprite;
                pair.Key.type = pair.Value.Type;
                pair.Key.color = pair.Value.Color;
            }
            foreach (var pair in _texts)
            {
                if (pair.Key == null) continue;
                pair.Key.color = pair.Value;
            }
            foreach (var frame in _added)
            {
                if (frame != null) Object.Destroy(frame);
            }
            Forget();
        }

        // Puts nothing back: used when the game's own object is already gone, where restoring would write to
        // destroyed components.
        public void Forget()
        {
            _images.Clear();
            _texts.Clear();
            _added.Clear();
            _framed.Clear();
        }
    }
}
