// Stand-in for UnityEngine's Time, Debug, Application, PlayerPrefs, SystemInfo, Screen, QualitySettings and RenderSettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledD, levelD, fixedD;
        static float scale = 1;
        public static float deltaTime { get; internal set; } = Player.FrameStep;
        public static float unscaledDeltaTime { get; private set; } = Player.FrameStep;
        public static float fixedDeltaTime { get; set; } = Player.FrameStep;
        public static float time => (float)timeD;
        public static float unscaledTime => (float)unscaledD;
        public static float timeSinceLevelLoad => (float)(timeD - levelD);
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get => scale;
            set
            {
                // Only negative and NaN values are rejected here. Values above 100 are accepted,
                // while Unity rejects them with this same error.
                if (value < 0 || float.IsNaN(value)) { Debug.LogError("Time.timeScale is out of range. The value must be between 0.0 and 100."); return; }
                scale = value;
            }
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Player.FrameStep;
            // Each frame advances by the fixed Player.FrameStep times the scale, where Unity
            // measures the real time between frames.
            deltaTime = Player.FrameStep * scale;
            unscaledD += Player.FrameStep;
            timeD += deltaTime;
        }
        internal static void LevelLoaded() => levelD = timeD;
        internal static void Reset()
        {
            timeD = unscaledD = levelD = fixedD = 0;
            scale = 1;
            frameCount = 0;
            deltaTime = unscaledDeltaTime = fixedDeltaTime = Player.FrameStep;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        // True in the editor (and development builds), false in a release player.
        public static bool isDebugBuild => Application.isEditor;

        static void Write(LogType type, string prefix, object message)
        {
            var text = message is null ? "Null" : message.ToString();
            Console.Out.WriteLine(prefix + text);
            // The stack trace handed to logMessageReceived is always empty here, while Unity
            // passes the calling stack.
            Application.Raise(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, "", message);
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning: ", message);
        public static void LogError(object message) => Write(LogType.Error, "Error: ", message);
        public static void LogException(Exception exception)
        {
            var lines = (exception.StackTrace ?? "").Split('\n').Where(l => l.Trim().Length > 0 && !l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_")).Take(4);
            Write(LogType.Exception, "Exception: ", exception.GetType().Name + ": " + exception.Message + string.Concat(lines.Select(l => "\n  " + l.Trim())));
        }
        /// <summary>
        /// Draws nothing here, while Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
        LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, tvOS = 31,
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
        Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hugarian = Hungarian,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string text, LogType type)
        {
            logMessageReceived?.Invoke(text, "", type);
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        // Until Player.Configure names the data folder: folders under the system temp folder.
        public static string persistentDataPath { get; internal set; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-standin", "persistent")).FullName;
        public static string temporaryCachePath { get; internal set; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-standin", "cache")).FullName;
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2019.4.40f1";
        public static string identifier { get; set; } = "com.example.game";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Only logs here, while Unity opens the address with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is ignored and the process keeps running, since only Player.QuitRequested
        /// is set, where Unity ends the player.
        /// </summary>
        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit");
            Player.QuitRequested = true;
        }
    }

    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }
        static Store store = new Store();
        static string file;

        internal static void Load(string path)
        {
            file = path;
            store = new Store();
            try { if (File.Exists(path)) store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store(); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message); }
        }
        public static void Save()
        {
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }
        static void Set<T>(Dictionary<string, T> into, string key, T value)
        {
            store.ints.Remove(key); store.floats.Remove(key); store.strings.Remove(key);
            into[key] = value;
            // Every change is written to the file at once, while Unity keeps changes in memory
            // until Save or quitting.
            Save();
        }
        public static void SetInt(string key, int value) => Set(store.ints, key, value);
        public static void SetFloat(string key, float value) => Set(store.floats, key, value);
        public static void SetString(string key, string value) => Set(store.strings, key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => store.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => store.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => store.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => store.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key);
        public static void DeleteKey(string key) { store.ints.Remove(key); store.floats.Remove(key); store.strings.Remove(key); Save(); }
        /// <summary>Every key with its value, for the host's "prefs" command.</summary>
        public static IEnumerable<KeyValuePair<string, object>> All() =>
            store.ints.Select(p => new KeyValuePair<string, object>(p.Key, p.Value))
                .Concat(store.floats.Select(p => new KeyValuePair<string, object>(p.Key, p.Value)))
                .Concat(store.strings.Select(p => new KeyValuePair<string, object>(p.Key, p.Value))).OrderBy(p => p.Key);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed, writable numbers here instead of Unity's read-only properties that report the
        /// device.
        /// </summary>
        public static int systemMemorySize = 3072, graphicsMemorySize = 1024, maxCubemapSize = 8192;
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static float dpi { get; set; } = 420;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// Setting it only stores the value here, and width and height keep their values, where
        /// Unity rotates the screen and swaps them.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
    }

    public static class QualitySettings
    {
        static int level = 2;
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }
    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogStartDistance = 0, fogEndDistance = 300;
        public static Color ambientSkyColor = Color.gray;
    }
}
