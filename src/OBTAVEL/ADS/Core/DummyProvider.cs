/*
 * Simulates an ad network inside the Unity Editor. FindCreateProviders binds its static Create for
 * providers with net "Dummy", and Create builds a persistent GameObject only in the Editor. Init
 * must come before SetLocation or SetConsent. Each format's listener must be set through
 * IAdAgentFactory before that format is requested or shown, since those paths call the stored
 * listener. RequestAd flips ready flags and fires load callbacks, optionally delayed and with
 * random failures. OnGUI draws banners and full-screen buttons that stand in for user actions on
 * interstitial and rewarded ads.
 */
using System;
using UnityEngine;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core;

#pragma warning disable 0109

namespace OBTAVEL.ADS.Core
{
    [AddComponentMenu("")]
    [AdsProviderNetAttribute("Dummy")]
    public class DummyProvider : MonoBehaviour, IAdProvider, IAdAgentFactory
    {
        /// <summary>
        /// Seconds DelayedCallHandler waits before a banner or rewarded response; interstitial
        /// requests ignore it.
        /// </summary>
        public float request_delay = 0f;
        /// <summary>
        /// A request fails when Random.value exceeds this value, so 0.9 gives about one failure in
        /// ten and 1 gives none.
        /// </summary>
        [Range(0.1f, 1f)] public float fail_percent = 0.9f;

        public bool banner_visible;
        public bool banner_ready;

        [Header("Banner")] public AdSize banner_size = AdSize.Standard_banner_320x50;
        public AdPosition banner_position = AdPosition.BottomCenter;

        public bool native_visible;

        [Header("Native Banner")] public AdSize native_size = AdSize.Native_banner_minimal_320x80;
        public AdPosition native_position = AdPosition.BottomCenter;

        [Header("Interstitial")] public bool interstitial_ready;

        public bool interstitial_visible;

        [Header("Rewarded")] public bool rewarded_ready;
        public bool rewarded_visible;

        private IBannerListener bannerListener;
        private IInterstitialListener interstitialListener;
        private IRewardedListener rewardedListener;
        private IAdProviderListener listener;

        public string label;


        public void OnGUI()
        {
            if (Application.isEditor)
            {
                // Banners are drawn only when they are both visible and loaded.
                if (banner_visible && banner_ready)
                    AdUtils.DrawBannerRectGUI(banner_size, banner_position, 0f, default(Color), label + " BANNER_AD ");
                if (native_visible)
                    AdUtils.DrawBannerRectGUI(native_size, native_position, 0f, default(Color), label + " NATIVE_AD ");

                // The interstitial is one full-screen button. Pressing it reports a click, then
                // closed, and clears the ready flag, so a new request is needed.
                if (interstitial_visible &&
                    GUI.Button(new Rect(0, 0, Screen.width, Screen.height), label + "Close\n\ninterstitial"))
                {
                    interstitial_visible = false;
                    interstitial_ready = false;
                    interstitialListener.OnClick();
                    interstitialListener.OnClosed();
                }

                // The top half closes without a reward (OnClosed only). The bottom half reports a
                // click, then completion, then closed.
                if (rewarded_visible)
                {
                    if (GUI.Button(new Rect(0, 0, Screen.width, Screen.height * 0.5f), label + "Close\n\nrewarded"))
                    {
                        rewarded_visible = false;
                        rewardedListener.OnClosed();
                        rewarded_ready = false;
                    }

                    if (GUI.Button(new Rect(0, Screen.height * 0.5f, Screen.width, Screen.height * 0.5f),
                        label + "Complete\n\nrewarded"))
                    {
                        rewarded_visible = false;
                        rewarded_ready = false;
                        rewardedListener.OnClick();
                        rewardedListener.OnCompleted();
                        rewardedListener.OnClosed();
                    }
                }
            }
        }

        /// <summary>
        /// Outside the Editor this returns null, so no Dummy provider exists in player builds. The
        /// GameObject survives scene loads.
        /// </summary>
        public static IAdProvider Create()
        {
            if (Application.isEditor)
            {
                GameObject go = new GameObject(@"[Editor] Ads Provider");
                DontDestroyOnLoad(go);
                return go.AddComponent<DummyProvider>();
            }

            return null;
        }

        /// <summary>
        /// Reports successful initialization immediately, and appends the info's label to the
        /// GameObject name and the GUI captions.
        /// </summary>
        void IAdProvider.Init(MediationInfo info, IAdProviderListener listener, bool children_tagged, bool for_families)
        {
            this.listener = listener;
            listener.OnInitialized(true, this, "Dummy");
            label = info.label;
            if (!string.IsNullOrEmpty(label))
                name = name + " " + label;
        }

        void IAdProvider.SetLocation(string location)
        {
            listener.Log("Dummy Update Location " + location);
        }

        void IAdProvider.SetConsent(bool consent)
        {
            listener.Log("Dummy Update consent " + consent);
        }

        bool IAdAgentFactory.TrySetBannerListener(IBannerListener listener)
        {
            this.bannerListener = listener;
            return true;
        }

        bool IAdAgentFactory.TrySetInterListener(IInterstitialListener listener)
        {
            this.interstitialListener = listener;
            return true;
        }

        bool IAdAgentFactory.TrySetRewardedListener(IRewardedListener listener)
        {
            this.rewardedListener = listener;
            return true;
        }

        bool IAdProvider.RequestAd(AdType type, bool position_changed, bool size_changed)
        {
            Action response;
            switch (type)
            {
                // Interstitials load synchronously, so OnLoaded fires before RequestAd returns.
                case AdType.Interstitial:
                    interstitial_ready = false;
                    interstitial_ready = true;
                    this.interstitialListener.OnLoaded();
                    return true;
                case AdType.Rewarded:
                    rewarded_ready = false;
                    // On success, the flag-setting lambda and the listener's OnLoaded are combined
                    // into one delegate, so the ready flag is true before OnLoaded runs. On
                    // failure, the flag stays false and OnFailedToLoad receives "No Fill".
                    response = () =>
                    {
                        rewarded_ready = true;
                        return;
                    };
                    if (UnityEngine.Random.value > fail_percent)
                        response = () => { this.rewardedListener.OnFailedToLoad("No Fill"); };
                    else
                        response += this.rewardedListener.OnLoaded;

                    DelayedCallHandler.Invoke(this, response, request_delay, true, true);
                    return true;
                case AdType.Banner:
                    // Position and size are read from the banner listener on every request, so
                    // TrySetBannerListener must have been called first.
                    banner_position = bannerListener.GetPosition();
                    banner_size = bannerListener.GetSize();
                    banner_ready = false;
                    response = () =>
                    {
                        banner_ready = true;
                        return;
                    };
                    if (UnityEngine.Random.value > fail_percent)
                        response = () => { bannerListener.OnFailedToLoad("No Fill"); };
                    else
                        response += this.bannerListener.OnLoaded;

                    DelayedCallHandler.Invoke(this, response, request_delay, true, true);
                    return true;
                // Native and other types are not requested and return false, yet IsAdReady reports
                // them as ready.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only hides banner and native ads and keeps their ready flags. Interstitial and rewarded
        /// ads are left as they are.
        /// </summary>
        void IAdProvider.DisposeAd(AdType type)
        {
            switch (type)
            {
                case AdType.Banner:
                    banner_visible = false;
                    break;
                case AdType.Native:
                    native_visible = false;
                    break;
            }
        }

        bool IAdProvider.IsAdReady(AdType type)
        {
            switch (type)
            {
                case AdType.Interstitial:
                    return interstitial_ready;
                case AdType.Rewarded:
                    return rewarded_ready;
                case AdType.Banner:
                    return banner_ready;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Interstitial and rewarded ads stay visible until one of the OnGUI buttons is pressed,
        /// because HideAd does not close them.
        /// </summary>
        void IAdProvider.ShowAd(AdType type)
        {
            switch (type)
            {
                case AdType.Banner:
                    banner_visible = true;
                    break;
                case AdType.Native:
                    native_visible = true;
                    break;
                case AdType.Interstitial:
                    interstitial_visible = true;
                    interstitialListener.OnShown();
                    break;
                case AdType.Rewarded:
                    rewarded_visible = true;
                    rewardedListener.OnShown();
                    break;
            }
        }

        void IAdProvider.HideAd(AdType type)
        {
            switch (type)
            {
                case AdType.Banner:
                    banner_visible = false;
                    break;
                case AdType.Native:
                    native_visible = false;
                    break;
            }
        }

        /// <summary>
        /// Returns the same name for every ad type.
        /// </summary>
        string IAdProvider.GetMediationName(AdType type)
        {
            return "DummyMediation";
        }
    }
}
#pragma warning restore 0109
