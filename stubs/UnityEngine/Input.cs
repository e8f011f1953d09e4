// Stand-in for UnityEngine.Input: keys and one finger, fed by the host through Player.KeyDown/SetTouch.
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
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static bool pendingTouch;
        internal static Vector2 pendingTouchPos;
        static bool touchHeld;
        static Touch[] current = new Touch[0];

        /// <summary>
        /// The host can set this here. Unity's property is read-only and reports the device's
        /// actual orientation.
        /// </summary>
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];

        internal static void NextFrame()
        {
            down = new HashSet<KeyCode>(pendingKeys);
            pendingKeys.Clear();
            if (!pendingTouch && !touchHeld) current = new Touch[0];
            else
            {
                var last = current.Length > 0 ? current[0].position : pendingTouchPos;
                var phase = !touchHeld ? TouchPhase.Began : !pendingTouch ? TouchPhase.Ended : last != pendingTouchPos ? TouchPhase.Moved : TouchPhase.Stationary;
                current = new[] { new Touch { fingerId = 0, position = pendingTouchPos, deltaPosition = pendingTouchPos - last, phase = phase } };
            }
            touchHeld = pendingTouch;
        }

        internal static void Reset()
        {
            pendingKeys.Clear(); down.Clear();
            pendingTouch = touchHeld = false;
            current = new Touch[0];
        }
    }
}
