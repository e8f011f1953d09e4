// Stand-in for the Chartboost SDK (ChartboostSDK): the members the Chartboost provider calls.
// Ads load, fail and show through AdSdk.StandInAds; results come as the SDK's static events.
using System;
using System.Collections.Generic;
using AdSdk;

namespace ChartboostSDK
{
    public sealed class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");
        readonly string name;
        CBLocation(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public enum CBImpressionError { Internal, NoAdFound, ErrorDisplayingView }
    public enum CBClickError { Internal }
    public enum CBPIDataUseConsent { YesBehavioral, NoBehavioral }

    public static class Chartboost
    {
        const string sdk = "Chartboost";
        static readonly HashSet<CBLocation> inters = new HashSet<CBLocation>(), rewardeds = new HashSet<CBLocation>();

        public static event Action<bool> didInitialize;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial, didFailToLoadRewardedVideo;
        public static event Action<CBLocation> didDismissInterstitial, didClickInterstitial, didCacheInterstitial;
        public static event Action<CBLocation> didDismissRewardedVideo, didClickRewardedVideo, didCacheRewardedVideo, willDisplayVideo;
        public static event Func<CBLocation, bool> shouldDisplayInterstitial, shouldDisplayRewardedVideo;
        public static event Action<CBLocation, CBClickError> didFailToRecordClick;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;

        public static CBPIDataUseConsent consent { get; private set; }

        /// <summary>Initialises after the load delay (didInitialize).</summary>
        public static void CreateWithAppId(string appId, string appSignature)
        {
            // Ignores the app id and signature and always reports success after the delay; the
            // Chartboost SDK checks them and can report false to didInitialize.
            StandInAds.After(StandInAds.LoadDelay, () => didInitialize?.Invoke(true));
        }

        public static void setPIDataUseConsent(CBPIDataUseConsent value) { consent = value; }
        /// <summary>
        /// Empty here; in the SDK this setting decides whether interstitials are requested during
        /// the app's first session.
        /// </summary>
        public static void setShouldRequestInterstitialsInFirstSession(bool value) { }
        /// <summary>
        /// Empty here, so after a show nothing is cached again until the caller asks; in the SDK,
        /// with auto caching on, it fetches the next ad by itself.
        /// </summary>
        public static void setAutoCacheAds(bool value) { }

        public static void cacheInterstitial(CBLocation location)
        {
            StandInAds.Load(sdk, "interstitial", location.ToString(), () => { inters.Add(location); didCacheInterstitial?.Invoke(location); },
                error => didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound));
        }
        public static bool hasInterstitial(CBLocation location) => inters.Contains(location);

        /// <summary>Asks shouldDisplayInterstitial first; shown until the host closes it.</summary>
        public static void showInterstitial(CBLocation location)
        {
            if (!inters.Contains(location) || (shouldDisplayInterstitial != null && !shouldDisplayInterstitial(location))) return;
            inters.Remove(location);
            StandInAds.Show(sdk, "interstitial", location.ToString(), watched => didDismissInterstitial?.Invoke(location));
        }

        public static void cacheRewardedVideo(CBLocation location)
        {
            StandInAds.Load(sdk, "rewarded", location.ToString(), () => { rewardeds.Add(location); didCacheRewardedVideo?.Invoke(location); },
                error => didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound));
        }
        public static bool hasRewardedVideo(CBLocation location) => rewardeds.Contains(location);

        public static void showRewardedVideo(CBLocation location)
        {
            if (!rewardeds.Contains(location) || (shouldDisplayRewardedVideo != null && !shouldDisplayRewardedVideo(location))) return;
            rewardeds.Remove(location);
            willDisplayVideo?.Invoke(location);
            StandInAds.Show(sdk, "rewarded", location.ToString(), watched =>
            {
                if (watched) didCompleteRewardedVideo?.Invoke(location, 1);
                didDismissRewardedVideo?.Invoke(location);
            });
        }
    }
}
