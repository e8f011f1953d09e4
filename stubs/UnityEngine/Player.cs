// Stand-in for the Unity player loop: frame driver, lifecycle messages, coroutine/invoke scheduling, destroys, input feed (driven by the host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        public const float FrameStep = 1f / 30f;
        public static event Action LateTick;
        public static event Action FixedTick;
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Behaviour> behs = new List<Behaviour>();
        internal static readonly List<Coroutine> cos = new List<Coroutine>();
        internal static readonly List<Inv> invokes = new List<Inv>();
        static readonly List<Object> destroys = new List<Object>();
        internal static int suspend, fixedCount, phase; // phase: 0 idle/update, 2 end of frame, 3 fixed
        internal static bool inFrame;
        static bool quitDone;

        internal sealed class Inv { public MonoBehaviour owner; public string name; public double due; public float rate; public int frame; }

        internal sealed class Msgs
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
            static readonly Dictionary<Type, Msgs> cache = new Dictionary<Type, Msgs>();
            public static Msgs For(Type t)
            {
                if (cache.TryGetValue(t, out var m)) return m;
                return cache[t] = new Msgs
                {
                    Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
                    Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0), FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                    OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0),
                };
            }
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        /// <summary>A message method by name on any access level, most derived first; argc -1 takes 0 or 1 parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var found)) return found;
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && (argc < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argc));
                if (found != null) break;
            }
            return methods[(type, name, argc)] = found;
        }

        internal static void Call(Object target, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(target, args) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
        }

        /// <summary>Calls each handler of an event; an exception is logged, as Unity does, and the rest still run.</summary>
        internal static void Safe(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList())
                try { h.DynamicInvoke(args); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        // ---------------- setup ----------------
        public static void Configure(string dataFolder, RuntimePlatform platform, bool isEditor)
        {
            foreach (var g in all.ToArray())
                if (!g.destroyed && g.transform.parentT is null && !g.asset) DestroyNow(g);
            all.RemoveAll(g => g.destroyed || !g.transform.root.gameObject.asset);
            behs.RemoveAll(b => b.destroyed || !b.transform.root.gameObject.asset);
            cos.Clear(); invokes.Clear(); destroys.Clear(); AudioSource.sources.Clear();
            suspend = 0; inFrame = false; phase = 0; fixedCount = 0; QuitRequested = false; quitDone = false;
            SceneManager.Reset(); Time.Reset(); Input.Reset(); Resources.ResetCache();
            var root = Path.GetFullPath(dataFolder);
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "persistent")).FullName;
            Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
            Application.platform = platform;
            Application.isEditor = isEditor;
            PlayerPrefs.Load(Path.Combine(root, "PlayerPrefs.json"));
        }

        public static IEnumerable<GameObject> AllObjects() => all.Where(g => !g.destroyed && !g.transform.root.gameObject.asset).ToArray();

        // ---------------- frames ----------------
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static void RunSeconds(float s) => RunFrames((int)Math.Ceiling(s / FrameStep - 1e-4));

        public static void Frame()
        {
            inFrame = true;
            try
            {
                Time.Advance();
                Input.NextFrame();
                RunStarts();
                int steps = 0;
                // Catch-up is limited to eight fixed steps a frame: when a ninth is still due,
                // steps++ reaches 9 and the leftover fixed time is dropped below; Unity bounds
                // catch-up through Time.maximumDeltaTime, not a step count.
                while (Time.fixedD + Time.fixedDeltaTime <= Time.timeD + 1e-6 && steps++ < 8)
                {
                    Time.fixedD += Time.fixedDeltaTime;
                    fixedCount++;
                    float dt = Time.deltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    phase = 3;
                    Broadcast(m => m.FixedUpdate);
                    Safe(FixedTick);
                    Resume(3);
                    phase = 0;
                    Time.deltaTime = dt;
                }
                if (steps > 8) Time.fixedD = Time.timeD;
                Broadcast(m => m.Update);
                foreach (var s in AudioSource.sources.ToArray()) if (s.isActiveAndEnabled) s.Tick(Time.unscaledDeltaTime);
                RunInvokes();
                Resume(0);
                Broadcast(m => m.LateUpdate);
                Safe(LateTick);
                phase = 2;
                Resume(2);
                phase = 0;
                // Scheduled destroys run after the end-of-frame coroutines, so those still find
                // objects destroyed earlier in the frame alive; Unity carries out delayed destroys
                // before rendering, ahead of WaitForEndOfFrame.
                RunDestroys();
                SceneManager.ProcessPending();
                if (QuitRequested && !quitDone)
                {
                    quitDone = true;
                    SendToAll("OnApplicationQuit", null);
                    PlayerPrefs.Save();
                }
                all.RemoveAll(g => g.destroyed);
                behs.RemoveAll(b => b.destroyed);
            }
            finally { inFrame = false; phase = 0; }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var pending = behs.Where(b => !b.started && b.lifeEnabled && !b.destroyed && !b.dying).ToList();
                if (pending.Count == 0) return;
                foreach (var b in pending)
                {
                    if (b.started || !b.lifeEnabled || b.destroyed) continue;
                    b.started = true;
                    if (b.msgs.Start != null) Call(b, b.msgs.Start, null);
                }
            }
        }

        static void Broadcast(Func<Msgs, MethodInfo> pick)
        {
            foreach (var b in behs.ToArray())
            {
                var m = pick(b.msgs);
                if (m != null && b.started && b.lifeEnabled && !b.destroyed && !b.dying) Call(b, m, null);
            }
        }

        /// <summary>Sends a message (found by name) to every awake behaviour of every active object.</summary>
        internal static void SendToAll(string message, object arg)
        {
            foreach (var b in behs.ToArray())
            {
                if (b.destroyed || !b.awoken || !b.go.activeInHierarchy) continue;
                var m = FindMethod(b.GetType(), message, arg == null ? 0 : 1);
                if (m != null) Call(b, m, arg == null ? null : new[] { arg });
            }
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationFocus and OnApplicationPause.</summary>
        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationFocus", !paused);
            SendToAll("OnApplicationPause", paused);
        }

        // ---------------- lifecycle ----------------
        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.comps.Add(c);
            if (c is Behaviour b) { b.msgs = Msgs.For(c.GetType()); behs.Add(b); }
            if (c is AudioSource s) AudioSource.sources.Add(s);
        }

        internal static void Activate(Behaviour b)
        {
            if (suspend > 0 || b.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b.msgs.Awake != null) Call(b, b.msgs.Awake, null);
                if (b.destroyed || !b.go.activeInHierarchy) return;
            }
            if (b.en && !b.lifeEnabled)
            {
                b.lifeEnabled = true;
                if (b.msgs.OnEnable != null) Call(b, b.msgs.OnEnable, null);
            }
        }

        static void Deactivate(Behaviour b, bool stopCoroutines)
        {
            if (b.lifeEnabled)
            {
                b.lifeEnabled = false;
                if (b.msgs.OnDisable != null) Call(b, b.msgs.OnDisable, null);
            }
            if (stopCoroutines) StopAll(b);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.go == null || !b.go.activeInHierarchy) return;
            if (b.en) Activate(b); else Deactivate(b, false);
        }

        /// <summary>A hierarchy became active (Awake first time, OnEnable) or inactive (OnDisable, coroutines stop).</summary>
        internal static void Propagate(GameObject g, bool on)
        {
            if (on && suspend > 0) return;
            foreach (var c in g.comps.ToArray())
            {
                if (on != g.activeInHierarchy) return;
                if (c is Behaviour b && !b.destroyed) { if (on) Activate(b); else Deactivate(b, true); }
            }
            foreach (var k in g.transform.kids.ToArray())
                if (k.gameObject.activeSelfF && !k.destroyed && on == k.gameObject.activeInHierarchy) Propagate(k.gameObject, on);
        }

        /// <summary>After a scene builder: Awake for every new object, then OnEnable, in creation order.</summary>
        internal static void Settle()
        {
            // Every Awake runs before any OnEnable; Unity calls OnEnable on each script right
            // after its own Awake, before moving to the next script.
            foreach (var b in behs.ToArray())
                if (!b.destroyed && !b.awoken && b.go.activeInHierarchy)
                {
                    b.awoken = true;
                    if (b.msgs.Awake != null) Call(b, b.msgs.Awake, null);
                }
            foreach (var b in behs.ToArray())
                if (!b.destroyed && b.awoken && b.en && !b.lifeEnabled && b.go.activeInHierarchy)
                {
                    b.lifeEnabled = true;
                    if (b.msgs.OnEnable != null) Call(b, b.msgs.OnEnable, null);
                }
        }

        // ---------------- destroy ----------------
        internal static void ScheduleDestroy(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject g) foreach (var x in g.Tree(true)) foreach (var b in x.comps.OfType<Behaviour>()) b.dying = true;
            if (o is Behaviour bh) bh.dying = true;
            destroys.Add(o);
        }

        static void RunDestroys()
        {
            var due = destroys.ToArray();
            destroys.Clear();
            foreach (var o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            switch (o)
            {
                case GameObject g:
                    var tree = g.Tree(true).ToList();
                    if (g.activeInHierarchy) { g.activeSelfF = false; Propagate(g, false); }
                    foreach (var x in tree)
                        foreach (var b in x.comps.OfType<Behaviour>().ToArray())
                            if (b.awoken && !b.destroyed && b.msgs.OnDestroy != null) Call(b, b.msgs.OnDestroy, null);
                    foreach (var x in tree)
                    {
                        x.destroyed = true;
                        foreach (var c in x.comps) Kill(c);
                    }
                    g.transform.parentT?.kids.Remove(g.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is Behaviour bh)
                    {
                        Deactivate(bh, true);
                        if (bh.awoken && bh.msgs.OnDestroy != null) Call(bh, bh.msgs.OnDestroy, null);
                    }
                    Kill(c);
                    c.go.comps.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    var od = FindMethod(o.GetType(), "OnDestroy", 0);
                    if (od != null && o is ScriptableObject) Call(o, od, null);
                    break;
            }
        }

        static void Kill(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) { StopAll(mb); invokes.RemoveAll(i => i.owner == mb); }
            if (c is AudioSource s) AudioSource.sources.Remove(s);
        }

        // ---------------- coroutines ----------------
        internal static Coroutine StartCo(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started because the routine is null"); return null; }
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            cos.Add(c);
            Step(c);
            return c;
        }

        internal static void StopAll(Behaviour owner)
        {
            foreach (var c in cos) if (c.owner == owner) c.done = true;
        }

        static void Wait(Coroutine c, int kind)
        {
            c.kind = kind;
            c.frame = kind == 3 ? fixedCount : kind == 2 && inFrame && phase != 2 ? Time.frameCount - 1 : Time.frameCount;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; break; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; break; }
                if (c.done) break;
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: Wait(c, 0); return;
                    case WaitForSeconds w: c.until = Time.timeD + w.seconds; Wait(c, 1); return;
                    case WaitForEndOfFrame _: Wait(c, 2); return;
                    case WaitForFixedUpdate _: Wait(c, 3); return;
                    case Coroutine other:
                        if (other.done) continue;
                        c.waitOn = other; Wait(c, 4); return;
                    case AsyncOperation op: c.waitOn = op; Wait(c, 5); return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    default: Wait(c, 0); return;
                }
            }
        }

        static void Resume(int at)
        {
            foreach (var c in cos.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                bool ready = at switch
                {
                    2 => c.kind == 2 && Time.frameCount > c.frame,
                    3 => c.kind == 3 && fixedCount > c.frame,
                    _ => c.kind switch
                    {
                        0 => Time.frameCount > c.frame,
                        1 => Time.frameCount > c.frame && Time.timeD + 1e-6 >= c.until,
                        4 => ((Coroutine)c.waitOn).done,
                        5 => ((AsyncOperation)c.waitOn).isDone,
                        _ => false,
                    },
                };
                if (ready) Step(c);
            }
            cos.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time.frameCount <= i.frame || Time.timeD + 1e-6 < i.due) continue;
                if (i.rate > 0) i.due += i.rate; else invokes.Remove(i);
                var m = FindMethod(i.owner.GetType(), i.name, 0);
                if (m == null) Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.name} couldn't be called.");
                else Call(i.owner, m, null);
            }
        }

        // ---------------- input ----------------
        public static void KeyDown(KeyCode key) => Input.pendingKeys.Add(key);
        /// <summary>One finger on the screen (down) at a pixel position, or lifted; phases follow from frame to frame.</summary>
        public static void SetTouch(bool down, Vector2 position) { Input.pendingTouch = down; Input.pendingTouchPos = position; }

        /// <summary>A click as Unity's event system delivers it: unless a CanvasGroup above lets rays through, the click goes to
        /// the first object from go upwards that handles it. True if a click handler was found.</summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            if (!CanvasGroup.AllAllow(go.transform, g => g.blocksRaycasts)) return false;   // a CanvasGroup that doesn't block raycasts lets the pointer through
            // Only OnPointerClick is sent, with event data holding just the button; Unity's event
            // system also sends pointer down and up around a click, so those handlers never run
            // here.
            var data = new PointerEventData { button = PointerEventData.InputButton.Left };
            for (var t = go.transform; t != null; t = t.parentT)
            {
                var handlers = t.gameObject.comps.Where(c => c is IPointerClickHandler && !c.destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)).ToArray();
                if (handlers.Length == 0) continue;
                foreach (IPointerClickHandler h in handlers)
                    try { h.OnPointerClick(data); } catch (Exception e) { Debug.LogException(e); }
                return true;
            }
            return false;
        }
    }
}
