namespace OBTAVEL
{
    using UnityEngine;
    using OBTAVEL;
    using System;

    /// <summary>
    /// Notification builder. Use it by Unity Event (@Awake).
    /// </summary>
    [AddComponentMenu("Miscellaneous/Notification Builder")]
    public class NotificationBuilder : MonoBehaviour
    {
        [Serializable]
        public class LocalizedNotify
        {
            public Languages.Language lang;
            public string title;
            public string message;
        }

        public string prefsIndicatorName;
        public bool awakeBuild = true;
        public NativeNotifications.Builder info;
        public LocalizedNotify[] localizedText;

        protected void Awake()
        {
            // Delays scheduling by three seconds after startup.
            if (awakeBuild)
                DelayedCallHandler.Invoke(this, Build, 3f, false, true);
        }

        public void Build()
        {
            // A repeating notification is only scheduled once per device: the prefs key, written
            // when it is scheduled, blocks any later call.
            bool oncePerDevice = (info.repeatRate != 0) && !string.IsNullOrEmpty(prefsIndicatorName);
            if (oncePerDevice && PlayerPrefs.HasKey(prefsIndicatorName))
                return;

            var userLocale = Languages.GetLanguage();
            var text = SelectText(userLocale);

            if (text == null)
            {
                Debug.LogError("NotificationBuilder: localized text for " + userLocale + " not found.");
                return;
            }

            if (oncePerDevice)
                PlayerPrefs.SetString(prefsIndicatorName, "1");

            TimeSpan dayOffset = TimeSpan.FromDays(1);
            var todayMidnight = DateTime.Today + dayOffset;
            // Here the serialized targetTime is read as minutes after the next midnight, e.g. 600
            // gives 10:00 tomorrow; the builder gets the real epoch time only while it builds.
            long minutes = info.targetTime;
            info.TargetTime(todayMidnight + TimeSpan.FromMinutes(minutes));
            info.title = text.title;
            info.message = text.message;
            info.Build();
            info.targetTime = minutes;
        }

        //Get locale notification
        public LocalizedNotify SelectText(Languages.Language lang)
        {
            for (int pos = 0; pos < localizedText.Length; pos++)
            {
                if (localizedText[pos].lang == lang)
                    return localizedText[pos];
            }

            var main = Languages.GetMainLanguage();
            if (lang != main)
                return SelectText(main);
            else
                return null;
        }
    }
}
