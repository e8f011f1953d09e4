/*
 * Gives the game one settings object, loaded lazily, and a progress switch stored in PlayerPrefs.
 * The first read of settings loads the asset from Resources and keeps it in a static field, and
 * later reads return that same object. ManagerGoogle, for one, reads its debug flag from it on
 * every log call.
 */
using System;
using UnityEngine;

namespace OBTAVEL
{
    public static class OBTAVELSettings
    {
        const string resources_path = "OBTAVELSettings";
        const string unlocked_progress_pref = "OBTAVELUnlockedProgress";

        static OBTAVELSettingsData data;

        /// <summary>
        /// The settings asset Resources/OBTAVELSettings; defaults if it is missing.
        /// </summary>
        public static OBTAVELSettingsData settings
        {
            get
            {
                if (data == null)
                {
                    data = Resources.Load<OBTAVELSettingsData>(resources_path);
                    // When the asset is missing, a new instance carrying the field defaults below
                    // is kept instead, so later reads reuse it and do not search Resources again.
                    if (data == null)
                    {
                        Debug.LogWarning("OBTAVELSettings: Resources/" + resources_path + " not found, defaults are used");
                        data = ScriptableObject.CreateInstance<OBTAVELSettingsData>();
                    }
                }
                return data;
            }
        }

        /// <summary>
        /// Progress unlocked for testing, kept in PlayerPrefs.
        /// </summary>
        public static bool isUnlockedProgress
        {
            // Any stored value other than 1 counts as locked, and a missing key reads as 0.
            get { return PlayerPrefs.GetInt(unlocked_progress_pref, 0) == 1; }
            set
            {
                PlayerPrefs.SetInt(unlocked_progress_pref, value ? 1 : 0);
                // Like the other PlayerPrefs writers in this code, it hands the save to
                // NextFrameCall.SavePrefs.
                NextFrameCall.SavePrefs();
            }
        }
    }

    public class OBTAVELSettingsData : ScriptableObject
    {
        [Serializable]
        public class ProviderSettings
        {
            public string param;
            public string value;
        }

        public bool ads_manager_debug;
        public bool manager_google_debug;
        public bool audio_controller_debug;
        public bool experimental_logic;
        /// <summary>
        /// This is the only flag that defaults to true, which matters when the missing-asset
        /// fallback is in use.
        /// </summary>
        public bool advanced_ads_children_tagged = true;
        public bool advanced_ads_for_families;
        /// <summary>
        /// These arrays start empty rather than null, so code reading a fallback instance gets zero
        /// entries.
        /// </summary>
        public ProviderSettings[] android_provider_settings = new ProviderSettings[0];
        public ProviderSettings[] ios_provider_settings = new ProviderSettings[0];
        public IAP.ProductProperties[] products_SKU = new IAP.ProductProperties[0];
        public string analytics_id = "";
        /// <summary>
        /// Group of the promoted applications; "main" is the company's own.
        /// </summary>
        public string ads_target_group = "main";
        /// <summary>
        /// Style number of the popularity notifications, as the native plugin takes it.
        /// </summary>
        public int popul_notify_style;
        public string popul_notify_background_res = "";
    }
}
