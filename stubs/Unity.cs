// Stand-in for Unity (UnityEngine with .AI, .UI and .InputSystem): plain data types so that the mod
// runs outside the game. Objects compare equal to null once destroyed, FindObjectOfType(s) looks
// through live objects, Time and Input are set by the host each frame, IMGUI labels are recorded in
// GUI.Drawn, and the camera renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        internal N.Vector3 N => new N.Vector3(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        internal N.Quaternion q;
        public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };
        // Unity turns about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => new Quaternion
        {
            q = N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitY, y * Mathf.Deg2Rad)
              * N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitX, x * Mathf.Deg2Rad)
              * N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitZ, z * Mathf.Deg2Rad)
        };
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public static Quaternion Inverse(Quaternion a) => new Quaternion { q = N.Quaternion.Inverse(a.q) };
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };
        public static Vector3 operator *(Quaternion a, Vector3 v) => Vector3.From(N.Vector3.Transform(v.N, a.q));
    }

    public struct Matrix4x4
    {
        internal N.Matrix4x4 m;
        // Unity's a * b applies b first.
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { m = b.m * a.m };
        public Vector3 MultiplyPoint3x4(Vector3 v) => Vector3.From(N.Vector3.Transform(v.N, m));
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
        /// <summary>
        /// Prints "(x, y, w x h)"; Unity's Rect prints labelled fields, "(x:…, y:…, width:…,
        /// height:…)".
        /// </summary>
        public override string ToString() => $"({x:0.#}, {y:0.#}, {width:0.#} x {height:0.#})";
    }

    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
        public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
        public static int CeilToInt(float v) => (int)MathF.Ceiling(v);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Sin(float v) => MathF.Sin(v);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Round(float v) => MathF.Round(v);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
        public static float PingPong(float t, float length) => length - MathF.Abs(Repeat(t, length * 2f) - length);
    }

    public static class Time
    {
        public static float unscaledTime, deltaTime;
        public static int frameCount;
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, A = 97, D = 100, E = 101, M = 109, W = 119, Mouse0 = 323, Mouse1 = 324 }

    public static class Input
    {
        /// <summary>Set by the host each frame: the keys and mouse buttons held, and those that went down this frame.</summary>
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetMouseButton(int b) => Held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => Down.Contains(KeyCode.Mouse0 + b);
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object : Il2CppObjectBase
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => (int)Pointer;

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u && this == u;
        public override int GetHashCode() => Pointer.GetHashCode();

        /// <summary>
        /// Takes effect at once, so the object equals null straight after the call; Unity waits
        /// until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (Dead(o)) return;
            o.destroyed = true;
            if (o is GameObject g)
            {
                foreach (var c in g.components.ToArray()) Destroy(c);
                foreach (var t in g.transform.children.ToArray()) Destroy(t.gameObject);
                g.transform.SetParent(null, false);
                GameObject.All.Remove(g);
            }
            else if (o is Component c) c.gameObject.components.Remove(c);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = Attach(new Transform());
            All.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component, new() => Attach(new T());
        private T Attach<T>(T c) where T : Component { c.gameObject = this; components.Add(c); return c; }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            (includeInactive || activeInHierarchy ? components.OfType<T>() : Enumerable.Empty<T>())
            .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            // The corners of the primitive's bounds stand for its mesh.
            float h = type == PrimitiveType.Cylinder ? 1f : 0.5f;
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, (i >> 1 & 1) * 2 * h - h, (i >> 2 & 1) - 0.5f)).ToArray()
            };
            g.AddComponent<MeshRenderer>();
            // Every type but Cube gets a CapsuleCollider here; Unity gives Sphere a SphereCollider
            // and gives Plane and Quad a MeshCollider.
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>(); else g.AddComponent<CapsuleCollider>();
            return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Keeps world position and rotation but not scale; Unity also adjusts localScale when
        /// worldPositionStays is true.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var (pos, rot) = (position, rotation);
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Vector3 TransformPoint(Vector3 v)
        {
            var w = localPosition + localRotation * Vector3.Scale(localScale, v);
            return parent == null ? w : parent.TransformPoint(w);
        }

        public Vector3 InverseTransformPoint(Vector3 v)
        {
            var l = Quaternion.Inverse(localRotation) * ((parent == null ? v : parent.InverseTransformPoint(v)) - localPosition);
            return new Vector3(l.x / localScale.x, l.y / localScale.y, l.z / localScale.z);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = new Matrix4x4 { m = N.Matrix4x4.CreateScale(localScale.N) * N.Matrix4x4.CreateFromQuaternion(localRotation.q) * N.Matrix4x4.CreateTranslation(localPosition.N) };
                return parent == null ? m : parent.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get { N.Matrix4x4.Invert(localToWorldMatrix.m, out var inv); return new Matrix4x4 { m = inv }; }
        }

        public bool IsChildOf(Transform t) => this == t || (parent != null && parent.IsChildOf(t));
        /// <summary>
        /// Searches only direct children by exact name; Unity's Find also takes a path such as
        /// "a/b" down through descendants.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
    }

    public class RectTransform : Transform { public Vector2 anchoredPosition; }

    public class Mesh : Object
    {
        public Vector3[] vertices = Array.Empty<Vector3>();
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true) =>
            vertices = combine.SelectMany(c => c.mesh.vertices.Select(v => useMatrices ? c.transform.MultiplyPoint3x4(v) : v)).ToArray();
    }
    public struct CombineInstance { public Mesh mesh; public Matrix4x4 transform; }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class Renderer : Component { public Material sharedMaterial; }
    public class MeshRenderer : Renderer { }
    public class Collider : Component { }
    public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public class CapsuleCollider : Collider { }

    public class Shader : Object
    {
        /// <summary>
        /// Never null here; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>
        /// The shader is ignored here, while Unity builds the material from it.
        /// </summary>
        public Material(Shader shader) { }
        /// <summary>
        /// Kept apart from Values here; in Unity, color reads and writes the "_Color" property.
        /// </summary>
        public Color color;
        public void SetFloat(string key, float v) => Values[key] = v;
        public void SetColor(string key, Color v) => Values[key] = v;
        public void EnableKeyword(string key) => Values[key] = true;
    }

    public class Texture : Object { public int width, height; }
    public enum TextureFormat { RGBA32 = 4, RGBAFloat = 20 }

    public class Texture2D : Texture
    {
        private byte[] _data;
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width; this.height = height; this.format = format;
            _data = new byte[width * height * (format == TextureFormat.RGBAFloat ? 16 : 4)];
        }
        public TextureFormat format { get; }
        public bool isReadable => true;
        public Il2CppStructArray<byte> GetRawTextureData() => new Il2CppStructArray<byte>((byte[])_data.Clone());
        public void LoadRawTextureData(Il2CppStructArray<byte> data) => _data = data.ToArray();
        public void SetPixels32(Il2CppStructArray<Color32> px)
        {
            // Writes four raw bytes per pixel whatever the format, so an RGBAFloat texture gets
            // bytes in its first quarter only; Unity converts the pixels to the texture's format.
            for (int i = 0; i < px.Length; i++) (_data[i * 4], _data[i * 4 + 1], _data[i * 4 + 2], _data[i * 4 + 3]) = (px[i].r, px[i].g, px[i].b, px[i].a);
        }
        /// <summary>
        /// Does nothing here. Unity uploads the pixels and, with makeNoLongerReadable, frees the
        /// readable copy, after which isReadable is false.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        // What a camera drew: the stand-in camera draws nothing, so nothing is read.
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored; Unity uses them to pick the texture area and the
        /// sprite's origin.
        /// </summary>
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot) => new Sprite { texture = tex };
    }

    public enum CameraClearFlags { SolidColor = 2 }

    public class Camera : Component
    {
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public bool orthographic;
        public float orthographicSize;
        public RenderTexture targetTexture;
        public void Render() { }
    }

    public static class GUI
    {
        /// <summary>Every label drawn since the host last cleared it.</summary>
        public static readonly List<(Rect Rect, string Text, GUIStyle Style)> Drawn = new List<(Rect, string, GUIStyle)>();
        public static GUISkin skin { get; } = new GUISkin();
        public static void Label(Rect r, string text, GUIStyle style) => Drawn.Add((r, text, style));
    }
    public class GUISkin { public GUIStyle label = new GUIStyle(); }
    public class GUIStyleState { public Texture2D background; public Color textColor; }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only the font size, alignment, font style and word wrap, so the copy gets a new
        /// empty normal state and no offsets. Unity's copy constructor copies those too.
        /// </summary>
        public GUIStyle(GUIStyle other) => (fontSize, alignment, fontStyle, wordWrap) = (other.fontSize, other.alignment, other.fontStyle, other.wordWrap);
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset border, padding, margin;
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool wordWrap;
    }

    public enum EventType { Repaint = 7 }
    public class Event { public static Event current; public EventType type; }
    /// <summary>
    /// Draws and records nothing, unlike GUI.Label; Unity draws the texture.
    /// </summary>
    public static class Graphics { public static void DrawTexture(Rect r, Texture t) { } }
}

namespace UnityEngine.AI
{
    public enum NavMeshObstacleShape { Capsule, Box }
    public class NavMeshObstacle : Component
    {
        public NavMeshObstacleShape shape;
        public Vector3 center, size;
        public bool carving;
    }
}

namespace UnityEngine.UI
{
    public class GridLayoutGroup : Component
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Constraint constraint;
        public int constraintCount;
        public Vector2 cellSize, spacing;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key { None, Space, A, D, E, M, W, Escape }
    public class ButtonControl { public bool isPressed, wasPressedThisFrame; }
    public class Vector2Control { public Vector2 value; public Vector2 ReadValue() => value; }
    public class Mouse
    {
        public static Mouse current;
        public ButtonControl leftButton = new ButtonControl(), rightButton = new ButtonControl();
        public Vector2Control position = new Vector2Control();
    }
    public class Keyboard
    {
        public static Keyboard current;
        public readonly Dictionary<Key, ButtonControl> Keys = new Dictionary<Key, ButtonControl>();
        public ButtonControl this[Key k] => Keys.TryGetValue(k, out var b) ? b : Keys[k] = new ButtonControl();
    }
}
