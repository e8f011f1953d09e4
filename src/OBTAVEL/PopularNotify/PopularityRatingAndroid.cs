/*
 * Android rating that forwards each hook to a Java plugin object through AndroidJavaObject. The
 * constructor creates that object; if creation fails, or in the editor, the field stays null and
 * each override does nothing or falls back to the base result. Dispose releases the handle, after
 * which the overrides fall back the same way. SetLanguage is static and opens its own class
 * handle, so it works without an instance.
 */
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;

namespace OBTAVEL.PopularNotify
{
    public class PopularityRatingAndroid : PopularityRating
    {
        const string native_class_name = "com.psvplugins.priorityapp.Priority";
        AndroidJavaObject native_class;

        public PopularityRatingAndroid()
        {
            // Defaults to not popular; in the editor, construction stops here, so every override
            // acts like the base class.
            positionLocal = NOT_POPULAR;
            if (Application.isEditor) return;

            try
            {
                native_class = new AndroidJavaObject(native_class_name);
                // Counts as success only when a non-zero raw class pointer is present; exceptions
                // are swallowed so that failure falls through to the null-and-log path.
                if (native_class != null && native_class.GetRawClass() != IntPtr.Zero)
                    return;
            }
            catch { }

            native_class = null;
            Debug.LogError($"PopularityData: {native_class_name} class not found!");
        }

        //================================================================== 
        public override int GetLastRatingPosition()
        {
            if (native_class == null) return base.GetLastRatingPosition();
            return native_class.Call<int>("getLastPriorityPosition");
        }

        public override void FindAllInstalledApps()
        {
            if (native_class != null)
                native_class.Call<int>("setInstalledApplication");
        }

        public override void FindSelfInRatingList()
        {
            if (native_class != null)
            {
                // The plugin returns this app's position or NOT_FOUND_LIST; the latter becomes
                // NOT_EXIST_IN_LIST, which UpdateLocalData turns into NOT_POPULAR.
                positionInRatingList = native_class.Call<int>("setPriorityList");
                if (positionInRatingList == NOT_FOUND_LIST)
                {
                    Debug.LogError("PopularityRating: Rating list not found. Try call InitPopularityData() before InitRatingList().");
                    positionInRatingList = NOT_EXIST_IN_LIST;
                }
            }
        }
        //================================================================== 
        public override void InitLocalRatingPosition()
        {
            if (native_class != null)
                positionLocal = native_class.Call<int>("setPriorityPosition");
        }
        //================================================================== 
        public override void SetModeScheduleNotify(byte mode = 0)
        {
            if (native_class != null)
                native_class.Call("setModeScheduleNotify", mode);
        }

        public override void BuildNotifications()
        {
            if (native_class != null)
                native_class.Call("buildNotification");

        }

        public override void CancelSelfNotifications()
        {
            if (native_class != null)
                native_class.Call("cancelNotify");
        }

        public override void CheckOtherLocalRatingModules()
        {
            if (native_class != null)
                native_class.Call("callCheckAllApplications");
        }

        protected override void InitNativePopularityData(string jsonData)
        {
            if (native_class != null)
                native_class.Call("loadPopularityData", jsonData);
        }
        //================================================================== 
        public override int GetStoredDataVersion()
        {
            if (native_class != null)
                return native_class.Call<int>("getStoredDataVersion");
            return base.GetStoredDataVersion();
        }

        public override void SetStoredDataVersion(int version)
        {
            if (native_class != null)
                native_class.Call("setStoredDataVersion", version);
        }

        public override void SetNotificationStyle(int style, string background)
        {
            if (native_class != null)
                native_class.Call("setNotificationStyle", style, background);
        }
        //================================================================== 
        public override string[] GetInstalledAlias()
        {
            if (native_class != null)
            {
                string joinList = native_class.Call<string>("getInstalledList");
                // The plugin returns names joined by newlines, e.g. "a\nb" gives ["a","b"]; an
                // empty string gives one empty entry.
                return joinList.Split('\n');
            }
            return base.GetInstalledAlias();
        }
        //==================================================================
        public override string GetPopularityDataPath()
        {
            // The plugin decides where the cache file lives; the base path is used only without a
            // native object.
            if (native_class != null)
                return native_class.Call<string>("getPopularityDataPath");
            return base.GetPopularityDataPath();
        }
        //================================================================== 
        public override void SetNotificationText(string title, string message)
        {
            if (native_class != null)
                native_class.Call("setNotificationText", title, message);
        }

        /// <summary>
        /// Clears any text set through SetNotificationText on the plugin side.
        /// </summary>
        public override void SetNotificationTextFromServer()
        {
            if (native_class != null)
                native_class.Call("clearNotificationText");
        }

        public override void SetBrandName(string brandName)
        {
            if (native_class != null)
                native_class.Call("setBrandName", brandName);
        }
        //================================================================== 
        public override void Dispose()
        {
            if (native_class != null)
            {
                // Nulled after disposal, so a second Dispose does nothing and later calls take the
                // fallback paths.
                native_class.Dispose();
                native_class = null;
            }
        }
        //==================================================================
        public static void SetLanguage(Languages.Language lang)
        {
            try
            {
                // The class handle is disposed right after the static call; any failure is logged,
                // not thrown back to the language event.
                using (var pluginClass = new AndroidJavaClass(native_class_name))
                {
                    pluginClass.CallStatic("setSelectedLanguage", lang.ToString());
                }
            }
            catch (Exception ex) { Utils.LogException(ex, $"PopularityData: {native_class_name} class not found!\n"); }
        }
        //==================================================================
    }
}
