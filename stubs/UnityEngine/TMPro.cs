// Stand-in for the TextMesh Pro text components (TMPro): text, colour and style kept; no glyphs are laid out.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Justified = 520, Midline = 4610, Baseline = 2050 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public partial class TMP_FontAsset : ScriptableObject { }

    public partial class TMP_TextInfo
    {
        public int characterCount { get; set; }
        public int lineCount { get; set; }
        public int wordCount { get; set; }
    }

    public partial class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get { return value; } set { this.value = value ?? ""; } }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color outlineColor { get; set; } = Color.black;
        public float outlineWidth { get; set; }
        public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleWords { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        /// <summary>
        /// Counts come from the raw string, rich-text tags included, unlike TMP, which counts
        /// laid-out characters; empty text still counts as one line.
        /// </summary>
        public TMP_TextInfo textInfo { get { var t = text; return new TMP_TextInfo { characterCount = t.Length, lineCount = t.Split('\n').Length, wordCount = t.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length }; } }
        /// <summary>
        /// A rough guess of half the font size per character, tags included, since no glyphs are
        /// measured.
        /// </summary>
        public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
        public float preferredHeight { get { return textInfo.lineCount * fontSize; } }
        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, float arg0) { text = Format(sourceText, arg0); }
        public void SetText(string sourceText, float arg0, float arg1) { text = Format(sourceText, arg0, arg1); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = Format(sourceText, arg0, arg1, arg2); }
        // The {0}, {1:2} placeholders: index and decimal places.
        static string Format(string s, params float[] args)
        {
            return System.Text.RegularExpressions.Regex.Replace(s, @"\{(\d)(?::(\d))?\}", m =>
            {
                float v = args[int.Parse(m.Groups[1].Value)];
                return m.Groups[2].Success ? v.ToString("F" + m.Groups[2].Value) : v.ToString("0.##");
            });
        }
        /// <summary>
        /// Strips anything between angle brackets, even text that TMP would show because it is not
        /// a valid tag.
        /// </summary>
        public string GetParsedText() { return System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", ""); }
        public void ForceMeshUpdate() { }
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { }
    }

    public partial class TextMeshPro : TMP_Text { public Renderer renderer { get { return GetComponent<Renderer>(); } } public int sortingOrder { get; set; } }
    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_InputField : Selectable
    {
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class SelectionEvent : UnityEvent<string> { }
        string t = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        /// <summary>
        /// characterLimit is not applied here, where TMP cuts longer text down to the limit.
        /// </summary>
        public string text { get { return t; } set { var v = value ?? ""; if (v == t) return; t = v; if (textComponent != null) textComponent.text = v; onValueChanged.Invoke(t); } }
        public int characterLimit { get; set; }
        public bool isFocused { get; set; }
        public void SetTextWithoutNotify(string input) { t = input ?? ""; }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField() { isFocused = false; onEndEdit.Invoke(t); }
    }

    public partial class TMP_Dropdown : Selectable
    {
        [Serializable] public partial class DropdownEvent : UnityEvent<int> { }
        [Serializable]
        public partial class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        int selected;
        public System.Collections.Generic.List<OptionData> options { get; set; } = new System.Collections.Generic.List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public int value
        {
            get { return selected; }
            set { int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); if (v == selected) return; selected = v; RefreshShownValue(); onValueChanged.Invoke(v); }
        }
        public void SetValueWithoutNotify(int input) { selected = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1); RefreshShownValue(); }
        public void AddOptions(System.Collections.Generic.List<string> list) { foreach (var s in list) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); selected = 0; RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = options.Count > 0 ? options[selected].text : ""; }
    }
}
