// Stand-in for the renderer visibility that Unity's culling gives: a renderer is visible while its bounds reach into the main
// camera's view; each frame, behaviours with OnBecameVisible/OnBecameInvisible beside a renderer get them when that changes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    static class Visibility
    {
        static readonly Dictionary<Renderer, bool> seen = new Dictionary<Renderer, bool>();
        static bool hooked;

        /// <summary>
        /// Only Camera.main is used, and only the eight corners and the centre of the bounds are
        /// tested. Unity instead checks the whole bounds against every camera, the scene view
        /// included.
        /// </summary>
        internal static bool InView(Renderer r)
        {
            var cam = Camera.main;
            if (cam == null) return false;
            var b = r.bounds;
            for (int i = 0; i < 9; i++)
            {
                var p = i == 8 ? b.center : new Vector3(i % 2 == 0 ? b.min.x : b.max.x, i / 2 % 2 == 0 ? b.min.y : b.max.y, i / 4 == 0 ? b.min.z : b.max.z);
                var v = cam.WorldToViewportPoint(p);
                if (v.z >= cam.nearClipPlane && v.z <= cam.farClipPlane && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1) return true;
            }
            return false;
        }

        internal static void Hook()
        {
            if (!hooked) { hooked = true; Player.LateTick += Check; }
        }

        static void Check()
        {
            foreach (var go in Player.behs.Where(b => !b.destroyed && Player.FindMethod(b.GetType(), "OnBecameVisible", 0) != null).Select(b => b.go).Distinct().ToArray())
            {
                var r = go.GetComponent<Renderer>();
                if (r == null) continue;
                bool now = r.isVisible;
                if (seen.TryGetValue(r, out var was) && was == now) continue;
                seen[r] = now;
                if (now || was) go.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
            }
            foreach (var r in seen.Keys.Where(r => r == null).ToArray()) seen.Remove(r);
        }
    }
}
