// Stand-in for the Unity engine's core (UnityEngine): objects, components, transforms with real
// screen rects, maths, textures and a settable graphics device. Called members only; it draws
// nothing itself (see Engine for the frame step, input and the text "renderer").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine core as plain managed objects: game objects hold component lists and a
    /// parent-child transform tree, and destruction is a flag that the equality operators and bool
    /// conversion read. Rect transforms derive screen rects from anchors up to the root canvas.
    /// Textures, materials and GL calls only store state or do nothing.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool Destroyed;

        public string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;

        private static bool Alive(Object o) => o is not null && !o.Destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return !Alive(b);
            if (b is null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        // As in Unity, Destroy takes effect at the end of the frame.
        public static void Destroy(Object obj) { if (obj is not null) Engine.PendingDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj) { if (obj is not null) Engine.DestroyNow(obj); }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the object alive when a new scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            Attach(rect ? new RectTransform() : new Transform());
            All.Add(this);
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was && !activeInHierarchy) Engine.Notify(this, "OnDisable");
            if (!was && activeInHierarchy) Engine.Notify(this, "OnEnable");
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) transform = t;
            Components.Add(c);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is RectTransform r && transform != r)
            {
                // A RectTransform replaces the plain Transform in place, keeping the hierarchy.
                var old = transform;
                Components.Remove(r);
                r.TakeOver(old);
                Components[Components.IndexOf(old)] = r;
                transform = r;
            }
            foreach (var required in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(required.Type) == null) AddComponent(required.Type);
            if (c is MonoBehaviour) Engine.Call(c, "Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => Components.Where(c => !c.Destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        internal void Remove(Component c) => Components.Remove(c);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { Type = type; }
        public Type Type { get; }
    }

    public class Component : Object
    {
        private GameObject _gameObject;
        // As in Unity, a destroyed component no longer reaches its object.
        public GameObject gameObject
        {
            get => Destroyed ? throw new MissingReferenceException("The " + GetType().Name + " has been destroyed.") : _gameObject;
            internal set => _gameObject = value;
        }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public override string ToString() => _gameObject != null ? _gameObject.name : base.ToString();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal Transform Parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 position { get; set; }
        public Vector3 eulerAngles { get; set; }
        /// <summary>
        /// Local and world rotation are one value here, unlike Unity, where the local angles are
        /// relative to the parent.
        /// </summary>
        public Vector3 localEulerAngles { get => eulerAngles; set => eulerAngles = value; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 forward
        {
            get
            {
                // Only the y angle is used, so pitch and roll never tilt the result, unlike Unity,
                // which applies the full rotation.
                double yaw = eulerAngles.y * Math.PI / 180.0;
                return new Vector3((float)Math.Sin(yaw), 0f, (float)Math.Cos(yaw));
            }
        }

        public Transform parent { get => Parent; set => SetParent(value); }
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public int GetSiblingIndex() => Parent == null ? 0 : Parent.Children.IndexOf(this);

        /// <summary>
        /// worldPositionStays is ignored and no position or rotation changes on reparenting, unlike
        /// Unity, where false keeps the local values so the world pose moves with the new parent.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            Parent?.Children.Remove(this);
            Parent = value;
            value?.Children.Add(this);
        }

        internal void TakeOver(Transform old)
        {
            Parent = old.Parent;
            if (Parent != null) Parent.Children[Parent.Children.IndexOf(old)] = this;
            Children.AddRange(old.Children);
            foreach (var c in Children) c.Parent = this;
            position = old.position;
            eulerAngles = old.eulerAngles;
        }

        public void SetAsFirstSibling() { if (Parent == null) return; Parent.Children.Remove(this); Parent.Children.Insert(0, this); }
        public void SetAsLastSibling() { if (Parent == null) return; Parent.Children.Remove(this); Parent.Children.Add(this); }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.Parent) if (t == other) return true;
            return false;
        }

        // A path of child names separated by '/'.
        public Transform Find(string path)
        {
            Transform at = this;
            foreach (var part in path.Split('/'))
            {
                at = at.Children.FirstOrDefault(c => c.gameObject.name == part);
                if (at == null) return null;
            }
            return at;
        }

        // The search starts at this object whatever the state above it; inactive children are skipped unless asked.
        internal IEnumerable<Transform> Walk(bool includeInactive)
        {
            yield return this;
            foreach (var child in Children.ToList())
                if (includeInactive || child.gameObject.activeSelf)
                    foreach (var t in child.Walk(includeInactive)) yield return t;
        }

        public new T GetComponentInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).FirstOrDefault();
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        public new T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.Parent)
            {
                var found = t.gameObject.GetComponents<T>();
                if (found.Length > 0) return found[0];
            }
            return default;
        }
    }

    // Anchors, pivot and size give a real rect in the parent's rect, and so a real screen rect up to
    // the canvas, which covers the screen at its scale factor. Rotation and scale do not move hit tests.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
        public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        private RectTransform ParentRect => Parent as RectTransform;
        private Canvas RootCanvas => ParentRect == null ? gameObject.GetComponent<Canvas>() : ParentRect.RootCanvas;
        internal float Scale => RootCanvas != null ? RootCanvas.scaleFactor : 1f;

        // The rect relative to the pivot, in this canvas's units.
        public Rect rect
        {
            get
            {
                var size = Size();
                return new Rect(-Vector2.Scale(size, pivot), size);
            }
        }

        private Vector2 Size()
        {
            var p = ParentRect;
            if (p == null)
            {
                var canvas = gameObject.GetComponent<Canvas>();
                return canvas != null ? new Vector2(Screen.width, Screen.height) / canvas.scaleFactor : sizeDelta;
            }
            return Vector2.Scale(anchorMax - anchorMin, p.rect.size) + sizeDelta;
        }

        // This rect in screen pixels.
        internal Rect ScreenRect()
        {
            var p = ParentRect;
            if (p == null)
            {
                return gameObject.GetComponent<Canvas>() != null
                    ? new Rect(0f, 0f, Screen.width, Screen.height)
                    : new Rect(anchoredPosition - Vector2.Scale(sizeDelta, pivot), sizeDelta);
            }
            var parentRect = p.rect;
            var parentScreen = p.ScreenRect();
            var s = Scale;
            var pivotAt = Vector2.Scale(Vector2.Lerp(anchorMin, anchorMax, pivot), parentRect.size) + anchoredPosition;
            var own = rect;
            return new Rect(parentScreen.min + (pivotAt + own.min) * s, own.size * s);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = ScreenRect();
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Ignores cam and always returns true, unlike Unity, where a camera-space canvas needs the
        /// camera and the call can return false when the point misses the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var screen = rect.ScreenRect();
            localPoint = (screenPoint - screen.min) / rect.Scale + rect.rect.min;
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect.ScreenRect().Contains(screenPoint);
    }

    public sealed class Camera : Behaviour { }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here with a fixed 1920 by 1080 default, unlike Unity, where the screen size is
        /// read-only and reports the real display.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float deltaTime { get; set; } = 1f / 60f;
        public static float time { get; internal set; }
        /// <summary>
        /// Equals time here, since this stub has no time scale, unlike Unity, where time slows or
        /// stops with Time.timeScale but unscaledTime does not.
        /// </summary>
        public static float unscaledTime => time;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Settable with a fixed default here, unlike Unity, where it is read-only and reports the
        /// device in use.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Vulkan;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    // Keeps its pixels until Apply is told to drop them.
    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;
        private bool _readable = true;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (!_readable) throw new InvalidOperationException("Texture is not readable.");
            _pixels = (Color32[])colors.Clone();
        }

        public Color32[] GetPixels32()
        {
            if (!_readable) throw new InvalidOperationException("Texture is not readable.");
            return (Color32[])_pixels.Clone();
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Uploads nothing here, unlike Unity, where Apply copies pixel changes to the GPU;
            // only the readable flag changes.
            if (makeNoLongerReadable) _readable = false;
        }
    }

    public sealed class RenderTexture : Texture
    {
        private bool _created;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public bool Create() => _created = true;
        public bool IsCreated() => _created;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }

        /// <summary>
        /// Only texture, rect and border are kept; pivot, pixelsPerUnit, extrude and meshType are
        /// ignored, unlike Unity, which builds the sprite's mesh and bounds from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, border = border };
    }

    public sealed class Shader : Object { }

    public sealed class Material : Object
    {
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            _keywords.UnionWith(source._keywords);
            foreach (var pair in source._values) _values[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
        public void SetFloat(string property, float value) => _values[property] = value;
        public void SetColor(string property, Color value) => _values[property] = value;
        // The stand-in has one pass for any shader.
        public bool SetPass(int pass) => shader != null;
    }

    // Immediate-mode drawing: the stand-in renderer draws no pixels.
    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Vulkan = 21 }
}
