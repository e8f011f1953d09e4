/*
 * Routes show, hide and readiness requests for banner, interstitial and rewarded ads to one
 * manager per ad type, built from loaded settings. StaticAwake registers an instance with
 * AdsInterop. InitAds records the enabled flag, subscribes EnableAds to AdsInterop.OnAdsEnabled
 * and hands CreateOrUpdateProviders to AdsSettings.Load as its callback. That callback rebuilds
 * the shared static provider array, reusing matching providers from the previous array. It then
 * rebuilds each manager, passing in the previous one. All state is static, so every instance sees
 * the same providers and managers.
 */
using OBTAVEL.ADS.Core.Mediation.Common;
using System;

namespace OBTAVEL.ADS.Core {
    sealed class AdsManager : IAdsManager {
        internal const string error_tag = "@ AdsError @ ";
        internal const float minumum_request_interval = 20f;

        /// <summary>
        /// Each manager stays null until the settings supply an index list for its type; GetManager
        /// then returns null, and the public queries return false or empty results.
        /// </summary>
        static BannerManager banner_manager;
        static InterstitialManager interstitial_manager;
        static RewardedManager rewarded_manager;

        [AwakeStatic(false)]
        public static void StaticAwake() {
            AwakeStatic.Done(typeof(AdsManager));
            ADS.AdsInterop.manager = new AdsManager();
        }

        static bool enabled;
        /// <summary>
        /// Only banner and interstitial managers are toggled here; the rewarded manager is enabled
        /// at the end of CreateOrUpdateProviders whatever the flag says.
        /// </summary>
        static void EnableAds(bool enabled) {
            Log("Enable status: " + enabled);
            AdsManager.enabled = enabled;
            if (enabled) {
                if (banner_manager != null) { banner_manager.OnEnable(); }
                if (interstitial_manager != null) { interstitial_manager.OnEnable(); }
            }
            else {
                if (banner_manager != null) { banner_manager.OnDisable(); }
                if (interstitial_manager != null) { interstitial_manager.OnDisable(); }
            }
        }

        internal const string last_info_prefs = "lastadsinfoshowmediation";
        /// <summary>
        /// Log prints only when the debug setting is on, while warnings and errors always print.
        /// </summary>
        public static void Log(string message) { if (OBTAVELSettings.settings.ads_manager_debug) { UnityEngine.Debug.Log("@ Ads @ " + message); } }
        public static void LogWarning(string message) { UnityEngine.Debug.LogWarning("@ Ads @ " + message); }
        public static void LogError(string message) { UnityEngine.Debug.LogError(error_tag + message); }

        AdManagerBase GetManager(ADS.AdType type) {
            switch (type) {
                case AdType.Banner: return banner_manager;
                case AdType.Interstitial: return interstitial_manager;
                case AdType.Rewarded: return rewarded_manager;
                default: return null;
            }
        }

        /// <summary>
        /// Indexed in the same order as settings.providers; a slot stays null when its info is
        /// null, its factory is missing or creation threw.
        /// </summary>
        public static ProviderStatus[] all_providers;
        void CreateOrUpdateProviders(AdsSettingsData settings) {
            // A missing settings object aborts the rebuild before all_providers is replaced, so
            // the previous providers stay in place.
            if (!settings) { throw new ArgumentNullException("Settings", error_tag + "initialization canceled!"); }

            MediationInfo[] infos = settings.providers;
            int len = infos.Length;
            
            // Built lazily, only once some entry actually needs a new provider;
            // FindCreateProviders fills it in the same index order as infos.
            Func<IAdProvider>[] for_create = null;

            // An existing status is reused when its info equals the new entry, with the first
            // match winning; a non-empty new settings string overwrites the stored one, and an
            // empty one keeps the old.
            ProviderStatus[] old_statuses = all_providers;
            all_providers = new ProviderStatus[len];

            for (int i = 0; i < len; i++) {
                MediationInfo info = infos[i];
                if (info == null) { continue; }

                if (old_statuses != null) {
                    for (int j = 0; j < old_statuses.Length; j++) {
                        ProviderStatus status = old_statuses[j];
                        if (status != null) {
                            if (info.Equals(status.info)) {
                                string s = info.settings;
                                if (!string.IsNullOrEmpty(s)) { status.info.settings = s; }
                                all_providers[i] = status;
                                break;
                            }
                        }
                    }
                }

                // A new provider is created only when no old status matched and the entry carries
                // a settings string (an empty string still qualifies).
                if (all_providers[i] == null && info.settings != null) {
                    if (for_create == null) {
                        for_create = new Func<IAdProvider>[len];
                        AdsSettings.FindCreateProviders(infos, for_create);
                    }

                    if (for_create[i] == null) { Log("Initialization [" + info.identifier + "] provider class are not found"); }
                    else {
                        // A throwing factory is logged, and its slot stays null so the remaining
                        // providers still load.
                        try {
                            IAdProvider provider = for_create[i]();
                            if (provider != null) { all_providers[i] = new ProviderStatus(provider, info); }
                        }
                        catch (Exception e) { Utils.LogException(e, error_tag + "Initialization " + info.identifier + " canceled"); }
                    }
                }
            }

            // The location is applied to reused and newly created providers alike.
            if (!string.IsNullOrEmpty(settings.Location)) {
                for (int i = 0; i < len; i++) {
                    ProviderStatus status = all_providers[i];
                    if (status != null) { status.provider.SetLocation(settings.Location); }
                }
            }

            int[] banner = settings.Banner;
            // The banner manager is rebuilt when a list exists and is either non-empty or
            // replacing an earlier manager, so an empty first list creates none.
            if (banner != null && (banner_manager != null || banner.Length > 0)) { banner_manager = new BannerManager(banner, all_providers, banner_manager); }

            int[] inter = settings.Interstitial;
            // Interstitial and rewarded managers are rebuilt whenever their list is non-null, even
            // when it is empty.
            if (inter != null || (inter != null && inter.Length > 0)) {
                interstitial_manager = new InterstitialManager(inter, all_providers, interstitial_manager);
            }

            int[] reward = settings.Rewarded;
            if (reward != null || (reward != null && reward.Length > 0)) {
                rewarded_manager = new RewardedManager(reward, all_providers, rewarded_manager);
            }

            if (enabled) { EnableAds(true); }
            if (rewarded_manager != null) rewarded_manager.OnEnable();
        }

        public void InitAds(bool ads_enabled) {
            // The flag is set before Load so the callback's EnableAds(true) sees it; each call
            // adds another OnAdsEnabled subscription.
            enabled = ads_enabled;
            AdsInterop.OnAdsEnabled += EnableAds;
            AdsSettings.Load(CreateOrUpdateProviders);
        }

        /// <summary>
        /// Consent is stored in settings first, then forwarded to every provider not marked
        /// NotSupported; each failure is logged on its own so the rest still receive it.
        /// </summary>
        public void SetConsent(bool consent) {
            try { AdsSettings.settings.askConsent = consent; }
            catch (Exception e) { OBTAVEL.Utils.LogException(e, error_tag); }
            for (int i = 0; i < all_providers.Length; i++) {
                try {  ProviderStatus status = all_providers[i];
                    if (status != null && status.state != AdStatus.NotSupported) {
                        status.provider.SetConsent(consent); 
                    }
                }
                catch (Exception e) { OBTAVEL.Utils.LogException(e, error_tag); }
            }
        }

        public bool ShowAd(AdType type) { var manager = GetManager(type); return manager != null && manager.Show(); }
        public bool HideAd(AdType type) { var manager = GetManager(type); return manager != null && manager.Hide(); }

        public bool IsAdLoaded(AdType type) { var manager = GetManager(type); return manager != null && manager.IsReady(); }

        /// <summary>
        /// With an active provider this reports its identifier and the manager's last mediation
        /// name. Otherwise the label is read from PlayerPrefs under last_info_prefs plus the type
        /// name, for example "lastadsinfoshowmediationBanner".
        /// </summary>
        public void GetLastInfo(AdType type, out string label, out string mediation) {
            var manager = GetManager(type);
            if (manager != null) {
                if (manager.active_index > -1) {
                    label = manager[manager.active_index].info.identifier;
                    mediation = manager.last_mediation_name;
                }
                else { label = UnityEngine.PlayerPrefs.GetString(last_info_prefs + type.ToString());
                    mediation = string.Empty;
                }
            }
            else {
                label = string.Empty;
                mediation = string.Empty;
            }
        }

        public OBTAVEL.ADS.IAdStatus[] GetStatus(AdType type) {
            var manager = GetManager(type);
            return manager != null ? manager.GetStatus() : new IAdStatus[] { };
        }
    }
}
