// Stand-in for UnityEngine.SceneManagement: scenes are builders registered by the host; loads take effect at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.Data D => SceneManager.Get(handle);
        public string name => D?.name;
        public int buildIndex => D?.buildIndex ?? -1;
        public bool isLoaded => D?.loaded ?? false;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Player.AllObjects().Where(g => g.transform.parentT is null && g.sceneHandle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        internal sealed class Data { public int handle; public string name; public int buildIndex = -1; public bool loaded; }
        sealed class Pending { public string name; public LoadSceneMode mode; }

        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<string, (int index, Action build)> registry = new Dictionary<string, (int, Action)>();
        static readonly List<Data> scenes = new List<Data>();
        static readonly List<Pending> pending = new List<Pending>();
        static int nextHandle = 1, activeHandle, buildingHandle;
        static bool loading;

        /// <summary>Host: a scene name with its build index and the builder that makes its objects.</summary>
        public static void RegisterScene(string name, int buildIndex, Action build) => registry[name] = (buildIndex, build);

        internal static Data Get(int handle) => handle == DontDestroyHandle
            ? new Data { handle = handle, name = "DontDestroyOnLoad", loaded = true }
            : scenes.FirstOrDefault(s => s.handle == handle);
        /// <summary>The scene a new GameObject joins: the one being built, else the active one (a first, untitled scene if none).</summary>
        internal static int NewObjectHandle
        {
            get
            {
                if (buildingHandle != 0) return buildingHandle;
                if (activeHandle == 0) activeHandle = Add("", -1).handle;
                return activeHandle;
            }
        }
        static Data Add(string name, int index)
        {
            var d = new Data { handle = nextHandle++, name = name, buildIndex = index, loaded = true };
            scenes.Add(d);
            return d;
        }
        internal static void Reset()
        {
            scenes.Clear(); pending.Clear();
            activeHandle = buildingHandle = 0;
            loading = false;
        }
        public static Scene GetActiveScene() { var _ = NewObjectHandle; return new Scene(activeHandle); }
        public static Scene GetSceneByName(string name)
        {
            var d = scenes.FirstOrDefault(s => s.loaded && s.name == name);
            if (d != null) return new Scene(d.handle);
            // Unlike Unity, which searches only loaded scenes and otherwise returns an invalid
            // Scene, a registered scene that is not loaded gets a handle here with isLoaded false.
            if (!registry.TryGetValue(name, out var r)) return default;
            d = scenes.FirstOrDefault(s => !s.loaded && s.name == name);
            if (d == null) scenes.Add(d = new Data { handle = nextHandle++, name = name, buildIndex = r.index });
            return new Scene(d.handle);
        }
        static string NameOf(int index) => registry.FirstOrDefault(p => p.Value.index == index).Key;
        public static Scene CreateScene(string sceneName) => new Scene(Add(sceneName, -1).handle);
        /// <summary>
        /// A child object is silently left in its scene, whereas Unity rejects moving a non-root
        /// object with an error.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { if (go.transform.parentT is null) go.sceneHandle = scene.handle; }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(NameOf(sceneBuildIndex), sceneBuildIndex, mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName, -1, mode);

        static void Request(string name, int index, LoadSceneMode mode)
        {
            if (name == null || !registry.ContainsKey(name))
            {
                Debug.LogError(name == null
                    ? $"Scene with build index: {index} couldn't be loaded because it has not been added to the build settings."
                    : $"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pending.Add(new Pending { name = name, mode = mode });
            // Outside a frame the load runs at once, while Unity's LoadScene always completes in
            // the following frame.
            if (!Player.inFrame) ProcessPending();
        }

        /// <summary>Runs the loads that are due (at the end of a frame, or at once outside frames).</summary>
        internal static void ProcessPending()
        {
            if (loading) return;
            loading = true;
            try
            {
                while (pending.Count > 0)
                {
                    var p = pending[0];
                    pending.RemoveAt(0);
                    Load(p.name, p.mode);
                }
            }
            finally { loading = false; }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var first = Get(activeHandle);
            bool adoptBoot = first != null && first.buildIndex < 0 && first.name == "" && mode == LoadSceneMode.Single;
            if (mode == LoadSceneMode.Single)
                foreach (var d in scenes.Where(s => s.loaded).ToArray())
                    if (!(adoptBoot && d == first)) Unload(d);
            var data = Add(name, registry[name].index);
            if (adoptBoot)
            {
                foreach (var g in Player.AllObjects()) if (g.sceneHandle == first.handle) g.sceneHandle = data.handle;
                scenes.Remove(first);
            }
            if (mode == LoadSceneMode.Single) { activeHandle = data.handle; Time.LevelLoaded(); }
            buildingHandle = data.handle;
            Player.suspend++;
            try { registry[name].build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Player.suspend--; buildingHandle = 0; }
            Player.Settle();
        }

        static void Unload(Data d)
        {
            foreach (var g in new Scene(d.handle).GetRootGameObjects())
                Player.DestroyNow(g);
            d.loaded = false;
            scenes.Remove(d);
        }

        public static bool UnloadScene(string sceneName) => UnloadScene(GetSceneByName(sceneName));
        public static bool UnloadScene(Scene scene)
        {
            var d = Get(scene.handle);
            if (d == null || !d.loaded || scene.handle == DontDestroyHandle) return false;
            Unload(d);
            if (activeHandle == d.handle)
                activeHandle = scenes.FirstOrDefault(s => s.loaded)?.handle ?? 0;
            return true;
        }
        /// <summary>
        /// The scene is unloaded synchronously and the returned operation is already finished,
        /// unlike Unity, where the unload proceeds over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Unloaded(UnloadScene(sceneName));
        static AsyncOperation Unloaded(bool ok)
        {
            if (!ok) return null;
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
