// Stand-in for the engine's old input manager (UnityEngine.Input): state that the caller sets.
// Host side: Input.SetKey(KeyCode, bool), Input.SetButton(name, bool), Input.SetAxis(name, value),
// Input.SetMouseButton(button, bool), Input.mousePosition = ...; a press or release shows in GetKeyDown/GetKeyUp
// (GetButtonDown/Up, GetMouseButtonDown/Up) until the end of the next frame step.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static partial class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touchList = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }
        public static string inputString { get; set; } = "";
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return touchList.Count; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        public static Touch[] touches { get { return touchList.ToArray(); } }

        // Host side
        public static void SetKey(KeyCode key, bool pressed) { Set("key:" + key, pressed); }
        public static void SetButton(string buttonName, bool pressed) { Set("button:" + buttonName, pressed); }
        public static void SetMouseButton(int button, bool pressed) { Set("mouse:" + button, pressed); Set("key:" + (KeyCode)((int)KeyCode.Mouse0 + button), pressed); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetTouches(params Touch[] list) { touchList.Clear(); touchList.AddRange(list); }

        static void Set(string id, bool pressed)
        {
            if (pressed && held.Add(id)) down.Add(id);
            if (!pressed && held.Remove(id)) up.Add(id);
        }

        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void ResetState() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); touchList.Clear(); mousePosition = Vector3.zero; inputString = ""; }

        public static bool GetKey(KeyCode key) { return held.Contains("key:" + key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains("key:" + key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains("key:" + key); }
        public static bool GetKey(string name) { return GetKey(KeyName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyName(name)); }
        /// <summary>
        /// An undefined button name just reads false here (likewise GetButtonDown and GetButtonUp),
        /// unlike Unity, which throws an ArgumentException for a button that is not set up.
        /// </summary>
        public static bool GetButton(string buttonName) { return held.Contains("button:" + buttonName); }
        public static bool GetButtonDown(string buttonName) { return down.Contains("button:" + buttonName); }
        public static bool GetButtonUp(string buttonName) { return up.Contains("button:" + buttonName); }
        public static bool GetMouseButton(int button) { return held.Contains("mouse:" + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains("mouse:" + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains("mouse:" + button); }
        /// <summary>
        /// An axis that was never set reads 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis that is not set up; the value comes back exactly as SetAxis stored it, with
        /// no smoothing.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        /// <summary>
        /// Gives the same value as GetAxis because that value is already unsmoothed; in Unity,
        /// GetAxis smooths keyboard input and GetAxisRaw does not.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        static KeyCode KeyName(string name)
        {
            KeyCode k;
            if (name.Length == 1 && char.IsLetter(name[0])) name = name.ToUpperInvariant();
            if (name.Length == 1 && char.IsDigit(name[0])) name = "Alpha" + name;
            if (name == "space") name = "Space";
            // A name that matches no KeyCode member gives KeyCode.None, so the lookups read false,
            // unlike Unity, which throws an ArgumentException for an unknown key name; only single
            // letters, single digits ("1" becomes Alpha1) and member names with spaces removed
            // (case ignored) are understood here.
            return System.Enum.TryParse(name.Replace(" ", ""), true, out k) ? k : KeyCode.None;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }
}
