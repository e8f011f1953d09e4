/*
 * Schedules and cancels Android notifications by calling static methods of a Java plugin class
 * through Unity's JNI bridge. A Builder gathers the title, message, target time (UTC epoch
 * milliseconds), repeat interval and display options, and Build hands them to the plugin in one
 * call. Both CallNative overloads share a static flag: once it is cleared, every later call
 * returns at once, or returns the default value, for the rest of the process. On platforms other
 * than Android the void calls do nothing.
 */
namespace OBTAVEL
{
    using UnityEngine;
    using System;

    public static class NativeNotifications
    {
        const string native_android_class_name = "com.psvplugins.notification.Notification";
        /// <summary>
        /// Nothing sets this back to true, so after it is cleared the plugin class is never looked
        /// up again.
        /// </summary>
        static bool valid_class = true;

        /// <summary>
        /// Schedules in one step. The delay is counted in milliseconds from now.
        /// </summary>
        [Obsolete("Better use NativeNOtifications.Builder() instead")]
        public static void Notify(string title, string message, long delay, long repeatRate = 0, string intentInfo = "", bool sound = true, bool vibrate = true, string url = "", int styleType = 0, string backgroundName = "")
        {
            new Builder(title, message)
                .DelayMillis(delay)
                .RepeatMillis(repeatRate)
                .OpenIntent(intentInfo)
                .Sound(sound)
                .OpenUrl(url)
                .StyleType(styleType)
                .Background(backgroundName)
                .Build();
        }

        public static void CancelByMessage(string message)
        {
            CallNative("cancelNotification", message);
        }

        public static void CancelByTitle(string title)
        {
            CallNative("cancelNotificationByTitle", title);
        }

        static void RestorePausedNotifications()
        {
            CallNative("restorePausedNotifications");
        }

        public static string GetLaunchIntent()
        {
            // Gives null, the default for string, when the plugin is unavailable or the platform
            // is not Android.
            return CallNative<string>("getLastIntentContent");
        }

        public static void CallNative(string nameMethod, params object[] args)
        {
            if (!valid_class) return;

            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    // A new Java class handle is opened on each call and released when the using
                    // block ends.
                    using (var pluginClass = new AndroidJavaClass(native_android_class_name))
                    {
                        // A zero raw class means the plugin class is missing. Clearing the flag
                        // makes later calls skip the lookup.
                        if (pluginClass.GetRawClass() != System.IntPtr.Zero)
                            pluginClass.CallStatic(nameMethod, args);
                        else
                            valid_class = false;
                    }
                }
                catch (Exception ex)
                {
                    // The try covers the call as well as the lookup, so an exception from either
                    // one disables the plugin.
                    Utils.LogException(ex, "NativeNotifications: " + native_android_class_name + " class not found!\n");
                    valid_class = false;
                }
            }
        }

        public static ReturnType CallNative<ReturnType>(string nameMethod, params object[] args)
        {
            if (!valid_class) return default(ReturnType);

            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (var pluginClass = new AndroidJavaClass(native_android_class_name))
                    {
                        if (pluginClass.GetRawClass() != System.IntPtr.Zero)
                            return pluginClass.CallStatic<ReturnType>(nameMethod, args);
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "NativeNotifications: " + native_android_class_name + " class not found!\n");
                }
            }
            // Reached whenever no value was returned, including on non-Android platforms. The flag
            // is cleared there too, so later calls to either overload return early.
            valid_class = false;
            return default(ReturnType);
        }

        //
        // INNER CLASS NativeNotifications.Builder
        //
        [System.Serializable]
        public class Builder
        {
            [SerializeField]
            internal string title;
            [SerializeField]
            internal string message;
            /// <summary>
            /// Milliseconds since the Unix epoch in UTC. Zero means unset, and Build refuses to
            /// schedule while it is zero.
            /// </summary>
            [SerializeField]
            internal long targetTime;
            /// <summary>
            /// Interval in milliseconds. It is passed to the plugin as it stands.
            /// </summary>
            [SerializeField]
            internal long repeatRate;
            [SerializeField]
            internal int style;

            [SerializeField]
            internal string intentInfo = string.Empty;
            [SerializeField]
            internal bool sound = true;
            [SerializeField]
            internal bool visibleIcon = true;
            [SerializeField]
            internal string url = string.Empty;
            [SerializeField]
            internal string backgroundName = string.Empty;
            [SerializeField]
            internal string channelName = string.Empty;

            /// <summary>
            /// Leaves title and message null until they are assigned.
            /// </summary>
            internal Builder() { }

            public Builder(string title, string message)
            {
                this.title = title;
                this.message = message;
            }

            /// <summary>
            /// The channel name is sent before initNotificationToTime, so it is already set when
            /// the notification is scheduled.
            /// </summary>
            public void Build()
            {
                if (targetTime == 0)
                {
                    Debug.LogError("NativeNotifications: Unable to build a notification without target time.");
                    return;
                }

                if (!string.IsNullOrEmpty(channelName))
                {
                    CallNative("setNotifyChannelName", channelName);
                }

                // Each bool goes as a byte, 1 for true and 0 for false.
                CallNative("initNotificationToTime", title, message, targetTime, repeatRate, intentInfo,
                          Convert.ToByte(sound), Convert.ToByte(visibleIcon), url, style, backgroundName);

                // The log is written only in debug builds.
                if (Debug.isDebugBuild)
                    Debug.Log("Build NativeNotification: " +
                              title + " | " + message + "\n" +
                              "Target: " + targetTime + " Repeat: " + repeatRate + "\n" +
                              "Style: " + style + " bg: " + backgroundName + "\n" +
                              "Icon: " + visibleIcon + " Target URL: " + url);
            }

            public Builder DelayMillis(long delay)
            {
                var origin = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                // Adds the delay to the current UTC time in epoch milliseconds. For example, a
                // delay of 5000 schedules the notification five seconds from now.
                targetTime = (long)(DateTime.UtcNow - origin).TotalMilliseconds + delay;

                return this;
            }

            public Builder DelaySeconds(long delay)
            {
                // Converts to milliseconds, so 30 becomes 30,000.
                return DelayMillis(delay * 1000);
            }

            public Builder TargetTime(DateTime time)
            {
                // Local and unspecified times are converted to UTC first, so the difference from
                // the UTC origin is correct.
                time = time.ToUniversalTime();
                var origin = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                targetTime = (long)(time - origin).TotalMilliseconds;
                return this;
            }

            public Builder TargetTime(DayOfWeek day, int hours, int minutes)
            {
                // Starts one minute after local midnight today.
                DateTime today = DateTime.Today + TimeSpan.FromMinutes(1);
                // Counts days forward to the wanted weekday, giving 0 to 6. With today Wednesday
                // (3) and day Monday (1), (1 - 3 + 7) % 7 = 5. The same weekday gives 0, which is
                // today.
                int daysUntilDayOfWeek = (((int)day - (int)today.DayOfWeek) + 7) % 7;
                var target_day = today.AddDays(daysUntilDayOfWeek);
                // The resulting local date and time go through TargetTime(DateTime), which
                // converts them to UTC epoch milliseconds.
                return TargetTime(target_day + new TimeSpan(hours, minutes, 0));
            }

            public Builder RepeatMillis(long repeatRate)
            {
                this.repeatRate = repeatRate;
                return this;
            }

            public Builder RepeatSeconds(long repeatRate)
            {
                // Multiplies by 1000, so 60 seconds becomes 60,000 ms.
                return RepeatMillis(repeatRate * 1000);
            }

            public Builder RepeatDays(int days)
            {
                // One day is 86,400 seconds, which becomes 86,400,000 ms in repeatRate.
                TimeSpan span_repeat = new TimeSpan(days, 0, 0, 0);
                return RepeatSeconds((long)span_repeat.TotalSeconds);
            }

            public Builder OpenIntent(string intentInfo)
            {
                this.intentInfo = intentInfo;
                return this;
            }

            public Builder Sound(bool enabled)
            {
                sound = enabled;
                return this;
            }

            public Builder VisibleIcon(bool isVisible)
            {
                visibleIcon = isVisible;
                return this;
            }

            public Builder OpenUrl(string url)
            {
                this.url = url;
                return this;
            }

            public Builder StyleType(int type)
            {
                style = type;
                return this;
            }

            public Builder Background(string resName)
            {
                backgroundName = resName;
                return this;
            }

            public Builder SetChannelName(string channel)
            {
                // Build sends the channel name only when this is not null or empty.
                channelName = channel;
                return this;
            }
        }
    }
}
