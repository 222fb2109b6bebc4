// Stand-in of Unity: Input (a desktop without touch or compass; GPS only through LocationService.SetFix), KeyCode, Touch, LocationService, Compass.
// Stand-in only: Input.SetKey, Input.SetMouseButton, Input.SetMousePosition, Input.SetTouches, Input.SetInputString
// let the player and tests simulate input; a key/button pressed this way reads as "Down" for one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44,
        Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        LeftCommand = 310, LeftApple = 310, RightCommand = 309, RightApple = 309, LeftWindows = 311, RightWindows = 312, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float radius { get; set; }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude { get; set; }
        public float longitude { get; set; }
        public float altitude { get; set; }
        public float horizontalAccuracy { get; set; }
        public float verticalAccuracy { get; set; }
        public double timestamp { get; set; }
    }

    // No location hardware until the stand-in-only SetFix gives a position: then the service runs with it.
    public class LocationService
    {
        /// <summary>
        /// This is true here only between SetFix and Stop, while Unity's isEnabledByUser reports
        /// the user's location permission setting instead.
        /// </summary>
        public bool isEnabledByUser => status == LocationServiceStatus.Running;
        public LocationServiceStatus status { get; private set; } = LocationServiceStatus.Stopped;
        public LocationInfo lastData { get; private set; }
        public void SetFix(float latitude, float longitude)
        {
            lastData = new LocationInfo { latitude = latitude, longitude = longitude, horizontalAccuracy = 5, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0 };
            status = LocationServiceStatus.Running;
        }
        /// <summary>
        /// Start does nothing in this stub, so status stays Stopped until SetFix. Unity's Start
        /// begins location updates and sets status to Initializing.
        /// </summary>
        public void Start() { }
        public void Start(float desiredAccuracyInMeters) { }
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) { }
        public void Stop() => status = LocationServiceStatus.Stopped;
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float trueHeading => 0f;
        public float magneticHeading => 0f;
        public float headingAccuracy => -1f;
        public Vector3 rawVector => Vector3.zero;
        public double timestamp => 0;
    }

    public static class Input
    {
        // A pressed/released key reads Down/Up during one frame: the frame of the change or, if nobody asked then, the next one.
        sealed class Btn { public bool held; public int changedFrame; public int latchedFrame = -1; public bool wasDown; }
        static readonly Dictionary<int, Btn> s_Buttons = new Dictionary<int, Btn>();
        static Touch[] s_Touches = Array.Empty<Touch>();
        static string s_InputString = "";
        static int s_InputStringFrame = -1;

        public static LocationService location { get; } = new LocationService();
        public static Compass compass { get; } = new Compass();
        public static Vector3 acceleration => Vector3.zero;
        public static bool touchSupported => false;
        public static bool mousePresent => true;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool backButtonLeavesApp { get; set; }
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// This keeps its last set value across frames, while Unity's reports only the current
        /// frame's scrolling.
        /// </summary>
        public static Vector2 mouseScrollDelta { get; private set; }
        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static Touch GetTouch(int index) => index >= 0 && index < s_Touches.Length ? s_Touches[index] : throw new ArgumentException("Index out of bounds.");
        public static string inputString => s_InputStringFrame == Time.frameCount ? s_InputString : "";

        static Btn B(int code) { lock (s_Buttons) { if (!s_Buttons.TryGetValue(code, out var b)) s_Buttons[code] = b = new Btn(); return b; } }
        static bool Edge(int code, bool down)
        {
            Btn b; lock (s_Buttons) if (!s_Buttons.TryGetValue(code, out b)) return false;
            if (b.wasDown != down) return false;
            int f = Time.frameCount;
            if (b.latchedFrame < 0 && f <= b.changedFrame + 1) b.latchedFrame = f;
            return b.latchedFrame == f;
        }
        static bool Held(int code) { lock (s_Buttons) return s_Buttons.TryGetValue(code, out var b) && b.held; }

        public static bool GetKey(KeyCode key) => Held((int)key);
        public static bool GetKeyDown(KeyCode key) => Edge((int)key, true);
        public static bool GetKeyUp(KeyCode key) => Edge((int)key, false);
        /// <summary>
        /// The string overloads parse KeyCode names case-insensitively and return false for an
        /// unknown name. Unity expects names such as "left shift" and throws ArgumentException for
        /// a name it does not know.
        /// </summary>
        public static bool GetKey(string name) => Enum.TryParse<KeyCode>(name, true, out var k) && GetKey(k);
        public static bool GetKeyDown(string name) => Enum.TryParse<KeyCode>(name, true, out var k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => Enum.TryParse<KeyCode>(name, true, out var k) && GetKeyUp(k);
        public static bool GetMouseButton(int button) => Held((int)KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => Edge((int)KeyCode.Mouse0 + button, true);
        public static bool GetMouseButtonUp(int button) => Edge((int)KeyCode.Mouse0 + button, false);
        public static bool anyKey { get { lock (s_Buttons) foreach (var b in s_Buttons.Values) if (b.held) return true; return false; } }
        public static bool anyKeyDown { get { int[] codes; lock (s_Buttons) codes = new List<int>(s_Buttons.Keys).ToArray(); foreach (var c in codes) if (Edge(c, true)) return true; return false; } }
        /// <summary>
        /// The axis and button methods here ignore their name and always return 0 or false. Unity
        /// reads the axes and buttons set up in the Input Manager and throws ArgumentException for
        /// a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static void ResetInputAxes() { lock (s_Buttons) s_Buttons.Clear(); }

        /// <summary>Stand-in only: press (true) or release (false) a key.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            var b = B((int)key);
            if (b.held == down) return;
            b.held = down; b.wasDown = down; b.changedFrame = Time.frameCount; b.latchedFrame = -1;
        }
        /// <summary>Stand-in only: press or release mouse button 0/1/2.</summary>
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        /// <summary>Stand-in only: move the mouse pointer (screen pixels, origin bottom-left).</summary>
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        /// <summary>Stand-in only: set the scroll wheel delta.</summary>
        public static void SetMouseScrollDelta(Vector2 delta) => mouseScrollDelta = delta;
        /// <summary>Stand-in only: set the touches of the current frame (none by default).</summary>
        public static void SetTouches(params Touch[] touches) => s_Touches = touches ?? Array.Empty<Touch>();
        /// <summary>Stand-in only: characters typed in the current frame.</summary>
        public static void SetInputString(string s) { s_InputString = s ?? ""; s_InputStringFrame = Time.frameCount; }
    }
}
