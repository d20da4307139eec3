// Stand-in for the Unity engine (Input and KeyCode): written for this project, not Unity's code.
//
// Host: the device state is set between frames and read by scripts during the frame:
//   Input.SetMousePosition(x, y)   pointer in screen pixels (origin bottom-left)
//   Input.SetMouseButton(b, down)  0 left, 1 right, 2 middle
//   Input.SetKey(KeyCode, down)
//   Input.AddText(text)            characters typed this frame (Input.inputString, focused input fields)
//   Input.SetScroll(dy)            wheel steps this frame (Input.mouseScrollDelta.y)
// GetKeyDown / GetKeyUp / GetMouseButtonDown / Up compare with the previous frame's state.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Device state written by the host is buffered in pending sets and fields. BeginFrame copies
    /// it into frame snapshots that scripts read, so every query within one frame sees the same
    /// values. The Down and Up checks compare this frame's keys with the previous frame's.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), prevKeys = new HashSet<KeyCode>(), frameKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedSinceLastFrame = new HashSet<KeyCode>();
        static Vector3 mouse, frameMouse;
        static string pendingText = "", frameText = "";
        static float pendingScroll, frameScroll;

        // ---- host side ----
        public static void SetMousePosition(float x, float y) => mouse = new Vector3(x, y, 0);
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) { keys.Add(key); pressedSinceLastFrame.Add(key); }
            else keys.Remove(key);
        }
        public static void AddText(string text) => pendingText += text;
        public static void SetScroll(float delta) => pendingScroll += delta;

        internal static void BeginFrame()
        {
            prevKeys.Clear();
            prevKeys.UnionWith(frameKeys);
            frameKeys.Clear();
            frameKeys.UnionWith(keys);
            // a key pressed and released between two frames still counts as held for one frame
            frameKeys.UnionWith(pressedSinceLastFrame);
            pressedSinceLastFrame.Clear();
            frameMouse = mouse;
            frameText = pendingText; pendingText = "";
            frameScroll = pendingScroll; pendingScroll = 0;
        }

        internal static void ResetDevice()
        {
            keys.Clear(); prevKeys.Clear(); frameKeys.Clear(); pressedSinceLastFrame.Clear();
            mouse = frameMouse = Vector3.zero;
            pendingText = frameText = ""; pendingScroll = frameScroll = 0;
        }

        // ---- script side ----
        public static Vector3 mousePosition => frameMouse;
        /// <summary>
        /// The horizontal part is always 0 in this stub, unlike Unity, which reports horizontal
        /// scrolling in x.
        /// </summary>
        public static Vector2 mouseScrollDelta => new Vector2(0, frameScroll);
        public static string inputString => frameText;

        public static bool GetKey(KeyCode key) => frameKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => frameKeys.Contains(key) && !prevKeys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !frameKeys.Contains(key) && prevKeys.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61,
        Greater = 62, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }
}
