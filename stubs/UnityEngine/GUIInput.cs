// Stand-in for a tap on Unity's immediate-mode GUI: OnGUI is not run each frame; the host's tap runs
// the OnGUI of every active behaviour once, and the GUI.Button under the tap answers true.

namespace UnityEngine
{
    public static class GUIInput
    {
        static Vector2? tap;

        /// <summary>Taps the GUI at x, y (pixels from the top left); false when no button took it.</summary>
        public static bool Tap(float x, float y)
        {
            tap = new Vector2(x, y);
            foreach (var b in Player.behs.ToArray())
            {
                if (tap == null) break;
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                var onGui = Player.FindMethod(b.GetType(), "OnGUI", 0);
                if (onGui != null) Player.Call(b, onGui, null);
            }
            bool taken = tap == null;
            tap = null;
            return taken;
        }

        /// <summary>GUI.Button: true once for the button under the tap.</summary>
        internal static bool Press(Rect position)
        {
            if (tap == null || !position.Contains(tap.Value)) return false;
            tap = null;
            return true;
        }
    }
}
