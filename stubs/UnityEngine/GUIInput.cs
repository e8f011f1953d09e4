// Stand-in for Unity's immediate-mode GUI on screen: OnGUI is not run each frame; the host's gui command
// runs the OnGUI of every active behaviour once, either to tap it (the GUI.Button under the tap answers
// true) or to read what it draws (the texts of its labels, boxes and buttons).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUIInput
    {
        static Vector2? tap;
        static List<string> drawn;

        /// <summary>Taps the GUI at x, y (pixels from the top left); false when no button took it.</summary>
        public static bool Tap(float x, float y)
        {
            tap = new Vector2(x, y);
            RunOnGUI(() => tap == null);
            bool taken = tap == null;
            tap = null;
            return taken;
        }

        /// <summary>The texts that the GUI draws now, in drawing order.</summary>
        public static List<string> Draw()
        {
            drawn = new List<string>();
            RunOnGUI(() => false);
            var texts = drawn;
            drawn = null;
            return texts;
        }

        static void RunOnGUI(Func<bool> done)
        {
            foreach (var b in Player.behs.ToArray())
            {
                if (done()) break;
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                var onGui = Player.FindMethod(b.GetType(), "OnGUI", 0);
                if (onGui != null) Player.Call(b, onGui, null);
            }
        }

        internal static void Drawn(string text) => drawn?.Add(text);

        /// <summary>GUI.Button: true once for the button under the tap.</summary>
        internal static bool Press(Rect position)
        {
            if (tap == null || !position.Contains(tap.Value)) return false;
            tap = null;
            return true;
        }
    }
}
