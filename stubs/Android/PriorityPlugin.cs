// Stand-in for the Java class com.psvplugins.priorityapp.Priority, the native popularity-rating
// plugin. It is handed the popularity data (JSON), finds the game in the rating list and among the
// rated games installed on the device (JavaStore.InstalledPackages), keeps the stored data version,
// the last local rating position, the language, brand and notification style (saved in the data
// folder), and builds the rating notifications through the notification plugin: when the game is
// the first of the rated games installed, one weekly notification per count of its week schedule,
// at the trigger times, with the text of the selected language, opening the home-ads push intent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace JavaStandIns
{
    [JavaClass(Name)]
    public class PriorityPlugin
    {
        public const string Name = "com.psvplugins.priorityapp.Priority";
        const int NOT_FOUND_LIST = -10, NOT_EXIST_IN_LIST = -5, NOT_POPULAR = -1;
        const string pushIntent = "NotificationPushAds";

        public class State
        {
            public int storedVersion;
            public int lastPosition = NOT_POPULAR;
            public string language = "", brand = "", background = "", title = "", message = "";
            public int style, mode;
            public List<string> built = new List<string>(); // messages of the notifications built
        }

        /// <summary>The fields of the popularity data that the native side reads.</summary>
        public class Data
        {
            public Week[] scheduleOfWeek = new Week[0];
            public int[] triggerTime = new int[0];
            public string[] rating = new string[0], languages = new string[0], localTitle = new string[0], localMessage = new string[0];
        }

        public class Week { public int[] day = new int[0]; }

        Data loaded;
        string[] installed = new string[0];

        /// <summary>The data handed over, else the data kept at the data path.</summary>
        Data data
        {
            get
            {
                if (loaded == null && File.Exists(getPopularityDataPath()))
                    loadPopularityData(File.ReadAllText(getPopularityDataPath()));
                return loaded;
            }
        }

        static State Load() => JavaStore.Load<State>(Name);
        static void Save(State state) => JavaStore.Save(Name, state);

        /// <summary>Changes the saved state.</summary>
        static void Change(Action<State> change)
        {
            State state = Load();
            change(state);
            Save(state);
        }

        public void loadPopularityData(string json)
        {
            loaded = JsonSerializer.Deserialize<Data>(json, new JsonSerializerOptions { IncludeFields = true });
        }

        public int getStoredDataVersion() => Load().storedVersion;

        public void setStoredDataVersion(int version) => Change(state => state.storedVersion = version);

        public string getPopularityDataPath() => Path.Combine(JavaStore.Folder, "PriorityGames.json");

        /// <summary>The game's 1-based position in the rating list.</summary>
        public int setPriorityList()
        {
            if (data == null)
                return NOT_FOUND_LIST;
            int index = Array.IndexOf(data.rating, Application.identifier);
            return index < 0 ? NOT_EXIST_IN_LIST : index + 1;
        }

        /// <summary>Finds the rated games installed on the device; returns how many.</summary>
        public int setInstalledApplication()
        {
            installed = Installed();
            return installed.Length;
        }

        string[] Installed()
        {
            HashSet<string> packages = JavaStore.InstalledPackages;
            return data == null ? new string[0] : data.rating.Where(packages.Contains).ToArray();
        }

        public string getInstalledList() => string.Join("\n", Installed());

        /// <summary>The game's position among the rated games installed, 1 for the most popular; saved.</summary>
        public int setPriorityPosition()
        {
            State state = Load();
            int index = Array.IndexOf(installed, Application.identifier);
            state.lastPosition = index < 0 ? NOT_POPULAR : index + 1;
            Save(state);
            return state.lastPosition;
        }

        public int getLastPriorityPosition() => Load().lastPosition;

        public void setModeScheduleNotify(byte mode) => Change(state => state.mode = mode);

        public static void setSelectedLanguage(string language) => Change(state => state.language = language);

        public void setBrandName(string brand) => Change(state => state.brand = brand);

        public void setNotificationStyle(int style, string background) => Change(state => { state.style = style; state.background = background; });

        public void setNotificationText(string title, string message) => Change(state => { state.title = title; state.message = message; });

        public void clearNotificationText() => setNotificationText("", "");

        /// <summary>Removes the rating notifications this plugin built before.</summary>
        public void cancelNotify()
        {
            State state = Load();
            foreach (string message in state.built.Distinct())
                NotificationPlugin.cancelNotification(message);
            state.built.Clear();
            Save(state);
        }

        /// <summary>Tells the other rated games on the device to check their positions again.</summary>
        public void callCheckAllApplications()
        {
            Debug.Log("Android: Priority asks the other installed rated games to check: " + string.Join(", ", installed.Where(a => a != Application.identifier)));
        }

        public void buildNotification()
        {
            State state = Load();
            if (data == null || state.lastPosition != 1 || data.scheduleOfWeek.Length == 0)
                return;
            int lang = Math.Max(0, Array.IndexOf(data.languages, state.language));
            string title = state.title.Length > 0 ? state.title : data.localTitle.ElementAtOrDefault(lang) ?? "";
            string message = state.message.Length > 0 ? state.message : data.localMessage.ElementAtOrDefault(lang) ?? "";
            // The schedule of the week is chosen by the count of rated games installed.
            int[] week = data.scheduleOfWeek[Math.Min(installed.Length, data.scheduleOfWeek.Length) - 1].day;
            long week_ms = (long)TimeSpan.FromDays(7).TotalMilliseconds;
            for (int day = 0; day < week.Length && day < 7; day++)
                for (int i = 0; i < week[day] && i < data.triggerTime.Length; i++)
                {
                    DateTime at = DateTime.Today.AddDays((day - (int)DateTime.Today.DayOfWeek + 7) % 7).AddMinutes(data.triggerTime[i]);
                    if (at <= DateTime.Now)
                        at = at.AddDays(7);
                    NotificationPlugin.initNotificationToTime(title, message, new DateTimeOffset(at).ToUnixTimeMilliseconds(), week_ms,
                        pushIntent, 1, 1, "", state.style, state.background);
                }
            state.built.Add(message);
            Save(state);
        }
    }
}
