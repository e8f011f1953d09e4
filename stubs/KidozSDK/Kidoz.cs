// Stand-in for the Kidoz SDK (KidozSDK.Kidoz): the members the Kidoz provider calls. Ads load, fail
// and show through AdSdk.StandInAds; results come as the SDK's static events (string arguments).
using System;
using AdSdk;

namespace KidozSDK
{
    public class Kidoz
    {
        const string sdk = "Kidoz";
        public enum BANNER_POSITION { TOP, BOTTOM, TOP_LEFT, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_RIGHT }

        public static Kidoz Instance { get; private set; }
        public static event Action<string> initSuccess, initError;
        public static event Action<string> bannerReady, bannerError, bannerNoOffers, bannerContentLoaded, bannerContentLoadFailed;
        public static event Action<string> interstitialOpen, interstitialClose, interstitialReady, interstitialOnLoadFail, interstitialOnNoOffers;
        public static event Action<string> onRewardedDone, rewardedOpen, rewardedClose, rewardedReady, rewardedOnLoadFail, rewardedOnNoOffers;

        static bool banner_loaded, inter_loaded, rewarded_loaded;
        static BANNER_POSITION banner_position;

        public static Kidoz Create() => Instance = Instance ?? new Kidoz();
        public static void SetiOSAppPauseOnBackground(bool pause) { }

        /// <summary>Initialises after the load delay (initSuccess).</summary>
        public static void init(string publisherId, string token)
        {
            // Only initSuccess is ever raised here, after the load delay and with the publisher
            // id. The token is not read and initError never fires, whereas the SDK reports a
            // failed initialisation through initError.
            StandInAds.After(StandInAds.LoadDelay, () => initSuccess?.Invoke(publisherId));
        }

        public static void loadBanner(bool autoShow, BANNER_POSITION position)
        {
            banner_position = position;
            StandInAds.Load(sdk, "banner", "banner", () => { banner_loaded = true; bannerReady?.Invoke(""); if (autoShow) showBanner(); },
                error => bannerNoOffers?.Invoke(error));
        }
        public static void setBannerPosition(BANNER_POSITION position) { banner_position = position; }
        public static void showBanner() { if (banner_loaded) StandInAds.Banner(sdk, "banner", true, banner_position.ToString()); }
        public static void hideBanner() { if (banner_loaded) StandInAds.Banner(sdk, "banner", false, null); }

        public static bool getIsInterstitialLoaded() => inter_loaded;
        public static void loadInterstitialAd(bool autoShow)
        {
            // autoShow is ignored here, so the interstitial waits for showInterstitial, while the
            // SDK with autoShow set shows it once it loads.
            StandInAds.Load(sdk, "interstitial", "interstitial", () => { inter_loaded = true; interstitialReady?.Invoke(""); },
                error => interstitialOnNoOffers?.Invoke(error));
        }
        public static void showInterstitial()
        {
            if (!inter_loaded) return;
            inter_loaded = false;
            interstitialOpen?.Invoke("");
            StandInAds.Show(sdk, "interstitial", "interstitial", watched => interstitialClose?.Invoke(""));
        }

        public static bool getIsRewardedLoaded() => rewarded_loaded;
        public static void loadRewardedAd(bool autoShow)
        {
            StandInAds.Load(sdk, "rewarded", "rewarded", () => { rewarded_loaded = true; rewardedReady?.Invoke(""); },
                error => rewardedOnNoOffers?.Invoke(error));
        }
        public static void showRewarded()
        {
            if (!rewarded_loaded) return;
            rewarded_loaded = false;
            rewardedOpen?.Invoke("");
            StandInAds.Show(sdk, "rewarded", "rewarded", watched =>
            {
                if (watched) onRewardedDone?.Invoke("");
                rewardedClose?.Invoke("");
            });
        }
    }
}
