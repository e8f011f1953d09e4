// Stand-in for UnityEngine.Input: keys, mouse and one finger, fed by the host through Player.KeyDown/SetMouse/SetTouch.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, rawPosition, deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
        public TouchType type;
        public float pressure;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static bool pendingMouse, pendingTouch;
        internal static Vector2 pendingTouchPos;
        static bool mouseHeld, mouseDown, mouseUp, touchHeld;
        static Touch[] current = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported => true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool backButtonLeavesApp { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
        public static Vector3 acceleration { get; set; } = new Vector3(0, -1, 0);

        public static bool GetKey(KeyCode key) => down.Contains(key) || key == KeyCode.Mouse0 && mouseHeld;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key) || key == KeyCode.Mouse0 && mouseDown;
        public static bool GetKeyUp(KeyCode key) => up.Contains(key) || key == KeyCode.Mouse0 && mouseUp;
        public static bool anyKey => down.Count > 0 || mouseHeld;
        public static bool anyKeyDown => down.Count > 0 || mouseDown;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static float GetAxis(string axisName) => 0;
        public static float GetAxisRaw(string axisName) => 0;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static int touchCount => current.Length;
        public static Touch[] touches => (Touch[])current.Clone();
        public static Touch GetTouch(int index) => current[index];

        internal static void NextFrame()
        {
            up = down;
            down = new HashSet<KeyCode>(pendingKeys);
            pendingKeys.Clear();
            mouseDown = pendingMouse && !mouseHeld;
            mouseUp = !pendingMouse && mouseHeld;
            mouseHeld = pendingMouse;
            if (!pendingTouch && !touchHeld) current = new Touch[0];
            else
            {
                var last = current.Length > 0 ? current[0].position : pendingTouchPos;
                var phase = !touchHeld ? TouchPhase.Began : !pendingTouch ? TouchPhase.Ended : last != pendingTouchPos ? TouchPhase.Moved : TouchPhase.Stationary;
                current = new[] { new Touch { fingerId = 0, position = pendingTouchPos, rawPosition = pendingTouchPos, deltaPosition = pendingTouchPos - last, deltaTime = Time.unscaledDeltaTime, tapCount = 1, phase = phase, pressure = 1 } };
            }
            touchHeld = pendingTouch;
        }

        internal static void Reset()
        {
            pendingKeys.Clear(); down.Clear(); up.Clear();
            pendingMouse = pendingTouch = mouseHeld = mouseDown = mouseUp = touchHeld = false;
            current = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }
}
