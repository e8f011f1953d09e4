// Stand-in for UnityEngine's scene components kept as plain state: Camera (projection math), Light, renderers, ParticleSystem, Animator, Canvas, CanvasGroup, CanvasRenderer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float? fixedAspect;
        public static Camera main => Player.AllObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
            .SelectMany(g => g.comps.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed);
        public static Camera current => main;
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;
        public bool orthographic;
        public float orthographicSize = 5, fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, depth;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
        public int pixelWidth => (int)(Screen.width * rect.width);
        public int pixelHeight => (int)(Screen.height * rect.height);
        public float aspect { get => fixedAspect ?? (float)pixelWidth / Math.Max(1, pixelHeight); set => fixedAspect = value; }
        public void ResetAspect() => fixedAspect = null;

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
        public Ray ViewportPointToRay(Vector3 v)
        {
            var origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
        public void Render() { }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1, range = 10, spotAngle = 30, shadowStrength = 1, bounceIntensity = 1;
        public LightShadows shadows;
        public int cullingMask = -1;
    }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;
        public bool enabled = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy && Visibility.InView(this);
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public bool receiveShadows = true;
        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
        public Material[] sharedMaterials { get => shared == null ? new Material[0] : new[] { shared }; set => sharedMaterial = value.FirstOrDefault(); }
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
        public Material[] materials { get => new[] { material }; set => material = value.FirstOrDefault(); }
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
        public bool flipX, flipY;
        public Vector2 size = Vector2.one;
        internal override Bounds LocalBounds => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 p) => points[index] = p;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
        public float startWidth = 1, endWidth = 1, widthMultiplier = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true, loop;
    }
    // ---- ParticleSystem: plays for its duration plus particle lifetime unless looping ----
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constant;
        public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; this.constant = constant; }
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
        internal float dur = 5, lifetime = 5, size = 1, simSpeed = 1, rate = 10;
        internal bool looping = true, playOnAwake = true, emissionEnabled = true;
        internal Color startCol = Color.white;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float t;

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.dur; set => ps.dur = value; }
            public bool loop { get => ps.looping; set => ps.looping = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => ps.lifetime; set => ps.lifetime = value.constant; }
            public MinMaxCurve startSize { get => ps.size; set => ps.size = value.constant; }
            public MinMaxGradient startColor { get => ps.startCol; set => ps.startCol = value.color; }
            public float simulationSpeed { get => ps.simSpeed; set => ps.simSpeed = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value.constant; }
        }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public float startSize { get => size; set => size = value; }
        public Color startColor { get => startCol; set => startCol = value; }
        public float duration => dur;
        public float time => t;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isStopped => !playing;

        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in Family(withChildren)) { if (!p.playing) p.t = 0; p.playing = true; p.paused = false; } }
        public void Stop(bool withChildren = true) { foreach (var p in Family(withChildren)) { p.playing = p.paused = false; p.t = 0; } }
        public void Pause(bool withChildren = true) { foreach (var p in Family(withChildren)) if (p.playing) p.paused = true; }
        public void Clear(bool withChildren = true) { }
        void OnEnable() { if (playOnAwake) Play(false); }
        void OnDisable() => playing = paused = false;
        void Update()
        {
            if (!playing || paused) return;
            t += Time.deltaTime * simSpeed;
            if (!looping && t >= dur + lifetime) { playing = false; t = 0; }
        }
    }

    // ---- Animation: parameters and the last state played, no state machine ----
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }
    public class AnimationClip : Object
    {
        public float length = 1, frameRate = 60;
        public bool isLooping;
        public WrapMode wrapMode;
        public bool legacy;
        public AnimationEvent[] events = new AnimationEvent[0];
        public void AddEvent(AnimationEvent evt) => events = events.Append(evt).OrderBy(e => e.time).ToArray();
    }
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly HashSet<int> triggers = new HashSet<int>();
        public string lastState { get; private set; } = "";
        public float speed = 1;
        public AnimatorUpdateMode updateMode;
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public bool isInitialized => runtimeAnimatorController != null;

        /// <summary>Deterministic string hash (FNV-1a) standing in for Unity's CRC-based one.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }
        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { triggers.Add(id); StartClip(id); }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);
        public bool IsTriggerSet(string name) => triggers.Contains(StringToHash(name));
        public void SetBool(string name, bool v) => parameters[StringToHash(name)] = v;
        public void SetBool(int id, bool v) => parameters[id] = v;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int v) => parameters[StringToHash(name)] = v;
        public void SetInteger(int id, int v) => parameters[id] = v;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetFloat(string name, float v) => parameters[StringToHash(name)] = v;
        public void SetFloat(int id, float v) => parameters[id] = v;
        public void SetFloat(string name, float v, float dampTime, float deltaTime) => SetFloat(name, v);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void Play(string stateName, int layer = -1, float normalizedTime = 0) { lastState = stateName; Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0) => StartClip(stateNameHash);
        public bool IsInTransition(int layerIndex) => false;
        public void Rebind() { parameters.Clear(); triggers.Clear(); clip = null; }
        public void Update(float deltaTime) { }

        // ---- clips: Play, or a trigger named like a clip, plays that clip of the controller; its events go out as its time passes ----
        [NonSerialized] AnimationClip clip;
        [NonSerialized] float clipTime;
        public AnimationClip playingClip => clip;
        void StartClip(int hash)
        {
            var c = runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.FirstOrDefault(x => StringToHash(x.name) == hash);
            if (c == null) return;
            clip = c;
            clipTime = 0;
            lastState = c.name;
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
        public bool overrideSorting;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public Camera worldCamera;
        public float planeDistance = 100;
        public bool pixelPerfect;
        public float scaleFactor = 1, referencePixelsPerUnit = 100;
        public int targetDisplay;
        public bool isRootCanvas => transform.parentT == null || transform.parentT.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var r = this; for (var t = transform.parentT; t != null; t = t.parentT) if (t.GetComponent<Canvas>() is Canvas c) r = c; return r; } }
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }
    public class CanvasRenderer : Component
    {
        Color color = Color.white;
        public bool cull, cullTransparentMesh;
        public void SetAlpha(float alpha) => color.a = alpha;
        public float GetAlpha() => color.a;
        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
        public void Clear() { }
    }
}
