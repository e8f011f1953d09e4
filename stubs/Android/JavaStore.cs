// Stand-in for the device storage that the Java plugins use (their SharedPreferences and files) and
// for the device's list of installed applications. Both live in the data folder, under android/:
// one JSON file per Java class, and installed-packages.txt (one package id a line; the game itself
// counts as installed), which a run may write to say what else is on the phone.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace JavaStandIns
{
    public static class JavaStore
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        /// <summary>The device folder of the data folder that the engine runs on.</summary>
        public static string Folder => Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "android")).FullName;

        static string FileOf(string javaClass) => Path.Combine(Folder, javaClass + ".json");

        /// <summary>The state the class saved last, or a new one.</summary>
        public static T Load<T>(string javaClass) where T : new()
        {
            string file = FileOf(javaClass);
            return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), options) : new T();
        }

        public static void Save<T>(string javaClass, T state)
        {
            File.WriteAllText(FileOf(javaClass), JsonSerializer.Serialize(state, options));
        }

        /// <summary>Package ids installed on the device: the game and those listed in installed-packages.txt.</summary>
        public static HashSet<string> InstalledPackages
        {
            get
            {
                string file = Path.Combine(Folder, "installed-packages.txt");
                var installed = new HashSet<string> { Application.identifier };
                if (File.Exists(file))
                    installed.UnionWith(File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0));
                return installed;
            }
        }
    }
}
