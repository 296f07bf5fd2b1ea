// Stand-in for the Unity engine: only the members that the plug-in and its host call. It renders
// nothing. The host advances Time, holds keys through Input and sends Update or OnGUI with
// GameObject.SendMessage; GUI.Label keeps each text with its rect in GUI.Drawn for the host to read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> Live = new List<Object>();
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;

        public Object() { Live.Add(this); }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>
        /// Destruction happens at once here, unlike Unity, which delays it until after the current
        /// Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed)
                return;
            obj._destroyed = true;
            Live.Remove(obj);
            obj.OnDestroyed();
        }

        /// <summary>Stands in for a scene change: every live object is destroyed.</summary>
        public static void DestroyAll()
        {
            foreach (var obj in Live.ToArray())
                Destroy(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();

        protected virtual void OnDestroyed() { }

        public static implicit operator bool(Object obj) => !(obj is null) && !obj._destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && !this;
        public override int GetHashCode() => _id;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject() { transform = (Transform)AddComponent(typeof(Transform)); }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Like the engine, runs the new component's Awake at once.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            // Only Awake runs; Start, which Unity calls before a component's first Update, is
            // never called by this stub.
            Invoke(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class => _components.FirstOrDefault(c => c && c is T) as T;

        /// <summary>Calls the named method on every component that has one, as the engine's messages do.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in _components.ToArray())
                if (component)
                    Invoke(component, methodName);
        }

        internal void Remove(Component component)
        {
            _components.Remove(component);
            Invoke(component, "OnDestroy");
        }

        protected override void OnDestroyed()
        {
            foreach (var component in _components.ToArray())
                Destroy(component);
        }

        private static void Invoke(Component component, string methodName)
        {
            var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : class
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        protected override void OnDestroyed() => gameObject?.Remove(this);
    }

    public sealed class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    /// <summary>
    /// Every clock moves only through Advance and by the same step: there is no time scale, and
    /// realtimeSinceStartup does not follow the wall clock as Unity's does.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>The host's frame step: moves every clock on and starts a new frame.</summary>
        public static void Advance(float seconds)
        {
            time += seconds;
            unscaledTime += seconds;
            realtimeSinceStartup += seconds;
            frameCount++;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, while Unity reports the size of the actual window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum KeyCode { None, Space, F8, F9 }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> Held = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>The host presses or lets go of a key; a press counts as down in the next frame.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (!held)
                Held.Remove(key);
            else if (!Held.ContainsKey(key))
                Held[key] = Time.frameCount + 1;
        }

        public static bool GetKey(KeyCode key) => Held.ContainsKey(key);

        public static bool GetKeyDown(KeyCode key) => Held.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Abs(int value) => Math.Abs(value);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Round(float value) => (float)Math.Round(value);
        public static int RoundToInt(float value) => (int)Math.Round(value);
        public static float Ceil(float value) => (float)Math.Ceiling(value);
        public static int CeilToInt(float value) => (int)Math.Ceiling(value);
        public static int FloorToInt(float value) => (int)Math.Floor(value);
        public static float Pow(float value, float power) => (float)Math.Pow(value, power);
        public static float Sin(float value) => (float)Math.Sin(value);
        public static float Repeat(float value, float length) => Clamp(value - (float)Math.Floor(value / length) * length, 0f, length);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);

        public static implicit operator Color32(Color c) =>
            new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        private static byte ToByte(float value) => (byte)Math.Round(Mathf.Clamp01(value) * 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);

        public Vector2 normalized
        {
            get
            {
                float length = (float)Math.Sqrt(x * x + y * y);
                return length > 1e-5f ? this / length : zero;
            }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);
        public static Vector2 operator /(Vector2 v, float d) => new Vector2(v.x / d, v.y / d);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    /// <summary>Keeps translation and scale only; rotation is never used by the plug-in.</summary>
    public struct Matrix4x4
    {
        public Vector3 translation;
        public Vector3 scale;

        public static Matrix4x4 identity => new Matrix4x4 { scale = new Vector3(1f, 1f, 1f) };

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) =>
            new Matrix4x4 { translation = position, scale = scale };
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMax => x + width;
        public float yMax => y + height;
    }

    public enum HideFlags { None, HideAndDontSave }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }
    public enum TextClipping { Overflow, Clip }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum ScaleMode { StretchToFill }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }

        /// <summary>
        /// SetPixel, SetPixels32 and Apply keep nothing here, so a texture holds no pixels, unlike
        /// Unity's.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void SetPixels32(Color32[] colors) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Font : Object
    {
        /// <summary>
        /// Font names and size are ignored and no font is loaded.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) => new Font();
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
            normal.textColor = other.normal.textColor;
        }

        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public sealed class GUISkin
    {
        public Font font { get; set; }
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        /// <summary>Every label drawn since the host last cleared it, in drawing order.</summary>
        public static readonly List<(Rect rect, string text)> Drawn = new List<(Rect, string)>();

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// The style is ignored and nothing is drawn; only the text and its rect are recorded.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add((position, text));
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
    }
}
