// Stand-in for the engine's rendering types (renderers, materials, textures, sprites, meshes, lights, cameras'
// targets): they keep the values set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        bool enabledFlag = true;
        Material mat;
        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
        public Material material { get { if (mat == null) mat = new Material((Shader)null); return mat; } set { mat = value; } }
        /// <summary>
        /// Gives the same object as material, so a change through either one shows in both; in
        /// Unity, reading material makes a copy of the shared material.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { mat = value; } }
        /// <summary>
        /// Only the first material is kept, unlike Unity, which keeps every slot.
        /// </summary>
        public Material[] materials { get { return new[] { material }; } set { mat = value != null && value.Length > 0 ? value[0] : null; } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        /// <summary>
        /// True whenever the renderer is enabled and active; Unity reports it only while some
        /// camera renders it.
        /// </summary>
        public bool isVisible { get { return enabledFlag && gameObject.activeInHierarchy; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        public bool receiveShadows { get; set; }
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public sealed partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
        public override Bounds bounds
        {
            get
            {
                var s = sprite != null ? sprite.bounds.size : Vector3.zero;
                return new Bounds(transform.position, Vector3.Scale(s, transform.lossyScale));
            }
        }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }

    public partial class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public sealed partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
        public void RecalculateNormals() { }
        /// <summary>
        /// Leaves bounds as they were set, unlike Unity, which computes them from the vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public partial class LineRenderer : Renderer
    {
        readonly List<Vector3> points = new List<Vector3>();
        public int positionCount
        {
            get { return points.Count; }
            set { while (points.Count < value) points.Add(Vector3.zero); if (points.Count > value) points.RemoveRange(value, points.Count - value); }
        }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void SetPositions(Vector3[] positions) { points.Clear(); points.AddRange(positions); }
        public int GetPositions(Vector3[] positions) { points.CopyTo(0, positions, 0, Math.Min(points.Count, positions.Length)); return points.Count; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
    }

    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public partial class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader, unlike Unity, which returns null for a shader it can't
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var p in source.props) props[p.Key] = p.Value; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public int renderQueue { get; set; }
        /// <summary>
        /// True only for names set on this material, unlike Unity, which asks the shader.
        /// </summary>
        public bool HasProperty(string name) { return props.ContainsKey(name); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { object v; return props.TryGetValue(name, out v) ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) ? (float)v : 0f; }
        public void SetInt(string name, int value) { props[name] = value; }
        public int GetInt(string name) { object v; return props.TryGetValue(name, out v) ? (int)v : 0; }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public Vector4 GetVector(string name) { object v; return props.TryGetValue(name, out v) ? (Vector4)v : Vector4.zero; }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { object v; return props.TryGetValue(name, out v) ? (Texture)v : null; }
        public void EnableKeyword(string keyword) { props["keyword:" + keyword] = true; }
        public void DisableKeyword(string keyword) { props.Remove("keyword:" + keyword); }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed partial class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public void Apply() { }
        /// <summary>
        /// A new 4x4 texture on each read, where Unity hands back one built-in texture.
        /// </summary>
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.pixels[i] = Color.white; return t; } }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public int depth { get; set; }
        public bool Create() { return true; }
        public void Release() { }
        public static RenderTexture active { get; set; }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
        /// <summary>Host side: a named sprite without pixels.</summary>
        public static Sprite Named(string name) { return new Sprite { name = name, rect = new Rect(0, 0, 100, 100) }; }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public sealed partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
    }

    public sealed partial class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public int length { get { return keys.Length; } }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)); }
        /// <summary>
        /// The same straight line as Linear, since Evaluate ignores tangents; Unity's curve eases
        /// in with flat ends.
        /// </summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) { return Linear(timeStart, valueStart, timeEnd, valueEnd); }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }
        /// <summary>
        /// A key at a time that already has one is added beside it, where Unity rejects it and
        /// returns -1.
        /// </summary>
        public int AddKey(float time, float value) { var l = new List<Keyframe>(keys) { new Keyframe(time, value) }; l.Sort((a, b) => a.time.CompareTo(b.time)); keys = l.ToArray(); return l.FindIndex(k => k.time == time); }
        // Piecewise linear between keys (the tangents are not kept).
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.LerpUnclamped(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }
}
