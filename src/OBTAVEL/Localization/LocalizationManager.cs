using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Texts by key in the current language, from the table Resources/OBTAVELLocalization: tab
    /// separated, a header line "key" plus one column per language (named as Languages.Language),
    /// then one line per key.
    /// </summary>
    public static class LocalizationManager
    {
        const string table_path = "OBTAVELLocalization";

        /// <summary>
        /// Raised when a language is loaded: the first time it is determined and on every change.
        /// </summary>
        public static event Action<Languages.Language> OnLanguageLoaded;

        static List<Languages.Language> languages;
        static Dictionary<string, string[]> table;

        public static Languages.Language GetLanguage()
        {
            return Languages.GetLanguage();
        }

        /// <summary>
        /// The text of the key in the current language; defaultValue if it has none.
        /// </summary>
        public static string GetString(string key, string defaultValue)
        {
            string[] cells;
            int column = GetLanguages().IndexOf(GetLanguage()) + 1;
            if (column > 0 && key != null && table.TryGetValue(key, out cells) && column < cells.Length && cells[column].Length > 0)
                return cells[column];
            return defaultValue;
        }

        internal static List<Languages.Language> GetLanguages()
        {
            if (languages == null)
                ReadTable();
            return languages;
        }

        internal static void LanguageLoaded(Languages.Language lang)
        {
            if (OnLanguageLoaded != null)
                OnLanguageLoaded(lang);
        }

        static void ReadTable()
        {
            languages = new List<Languages.Language>();
            table = new Dictionary<string, string[]>();
            TextAsset asset = Resources.Load<TextAsset>(table_path);
            if (asset == null)
            {
                Debug.LogWarning("LocalizationManager: Resources/" + table_path + " not found");
                return;
            }
            string[] lines = asset.text.Split('\n');
            string[] header = lines[0].TrimEnd('\r').Split('\t');
            for (int i = 1; i < header.Length; i++)
                languages.Add(header[i].Trim().ToEnum<Languages.Language>());
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].TrimEnd('\r').Split('\t');
                if (cells.Length > 1 && cells[0].Length > 0)
                    table[cells[0]] = cells;
            }
        }
    }
}
