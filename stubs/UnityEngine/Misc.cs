// Stand-in for smaller engine pieces: UnityEngine.Rendering (Volume, SortingGroup), UnityEngine.Assertions,
// the immediate-mode GUI values (GUI, GUILayout, GUIStyle, GUIContent) that scripts and inspectors pass around.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public partial class VolumeProfile : ScriptableObject { }
    public partial class Volume : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public VolumeProfile profile { get; set; }
        /// <summary>
        /// Both properties share one field here, while in Unity reading profile makes and returns
        /// an instance copy of sharedProfile, so edits through it don't change the shared asset.
        /// </summary>
        public VolumeProfile sharedProfile { get { return profile; } set { profile = value; } }
    }
    public sealed partial class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }
}

namespace UnityEngine.Assertions
{
    public partial class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(message + (userMessage == null ? "" : " " + userMessage)) { } }

    public static partial class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) throw new AssertionException("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (value is Object ? (Object)value != null : value != null) throw new AssertionException("Value was not Null", message); }
        public static void IsNotNull(object value, string message = null) { if (value is Object ? (Object)value == null : value == null) throw new AssertionException("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) throw new AssertionException("Values are not equal. Expected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (EqualityComparer<T>.Default.Equals(expected, actual)) throw new AssertionException("Values are equal. Expected: " + expected + " != " + actual, message); }
    }
}

namespace UnityEngine
{
    public partial class GUIContent
    {
        public static GUIContent none { get { return new GUIContent(""); } }
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; text = ""; }
        public string text { get; set; }
        public string tooltip { get; set; }
        public Texture image { get; set; }
    }

    public partial class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public partial class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public partial class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; richText = other.richText; alignment = other.alignment;
            // Only font size, style, wrapping, rich text, alignment, name and the normal state are
            // copied, so hover, active, margin, padding and the fixed sizes keep their defaults,
            // while Unity's copy constructor copies the whole style.
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            name = other.name;
        }
        /// <summary>
        /// Gives a fresh default style carrying only the name, while Unity looks the name up in the
        /// current GUI skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str }; }
        public static GUIStyle none { get { return new GUIStyle(); } }
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; }
        /// <summary>
        /// Estimates from the character count and font size, with 10 used when fontSize is lower,
        /// rather than measuring glyphs as Unity does: "abc" at fontSize 0 gives 3 × 10 × 0.6 = 18
        /// wide and 10 × 1.4 = 14 high.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) { return new Vector2((content.text ?? "").Length * Math.Max(fontSize, 10) * 0.6f, Math.Max(fontSize, 10) * 1.4f); }
    }

    public sealed partial class GUILayoutOption
    {
        internal readonly string kind; internal readonly object value;
        internal GUILayoutOption(string kind, object value) { this.kind = kind; this.value = value; }
    }

    /// <summary>Immediate-mode GUI state; the GUI calls draw nothing (GUI.Log records labels, buttons report unclicked).</summary>
    public static partial class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool changed { get; set; }
        public static bool enabled { get; set; } = true;
        public static readonly List<string> Log = new List<string>();
        public static void Label(Rect position, string text) { Log.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { Log.Add(text); }
        public static void Label(Rect position, GUIContent content) { Log.Add(content.text); }
        public static bool Button(Rect position, string text) { Log.Add(text); return false; }
        public static bool Button(Rect position, GUIContent content) { Log.Add(content.text); return false; }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { Log.Add(content.text); return false; }
    }

    public static partial class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Log.Add(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Log.Add(text); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { GUI.Log.Add(content.text); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUI.Log.Add(content.text); }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { GUI.Log.Add(text); return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Log.Add(text); return false; }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { GUI.Log.Add(content.text); return false; }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }
}

namespace UnityEngine
{
    /// <summary>A GPU compute program asset; kernels are looked up by name, nothing is dispatched on a GPU.</summary>
    public sealed partial class ComputeShader : Object
    {
        /// <summary>
        /// Every name gives kernel 0 here, while Unity throws ArgumentException for a kernel name
        /// the shader lacks.
        /// </summary>
        public int FindKernel(string name) { return 0; }
        public void SetInt(string name, int val) { }
        public void SetFloat(string name, float val) { }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public partial class ComputeBuffer : IDisposable
    {
        Array data;
        public ComputeBuffer(int count, int stride) { this.count = count; this.stride = stride; }
        public int count { get; private set; }
        public int stride { get; private set; }
        public void SetData(Array data) { this.data = (Array)data.Clone(); }
        public void GetData(Array data) { if (this.data != null) Array.Copy(this.data, data, Math.Min(data.Length, this.data.Length)); }
        /// <summary>
        /// Release and Dispose keep the stored data, so GetData still returns it, while a released
        /// Unity buffer can no longer be used.
        /// </summary>
        public void Release() { }
        public void Dispose() { }
    }

    public partial class GraphicsBuffer : IDisposable
    {
        public enum Target { Vertex = 1, Index = 2, Structured = 16, Raw = 32 }
        public GraphicsBuffer(Target target, int count, int stride) { this.target = target; this.count = count; this.stride = stride; }
        public Target target { get; private set; }
        public int count { get; private set; }
        public int stride { get; private set; }
        public void Release() { }
        public void Dispose() { }
    }
}

namespace UnityEngine.Animations
{
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
