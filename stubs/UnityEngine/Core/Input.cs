// Stand-in for the Unity engine (UnityEngine): Input as a stand-in device. A host or a test sets keys,
// buttons, axes and the mouse position (SetKey, SetButton, SetAxis, SetMousePosition); the player loop
// takes them in at the start of the next frame, and the Down/Up flags of a change hold for that frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // Held state of keys (by KeyCode) and buttons (by name), as set and as seen this frame.
        sealed class Switches<TKey>
        {
            readonly HashSet<TKey> m_set = new HashSet<TKey>();
            readonly HashSet<TKey> m_pressed = new HashSet<TKey>();
            readonly HashSet<TKey> m_released = new HashSet<TKey>();
            readonly HashSet<TKey> m_held = new HashSet<TKey>();
            readonly HashSet<TKey> m_down = new HashSet<TKey>();
            readonly HashSet<TKey> m_up = new HashSet<TKey>();

            public void Set(TKey key, bool held)
            {
                if (held && m_set.Add(key)) m_pressed.Add(key);
                if (!held && m_set.Remove(key)) m_released.Add(key);
            }

            public void BeginFrame()
            {
                m_held.Clear();
                m_held.UnionWith(m_set);
                m_down.Clear();
                m_down.UnionWith(m_pressed);
                m_up.Clear();
                m_up.UnionWith(m_released);
                m_pressed.Clear();
                m_released.Clear();
            }

            public bool Held(TKey key) { return m_held.Contains(key); }
            public bool Down(TKey key) { return m_down.Contains(key); }
            public bool Up(TKey key) { return m_up.Contains(key); }
            public bool Any { get { return m_held.Count > 0; } }

            public void Clear()
            {
                m_set.Clear(); m_pressed.Clear(); m_released.Clear();
                m_held.Clear(); m_down.Clear(); m_up.Clear();
            }
        }

        static readonly Switches<KeyCode> s_keys = new Switches<KeyCode>();
        static readonly Switches<string> s_buttons = new Switches<string>();
        static readonly Dictionary<string, float> s_axesSet = new Dictionary<string, float>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static Vector3 s_mouseSet, s_mouse;

        // The device.
        public static void SetKey(KeyCode key, bool held) { s_keys.Set(key, held); }
        public static void SetButton(string buttonName, bool held) { s_buttons.Set(buttonName, held); }
        public static void SetAxis(string axisName, float value) { s_axesSet[axisName] = value; }
        public static void SetMousePosition(Vector3 position) { s_mouseSet = position; }

        internal static void BeginFrame()
        {
            s_keys.BeginFrame();
            s_buttons.BeginFrame();
            s_axes.Clear();
            foreach (KeyValuePair<string, float> axis in s_axesSet) s_axes[axis.Key] = axis.Value;
            s_mouse = s_mouseSet;
        }

        internal static void Clear()
        {
            s_keys.Clear();
            s_buttons.Clear();
            s_axesSet.Clear();
            s_axes.Clear();
            s_mouseSet = s_mouse = new Vector3(0f, 0f, 0f);
        }

        public static bool GetKey(KeyCode key) { return s_keys.Held(key); }
        public static bool GetKeyDown(KeyCode key) { return s_keys.Down(key); }
        public static bool GetKeyUp(KeyCode key) { return s_keys.Up(key); }
        public static bool GetKeyDown(string name) { return s_keys.Down(KeyOfName(name)); }

        /// <summary>
        /// A button name that was never set gives false here, unlike Unity, which throws an
        /// ArgumentException for a button not set up in the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) { return s_buttons.Held(buttonName); }
        public static bool GetButtonDown(string buttonName) { return s_buttons.Down(buttonName); }
        public static bool GetButtonUp(string buttonName) { return s_buttons.Up(buttonName); }

        // A button and an axis of one name are one input entry: a held button gives 1 where the axis is 0.
        public static float GetAxis(string axisName)
        {
            // The value set is returned at once, with none of Unity's smoothing, and an unknown
            // axis name gives 0 here, where Unity throws an ArgumentException.
            float v = s_axes.TryGetValue(axisName, out float set) ? set : 0f;
            return v == 0f && s_buttons.Held(axisName) ? 1f : v;
        }

        /// <summary>
        /// Unity's GetAxisRaw skips the smoothing of GetAxis; here GetAxis has none, so both give
        /// the same value.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static bool GetMouseButton(int button) { return s_keys.Held(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return s_keys.Down(KeyCode.Mouse0 + button); }

        public static Vector3 mousePosition { get { return s_mouse; } }

        public static bool anyKey { get { return s_keys.Any || s_buttons.Any; } }

        // Unity's key names: "a", "1", "[1]" (keypad), "up", "space", "return", "f1", "left shift"...
        static KeyCode KeyOfName(string name)
        {
            string n = name.ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9') return KeyCode.Keypad0 + (n[1] - '0');
            switch (n) {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "scroll lock": return KeyCode.ScrollLock;
            }
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) {
                if (key.ToString().ToLowerInvariant() == n) return key;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    /// <summary>
    /// Holds fewer members than Unity's KeyCode.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
        Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289,
        F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }
}
