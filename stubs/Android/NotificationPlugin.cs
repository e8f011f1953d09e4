// Stand-in for the Java class com.psvplugins.notification.Notification, the native local-notification
// plugin: it keeps the scheduled notifications (saved in the data folder, as the phone keeps its
// alarms), cancels them by title or message, and gives the intent that the game was opened with.
// There is no phone: a notification whose time has come is logged as shown, and the game counts as
// opened from the last one shown before it started, so its intent is the launch intent of that run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace JavaStandIns
{
    [JavaClass(Name)]
    public static class NotificationPlugin
    {
        public const string Name = "com.psvplugins.notification.Notification";

        public class Notification
        {
            public string title, message, intent, url, background, channel;
            public long time, repeat;
            public byte sound, icon;
            public int style;
        }

        public class State
        {
            public List<Notification> scheduled = new List<Notification>();
            public string channel = "";
        }

        static string launchFolder;
        static string launchIntent = "";

        public static long NowMillis => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>The saved state after showing the notifications that came due: a one-off one is
        /// gone, a repeating one moves to its next time.</summary>
        public static State Load()
        {
            State state = JavaStore.Load<State>(Name);
            long now = NowMillis;
            Notification last = null;
            foreach (Notification due in state.scheduled.Where(n => n.time <= now).OrderBy(n => n.time).ToArray())
            {
                Debug.Log("Android: notification shown: " + Describe(due));
                last = due;
                if (due.repeat > 0)
                    due.time += ((now - due.time) / due.repeat + 1) * due.repeat;
                else
                    state.scheduled.Remove(due);
            }
            if (launchFolder != JavaStore.Folder)
            {
                launchFolder = JavaStore.Folder;
                launchIntent = last != null ? last.intent ?? "" : "";
            }
            if (last != null)
                JavaStore.Save(Name, state);
            return state;
        }

        static void Save(State state)
        {
            JavaStore.Save(Name, state);
            Debug.Log("Android: scheduled notifications:" + (state.scheduled.Count == 0 ? " none" : ""));
            foreach (Notification n in state.scheduled)
                Debug.Log("  " + Describe(n));
        }

        /// <summary>Schedules at time (Unix ms); one with the same title, message and time is replaced.</summary>
        public static void initNotificationToTime(string title, string message, long time, long repeat, string intent, byte sound, byte icon, string url, int style, string background)
        {
            State state = Load();
            state.scheduled.RemoveAll(n => n.title == title && n.message == message && n.time == time);
            state.scheduled.Add(new Notification
            {
                title = title, message = message, time = time, repeat = repeat, intent = intent, sound = sound, icon = icon,
                url = url, style = style, background = background, channel = state.channel
            });
            Save(state);
        }

        public static void setNotifyChannelName(string channel)
        {
            State state = Load();
            state.channel = channel;
            JavaStore.Save(Name, state);
        }

        public static void cancelNotification(string message)
        {
            State state = Load();
            state.scheduled.RemoveAll(n => n.message == message);
            Save(state);
        }

        public static void cancelNotificationByTitle(string title)
        {
            State state = Load();
            state.scheduled.RemoveAll(n => n.title == title);
            Save(state);
        }

        /// <summary>The phone restores alarms after a restart by itself; here they are kept in the saved state.</summary>
        public static void restorePausedNotifications()
        {
            Load();
        }

        public static string getLastIntentContent()
        {
            Load();
            return launchIntent;
        }

        public static string getAllSavedNotificationsString()
        {
            return string.Join("\n", Load().scheduled.Select(Describe));
        }

        static string Describe(Notification n)
        {
            string at = DateTimeOffset.FromUnixTimeMilliseconds(n.time).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return "\"" + n.title + "\" \"" + n.message + "\" at " + at + (n.repeat > 0 ? " every " + TimeSpan.FromMilliseconds(n.repeat) : "")
                + (string.IsNullOrEmpty(n.intent) ? "" : " intent " + n.intent) + (string.IsNullOrEmpty(n.url) ? "" : " url " + n.url);
        }
    }
}
