using System;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// The game's way to the ad mediation (AdsInterop.manager): it starts the manager after the
    /// first scene, and gives banners, the interstitial with its delay, the rewarded video and
    /// consent. With no manager set every call does nothing and answers false.
    /// </summary>
    public static class ManagerGoogle
    {
        /// <summary>
        /// Seconds, unscaled, from the last interstitial (or launch) before the next one may show.
        /// </summary>
        const float interstitial_delay = 30f;

        public static SmallBannerAdLifecycle small_banner_lifecycle;
        public static NativeBannerAdLifecycle native_banner_lifecycle;

        public static event Action<bool> OnAdsEnabled;
        public static event Action OnInterstitialClosed;
        public static event Action OnRewardedClosed;

        static readonly bool ads_enabled = true;
        static float last_interstitial_time;
        static Action rewarded_success, rewarded_fail;
        static bool rewarded_completed;

        static ManagerGoogle()
        {
            AdsInterop.OnInterstitialClosed += InterstitialClosed;
            AdsInterop.OnRewardedCompleted += () => rewarded_completed = true;
            AdsInterop.OnRewardedClosed += RewardedClosed;
        }

        static IAdsManager manager { get { return AdsInterop.manager; } }

        static void Log(string message)
        {
            if (OBTAVELSettings.settings.manager_google_debug)
                Debug.Log("@ ManagerGoogle @ " + message);
        }

        /// <summary>
        /// Starts the mediation once the static awakes (AdsManager's among them) have run.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void InitAds()
        {
            last_interstitial_time = Time.unscaledTime;
            if (manager == null)
                return;
            Log("InitAds, ads enabled: " + ads_enabled);
            manager.InitAds(ads_enabled);
        }

        public static bool IsAdmobEnabled()
        {
            return ads_enabled;
        }

        public static void SetConsent(bool consent)
        {
            if (manager != null) manager.SetConsent(consent);
        }

        public static void ShowSmallBanner()
        {
            if (manager != null) Log("Small banner shown: " + manager.ShowAd(AdType.Banner));
        }

        /// <summary>
        /// The banner goes at once; the flag is taken for the callers that pass it.
        /// </summary>
        public static void HideSmallBanner(bool immediately = false)
        {
            if (manager != null) Log("Small banner hidden: " + manager.HideAd(AdType.Banner));
        }

        public static void ShowNativeBanner()
        {
            if (manager != null) Log("Native banner shown: " + manager.ShowAd(AdType.Native));
        }

        public static void HideNativeBanner(bool immediately)
        {
            if (manager != null) Log("Native banner hidden: " + manager.HideAd(AdType.Native));
        }

        /// <summary>
        /// Moves or resizes the small banner: it is hidden and requested again for the new place.
        /// </summary>
        public static void RefreshSmallBanner(AdPosition position, AdSize size)
        {
            Log("Small banner refresh " + position + " " + size);
            AdsInterop.RefreshBannerAd(position, size);
        }

        /// <summary>
        /// The mediation has no native banner to move, so this only logs.
        /// </summary>
        public static void RefreshNativeBanner(AdPosition position, AdSize size)
        {
            Log("Native banner refresh " + position + " " + size);
        }

        public static bool IsInterDelayPassed()
        {
            return Time.unscaledTime - last_interstitial_time >= interstitial_delay;
        }

        /// <summary>
        /// Starts the delay again, as if an interstitial had just been shown.
        /// </summary>
        public static void ResetLastInterstitialTime()
        {
            last_interstitial_time = Time.unscaledTime;
        }

        /// <summary>
        /// Shows a loaded interstitial; with_delay refuses it until the delay has passed. Every
        /// caller shows it before a scene load (beforeLoad), while the screen is dark.
        /// </summary>
        public static bool ShowInterstitial(bool with_delay, bool beforeLoad)
        {
            if (manager == null || !ads_enabled || (with_delay && !IsInterDelayPassed()))
                return false;
            bool shown = manager.ShowAd(AdType.Interstitial);
            Log("Show interstitial: " + shown);
            if (shown)
                last_interstitial_time = Time.unscaledTime;
            return shown;
        }

        static void InterstitialClosed()
        {
            last_interstitial_time = Time.unscaledTime;
            if (OnInterstitialClosed != null) OnInterstitialClosed();
        }

        /// <summary>
        /// Shows a loaded rewarded video; when it closes, success runs if it was watched to the
        /// end, fail otherwise. False when none is loaded.
        /// </summary>
        public static bool TryShowRewardedVideoAd(Action success, Action fail)
        {
            if (manager == null)
                return false;
            rewarded_success = success;
            rewarded_fail = fail;
            rewarded_completed = false;
            bool shown = manager.ShowAd(AdType.Rewarded);
            Log("Show rewarded: " + shown);
            if (!shown)
                rewarded_success = rewarded_fail = null;
            return shown;
        }

        static void RewardedClosed()
        {
            Action result = rewarded_completed ? rewarded_success : rewarded_fail;
            rewarded_success = rewarded_fail = null;
            rewarded_completed = false;
            if (result != null) result();
            if (OnRewardedClosed != null) OnRewardedClosed();
        }
    }
}
