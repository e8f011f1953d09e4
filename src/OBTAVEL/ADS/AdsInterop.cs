using System;

namespace OBTAVEL.ADS
{
    /// <summary>
    /// Where the ad mediation and the rest of the code meet: the manager, the switches sent to it,
    /// and the shown/closed news it sends back. The flags are set before the "shown" events and
    /// cleared after the "closed" ones, so a listener always sees an ad on screen while hearing of it.
    /// </summary>
    public static class AdsInterop
    {
        public static IAdsManager manager { get; set; }

        public static event Action<bool> OnAdsEnabled;
        public static event Action<AdPosition, AdSize> OnRefreshBannerAd;

        public static event Action OnInterstitialShown;
        public static event Action OnInterstitialClosed;
        public static event Action OnRewardedShown;
        public static event Action OnRewardedCompleted;
        public static event Action OnRewardedClosed;

        public static bool interstitial_shown { get; private set; }
        public static bool rewarded_shown { get; private set; }

        public static void RefreshBannerAd(AdPosition position, AdSize size)
        {
            if (OnRefreshBannerAd != null) OnRefreshBannerAd(position, size);
        }

        public static void InterstitialShown()
        {
            interstitial_shown = true;
            if (OnInterstitialShown != null) OnInterstitialShown();
        }

        public static void InterstitialClosed()
        {
            if (OnInterstitialClosed != null) OnInterstitialClosed();
            interstitial_shown = false;
        }

        public static void RewardedShown()
        {
            rewarded_shown = true;
            if (OnRewardedShown != null) OnRewardedShown();
        }

        public static void RewardedCompleted()
        {
            if (OnRewardedCompleted != null) OnRewardedCompleted();
        }

        public static void RewardedClosed()
        {
            if (OnRewardedClosed != null) OnRewardedClosed();
            rewarded_shown = false;
        }

        /// <summary>
        /// A provider's ad of the type became ready or not; passed on to AdEventsListener.
        /// </summary>
        public static void SetStatus(AdType type, string identifier, bool ready)
        {
            AdEventsListener.Raise(identifier, type, ready);
        }
    }
}
