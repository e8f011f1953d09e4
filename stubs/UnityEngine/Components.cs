// Stand-in for UnityEngine's scene components kept as plain state: Camera (projection math), Light, renderers, ParticleSystem, Animator, Canvas, CanvasGroup, CanvasRenderer.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? fixedAspect;
        public static Camera main => Player.AllObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
            .SelectMany(g => g.comps.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed);
        public bool orthographic;
        public float orthographicSize = 5, fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public Rect rect = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
        public int pixelWidth => (int)(Screen.width * rect.width);
        public int pixelHeight => (int)(Screen.height * rect.height);
        public float aspect { get => fixedAspect ?? (float)pixelWidth / Math.Max(1, pixelHeight); set => fixedAspect = value; }

        float HalfHeight(float z) => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hh = HalfHeight(c.z), hw = hh * aspect;
            return new Vector3(0.5f + c.x / (2 * hw), 0.5f + c.y / (2 * hh), c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeight(v.z), hw = hh * aspect;
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * hw, (v.y - 0.5f) * 2 * hh, v.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(pixelRect.x + v.x * pixelWidth, pixelRect.y + v.y * pixelHeight, v.z);
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3((s.x - pixelRect.x) / pixelWidth, (s.y - pixelRect.y) / pixelHeight, s.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
    }

    public enum LightType { Spot, Directional, Point, Area }
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;
        public bool enabled = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy && Visibility.InView(this);
        /// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!instanced) { shared = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material((Shader)null); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => transform.TransformBounds(LocalBounds);
        static Renderer() => Visibility.Hook();
    }
    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds => GetComponent<MeshFilter>() is MeshFilter f && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        internal override Bounds LocalBounds => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
    /// <summary>
    /// Bounds here are always the inherited unit cube, unlike Unity, whose line renderer bounds
    /// follow its points.
    /// </summary>
    public class LineRenderer : Renderer { }
    // ---- ParticleSystem: plays for its duration plus particle lifetime unless looping ----
    public struct MinMaxCurve
    {
        /// <summary>
        /// Only a constant is held, unlike Unity's MinMaxCurve, which can also hold curves and
        /// random ranges.
        /// </summary>
        public float constant;
        public MinMaxCurve(float constant) { this.constant = constant; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }
    public struct MinMaxGradient
    {
        public Color color;
        public MinMaxGradient(Color color) { this.color = color; }
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }

    public sealed class ParticleSystem : Behaviour
    {
        /// <summary>
        /// Nothing is emitted and these values are only kept, so with the defaults a non-looping
        /// system stops after 10 seconds of scaled time, unlike Unity, which simulates particles.
        /// </summary>
        internal float dur = 5, lifetime = 5, size = 1, rate = 10;
        internal bool looping = true, playOnAwake = true;
        internal Color startCol = Color.white;
        [NonSerialized] bool playing;
        [NonSerialized] float t;

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public bool loop { get => ps.looping; set => ps.looping = value; }
            public MinMaxGradient startColor { get => ps.startCol; set => ps.startCol = value.color; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value.constant; }
        }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public float startSize { get => size; set => size = value; }
        public Color startColor { get => startCol; set => startCol = value; }
        public bool isPlaying => playing;

        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in Family(withChildren)) { if (!p.playing) p.t = 0; p.playing = true; } }
        void OnEnable() { if (playOnAwake) Play(false); }
        void OnDisable() => playing = false;
        void Update()
        {
            if (!playing) return;
            t += Time.deltaTime;
            if (!looping && t >= dur + lifetime) { playing = false; t = 0; }
        }
    }

    // ---- Animation: the clip played by name, no parameters or state machine ----
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class AnimationEvent
    {
        public string functionName = "";
        public float time;
    }
    public class AnimationClip : Object
    {
        public float length = 1;
        public bool isLooping;
        public AnimationEvent[] events = new AnimationEvent[0];
    }
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }
    public class Animator : Behaviour
    {
        public float speed = 1;
        public AnimatorUpdateMode updateMode;
        public RuntimeAnimatorController runtimeAnimatorController;

        /// <summary>Deterministic string hash (FNV-1a) standing in for Unity's CRC-based one.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => StartClip(id);
        /// <summary>
        /// These do nothing here, unlike Unity, which sets the parameter for the controller's state
        /// machine.
        /// </summary>
        public void SetBool(int id, bool v) { }
        public void SetFloat(int id, float v) { }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// layer and normalizedTime are ignored, so the clip always starts at time 0, unlike Unity,
        /// which starts at normalizedTime.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0) => StartClip(stateNameHash);

        // ---- clips: Play, or a trigger named like a clip, plays that clip of the controller; its events go out as its time passes ----
        [NonSerialized] AnimationClip clip;
        [NonSerialized] float clipTime;
        void StartClip(int hash)
        {
            var c = runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.FirstOrDefault(x => StringToHash(x.name) == hash);
            if (c == null) return;
            clip = c;
            clipTime = 0;
            Fire(c, -1, 0);
        }
        void Fire(AnimationClip c, float from, float to)
        {
            foreach (var e in c.events)
                if (e.time > from && e.time <= to) SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
        }
        void Update()
        {
            var c = clip;
            if (c == null) return;
            float from = clipTime;
            // updateMode is not read, so UnscaledTime still follows Time.timeScale, unlike Unity.
            clipTime += Time.deltaTime * speed;
            Fire(c, from, clipTime);
            if (clip != c || clipTime < c.length) return;
            if (c.isLooping && c.length > 0) { clipTime -= c.length; Fire(c, -1, clipTime); }
            else clip = null;
        }
    }

    // ---- Canvas ----
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public float scaleFactor = 1;
        public bool isRootCanvas => transform.parentT == null || transform.parentT.GetComponentInParent<Canvas>() == null;
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;

        /// <summary>Every enabled group from <paramref name="from"/> upwards, up to one that ignores its parents, allows it.</summary>
        internal static bool AllAllow(Transform from, Func<CanvasGroup, bool> allows)
        {
            for (var t = from; t != null; t = t.parentT)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!allows(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }
    public class CanvasRenderer : Component
    {
        /// <summary>
        /// Empty here, unlike Unity, which sets the alpha the element is drawn with.
        /// </summary>
        public void SetAlpha(float alpha) { }
    }
}
