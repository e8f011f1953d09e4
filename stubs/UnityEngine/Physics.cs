// Stand-in for UnityEngine's physics, plain: colliders are world-space boxes, no dynamics.
// Each fixed step sends OnTriggerEnter/Stay/Exit for overlapping pairs where one collider is a trigger and one has a Rigidbody
// (on itself or a parent), as Unity does; Raycast and OverlapBox query the enabled colliders of active objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
        static Collider() => Physics.Hook();

        public Bounds bounds => transform.TransformBounds(LocalBounds);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static bool queriesHitTriggers = true;

        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static bool hooked;

        internal static void Hook()
        {
            if (!hooked) { hooked = true; Player.FixedTick += Step; }
        }
        static IEnumerable<Collider> Live() => Player.AllObjects().SelectMany(g => g.comps.OfType<Collider>()).Where(c => c.Live);

        static bool Passes(Collider c, int layerMask, QueryTriggerInteraction q) =>
            (layerMask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);

        // ---- raycasts ----
        /// <summary>Distance along the ray to the box (slab test), or -1 if it misses within maxDistance.</summary>
        static float Hit(Bounds b, Vector3 origin, Vector3 dir, float maxDistance)
        {
            // tmin starts at 0, so a ray that starts inside a box hits it at distance 0; Unity's
            // raycasts do not detect a collider that contains the ray's origin.
            float tmin = 0, tmax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (origin[i] < b.min[i] || origin[i] > b.max[i]) return -1;
                    continue;
                }
                float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) tmin = t1;
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            return tmin;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Live().Where(c => Passes(c, layerMask, queryTriggerInteraction)).ToArray())
            {
                float d = Hit(c.bounds, origin, dir, maxDistance);
                if (d >= 0) hits.Add(new RaycastHit { collider = c, distance = d, point = origin + dir * d });
            }
            // Hits come back sorted nearest first; Unity's RaycastAll gives them in no fixed
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = all.FirstOrDefault();
            return all.Length > 0;
        }

        // ---- overlaps ----
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // A rotated box counts by the world box around it; a zero quaternion (new Quaternion()) is taken as no rotation.
            var q = orientation.w == 0 && orientation.x == 0 && orientation.y == 0 && orientation.z == 0 ? Quaternion.identity : orientation;
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + q * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            return Live().Where(c => Passes(c, layerMask, queryTriggerInteraction) && c.bounds.Intersects(box)).ToArray();
        }

        // ---- triggers ----
        static void Send(Collider to, string message, Collider other)
        {
            to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>One fixed step: pairs that began, go on and ended overlapping. A collider that is disabled, deactivated or destroyed
        /// while overlapping leaves without OnTriggerExit, as in Unity.</summary>
        static void Step()
        {
            var all = Live().Select(c => (c, b: c.bounds, body: c.attachedRigidbody)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in all.Where(x => x.body != null).ToArray())
                foreach (var b in all)
                {
                    if (a.body == b.body || !a.c.isTrigger && !b.c.isTrigger || !a.b.Intersects(b.b)) continue;
                    now.Add(a.c.GetInstanceID() < b.c.GetInstanceID() ? (a.c, b.c) : (b.c, a.c));
                }
            foreach (var p in touching.ToArray())
                if (!now.Contains(p))
                {
                    touching.Remove(p);
                    if (p.Item1.Live && p.Item2.Live) { Send(p.Item1, "OnTriggerExit", p.Item2); Send(p.Item2, "OnTriggerExit", p.Item1); }
                }
            foreach (var p in now)
            {
                if (!p.Item1.Live || !p.Item2.Live) continue;
                string message = touching.Add(p) ? "OnTriggerEnter" : "OnTriggerStay";
                Send(p.Item1, message, p.Item2);
                if (p.Item2.Live && p.Item1.Live) Send(p.Item2, message, p.Item1);
            }
        }
    }
}
