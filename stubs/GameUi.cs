// Part of the game stand-in: plain builders for the game's own UI, so each stand-in window can lay
// out its panels, texts and buttons as the game's prefabs would (on a canvas, drawn by Engine).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GameUi
{
    // A game object on its own screen canvas carrying the component, as the game's UI prefabs come.
    public static T Make<T>(string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Canvas));
        Stretch((RectTransform)go.transform);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    public static RectTransform Panel(Transform parent, string name, Vector2 position, Vector2 size, Color? color = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rect = (RectTransform)go.transform;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        if (color.HasValue) go.AddComponent<Image>().color = color.Value;
        return rect;
    }

    public static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        rect.anchoredPosition = Vector2.zero;
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text, Vector2 position, Vector2 size)
    {
        var rect = Panel(parent, name, position, size);
        var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = 16f;
        return label;
    }

    public static Button Button(Transform parent, string name, string caption, Vector2 position, Action onClick)
    {
        var rect = Panel(parent, name, position, new Vector2(200f, 40f), new Color(.3f, .25f, .2f));
        var button = rect.gameObject.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(() => onClick());
        var label = Text(rect, "Text", caption, Vector2.zero, Vector2.zero);
        Stretch(label.rectTransform);
        return button;
    }

    public static Sprite Icon(string name)
    {
        var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(.5f, .5f));
        sprite.name = name;
        return sprite;
    }
}
