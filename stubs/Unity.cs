// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro): what the plugin calls, and Engine.Frame for a host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Both == and Equals on these record structs compare the floats exactly, unlike Unity's
    /// Vector2 and Vector3 ==, which treat vectors within a tiny distance of each other as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new(0f, 0f, 0f);
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new(1f, 1f, 1f);
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public float xMin => x;
        public float xMax => x + width;
        public float yMin => y;
        public float yMax => y + height;
    }

    public static class Mathf
    {
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        internal static KeyCode _key;
        internal static int _button = -1;
        public static bool GetKeyDown(KeyCode key) => key == _key;
        public static bool GetMouseButtonDown(int button) => button == _button;
    }

    // The host's frame: time moves on 0.1 s, the key or mouse button pressed in it, then every live behaviour's Update.
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> _live = new();

        public static void Frame(KeyCode key = KeyCode.None, int mouseButton = -1)
        {
            Time.time += 0.1f;
            Input._key = key;
            Input._button = mouseButton;
            // Only Update runs, and only the behaviour's own object's activeSelf is checked. Unity
            // also calls Start before the first Update, and skips disabled behaviours and those
            // under inactive parents.
            foreach (MonoBehaviour b in _live.ToArray())
                if (_live.Contains(b) && b.gameObject.activeSelf) b.Call("Update");
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Destruction happens at once here, and anything but a GameObject is ignored. Unity defers
        /// destruction to the end of the frame and can also destroy a single component.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is not GameObject go) return;
            foreach (Transform child in go.transform._children.ToArray()) Destroy(child.gameObject);
            go.transform.SetParent(null);
            foreach (MonoBehaviour b in go._components.OfType<MonoBehaviour>())
                if (Engine._live.Remove(b)) b.Call("OnDestroy");
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Of the listed component types, only RectTransform is honoured; Unity adds every type
        /// passed.
        /// </summary>
        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            _components.Add(transform);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            _components.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine._live.Add(b);
                b.Call("Awake");
            }
            return c;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public void SetActive(bool on) => activeSelf = on;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() =>
            GetComponent<T>() is T c ? c : transform.parent == null ? default : transform.parent.GetComponentInParent<T>();

        // as Unity's default: inactive objects and their children are left out
        public T[] GetComponentsInChildren<T>() => !gameObject.activeSelf ? new T[0]
            : gameObject._components.OfType<T>().Concat(transform._children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    public class MonoBehaviour : Component
    {
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new();
        public Vector3 position;
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored and position is left untouched, whereas Unity keeps the
        /// world position when it is true.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            parent._children.Remove(this);
            parent._children.Insert(0, this);
        }
    }

    // One screen unit a pixel; a rect with no RectTransform parent has its pivot at anchoredPosition on the screen.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, sizeDelta, anchoredPosition;
        public Vector2 pivot = new(0.5f, 0.5f);

        // as Unity: moving an edge by d changes the size, and moves the pivot by its share of d
        public Vector2 offsetMin { set => Move(value - anchoredPosition + sizeDelta * pivot, new(-1f, -1f), Vector2.one - pivot); }
        public Vector2 offsetMax { set => Move(value - anchoredPosition - sizeDelta * (Vector2.one - pivot), Vector2.one, pivot); }

        void Move(Vector2 d, Vector2 grow, Vector2 share)
        {
            sizeDelta += d * grow;
            anchoredPosition += d * share;
        }

        Vector2 Size => parent is RectTransform p ? p.Size * (anchorMax - anchorMin) + sizeDelta : sizeDelta;
        public Rect rect => new(-pivot.x * Size.x, -pivot.y * Size.y, Size.x, Size.y);

        internal Vector2 PivotOnScreen() => parent is not RectTransform p ? anchoredPosition
            : p.PivotOnScreen() + p.Size * (anchorMin + (anchorMax - anchorMin) * pivot - p.pivot) + anchoredPosition;

        // for a host: where the rect sits on the screen
        public Rect ScreenRect() => rect with { x = PivotOnScreen().x + rect.x, y = PivotOnScreen().y + rect.y };
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the result is always true. Unity uses the camera for
        /// camera-space canvases and returns false when the point misses the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 local)
        {
            local = screenPoint - rect.PivotOnScreen();
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Rect r = rect.ScreenRect();
            return screenPoint.x >= r.xMin && screenPoint.x <= r.xMax && screenPoint.y >= r.yMin && screenPoint.y <= r.yMax;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    public class Canvas : Component
    {
        public bool overrideSorting;
        public int sortingOrder;
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public class Camera : Component { }
    public class Sprite : Object { }

    public class Rigidbody : Component
    {
        public Vector3 position;
        public Vector3 velocity;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public struct ColorBlock
    {
        public Color highlightedColor, pressedColor, selectedColor;
    }

    public class Button : MonoBehaviour
    {
        public Graphic targetGraphic;
        public ColorBlock colors;
        public ButtonClickedEvent onClick = new();

        public class ButtonClickedEvent
        {
            Action _calls;
            public void AddListener(Action call) => _calls += call;
            public void Invoke() => _calls?.Invoke();
        }
    }

    public class GraphicRaycaster : Component { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { MidlineLeft }
    public enum TextWrappingModes { NoWrap }
    public enum TextOverflowModes { Overflow }

    public class TMP_FontAsset : UnityEngine.Object { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset;
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public TMP_FontAsset font;
        public float fontSize;
        public string text;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;

        // one line: each character half the font size wide
        public UnityEngine.Vector2 GetPreferredValues() => new(text.Length * fontSize * 0.5f, fontSize);
    }
}
