/*
 * AdMob provider for banners and interstitials. ProcessParams reports success when either unit id
 * is present. TrySetBannerListener and TrySetInterListener then each create a fresh agent,
 * configure it through TrySetAdParams, and expose it through GetBannerAgent and
 * GetInterstitialAgent. The banner agent wraps a BannerView, keeps it hidden after loading, and
 * drops a smart banner when the device orientation changes. The interstitial agent builds a new
 * InterstitialAd for each load, and both agents translate plugin events into AdReadyChanged,
 * AdClicked and listener callbacks.
 */
using GoogleMobileAds.Api;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;
using System;
using UnityEngine;

namespace OBTAVEL.ADS.Core.Mediation {
    [AdsProviderNet(network)]
    public class GoogleAdsProvider : GoogleBaseProvider {

        /// <summary>
        /// id of AdNetwork used for this Ads agent
        /// </summary>
        private const string network = "AdMob";

        private BannerAgent banner;
        private InterstitialAgent interstitial;
        /// <summary>
        /// Private, so instances come only from Create, which returns a new provider on every call.
        /// </summary>
        private GoogleAdsProvider() { }
        /// <summary>
        /// Forwards subscriptions to DeviceOrientationMonitor, so += and -= here register directly
        /// with the monitor and the provider keeps no handler list of its own.
        /// </summary>
        private event Action OnOrientationChanged
        {
            add { DeviceOrientationMonitor.AddListener(value); }
            remove { DeviceOrientationMonitor.RemoveListener(value); }
        }
        /// <summary>
        /// Test ad units chosen by platform; any platform other than Android gets the second value,
        /// as does the interstitial unit below.
        /// </summary>
        protected string demo_banner_ad_unit
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                    return "ca-app-pub-3940256099942544/2934735716";
                else
                    return "ca-app-pub-3940256099942544/6300978111";
            }
        }
        protected string demo_interstitial_ad_unit
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                    return "ca-app-pub-3940256099942544/4411468910";
                else
                    return "ca-app-pub-3940256099942544/1033173712";
            }
        }

        public static GoogleAdsProvider Create()
        {
            return new GoogleAdsProvider();
        }
        protected override GoogleAdsParams GetDemoParams()
        {
            // Demo params leave AppID and the rewarded unit empty. ProcessParams still succeeds
            // because the banner and interstitial units are set.
            return new GoogleAdsParams(string.Empty, demo_banner_ad_unit, demo_interstitial_ad_unit, string.Empty);
        }
        protected override void ProcessParams(string json_settings)
        {
            base.ProcessParams(json_settings);
            // At least one of the two units is enough. For example, JSON with only inter_AdUnit
            // initializes, and a banner agent set up later receives an empty unit.
            if (!string.IsNullOrEmpty(settings.banner_AdUnit) ||
                !string.IsNullOrEmpty(settings.inter_AdUnit) )
                OnInitialized(true, string.Empty);
            else
                OnInitialized(false, "init failure, not all params received");
        }
        protected override string GetNetwork()
        {
            return network;
        }
        private bool TrySetBannerAdParams()
        {
            return TrySetAdParams(banner, settings.banner_AdUnit);
        }
        private bool TrySetInterstitialAdParams()
        {
            return TrySetAdParams(interstitial, settings.inter_AdUnit);
        }

        protected override Agents.IBannerAgent GetBannerAgent() { return banner; }
        protected override Agents.IInterstitialAgent GetInterstitialAgent() { return interstitial; }

        /// <summary>
        /// Unsubscribing the previous banner first keeps the monitor from calling an agent the
        /// provider no longer holds.
        /// </summary>
        public override bool TrySetBannerListener(IBannerListener listener)
        {
            if (banner != null)
                OnOrientationChanged -= banner.OnOrientationChanged;
            banner = new BannerAgent(listener);
            if (TrySetBannerAdParams())
            {
                // Each successful call subscribes the new agent; the earlier agent's handler was
                // removed from the monitor above.
                OnOrientationChanged += banner.OnOrientationChanged;
                return true;
            }
            LogMessage("failed setting banner listener", true);
            return false;
        }
        public override bool TrySetInterListener(IInterstitialListener listener)
        {
            // The interstitial has no orientation handling, so the new agent simply takes the
            // field's place.
            interstitial = new InterstitialAgent(listener);
            if (TrySetInterstitialAdParams())
                return true;

            LogMessage("failed setting interstitial listener", true);
            return false;
        }
        #region Classes
        /// <summary>
        /// Holds at most one BannerView in its field. IsAdReady needs both a view and the inherited
        /// ad_ready flag.
        /// </summary>
        protected class BannerAgent : GoogleAdAgent, IBannerAgent
        {

            private BannerView banner;

            public BannerAgent(IBannerListener listener) : base(listener)
            {

            }

            public override bool IsAdReady()
            {
                return banner != null && (ad_ready);
            }
            /// <summary>
            /// There are three paths. A size change, or a view that is neither ready nor loading,
            /// rebuilds the view; otherwise a position change only moves the existing view; a ready
            /// ad is then re-announced. For example, position_changed=true and size_changed=false
            /// with a loaded banner moves it and calls AdReadyChanged(true) without a new request.
            /// </summary>
            public override void LoadAd(bool position_changed, bool size_changed)
            {
                GoogleMobileAds.Api.AdSize ad_size = ConvertAdSize(listener.GetSize());
                GoogleMobileAds.Api.AdPosition ad_pos = ConvertAdPosition(listener.GetPosition());
                if ( size_changed || !(IsAdReady() || ad_loading) )
                {
                    // ad size changed or no ad are prepared
                    DisposeAd();
                    // Called after DisposeAd has cleared ad_loading and ad_ready, so the base
                    // starts from a fresh state before the new request.
                    base.LoadAd(position_changed, size_changed);

                    // The new view uses the listener's current size and position. Handlers are
                    // attached before LoadAd so the result reaches this agent.
                    banner = new BannerView(ad_unit, ad_size, ad_pos);
                    // Called when an ad request failed to load.
                    banner.OnAdFailedToLoad += Banner_OnAdFailedToLoad;
                    // Called when the user should be taken out of the application due to a click on an ad.
                    banner.OnAdLeavingApplication += Banner_OnAdLeavingApplication;
                    // Called when an ad is received.
                    banner.OnAdLoaded += Banner_OnAdLoaded;
                    banner.LoadAd(GoogleAdsRequest.Build(ad_content_settings, consent));
                    // Hiding right after the request keeps the banner off screen until ShowAd is
                    // called.
                    HideAd();
                    // Returning here skips the re-announce below; readiness for a new view arrives
                    // through Banner_OnAdLoaded.
                    return;
                }
                else if (position_changed)
                {
                    // ad position changed
                    if (banner != null)
                        banner.SetPosition(ad_pos);
                    // otherwise the is ad was already ready, nothing has changed, do nothing
                }
                
                // it could be the case when only the position changed and the ad was already ready
                if (IsAdReady())
                    AdReadyChanged(true);
            }
            public void OnOrientationChanged()
            {
                // AdSize here is the project's own type. Only a smart banner that is loading or
                // ready is dropped, since its size follows the screen width; fixed sizes are kept.
                bool discard_banner = listener.GetSize().Equals(AdSize.Smart_banner) && (ad_loading || IsAdReady());
                if ( discard_banner)
                {
                    DisposeAd();
                    AdReadyChanged(false, "Orientation changed");
                }
            }
            public override void ShowAd()
            {
                if (banner != null)
                    banner.Show();
            }
            public void HideAd()
            {
                if (banner != null)
                    banner.Hide();
            }
            /// <summary>
            /// Clears both flags before Destroy. A Destroy exception is logged instead of rethrown,
            /// so LoadAd can continue building the new view.
            /// </summary>
            public override void DisposeAd()
            {
                if (banner != null)
                {
                    ad_loading = ad_ready = false;
                    try { banner.Destroy(); }
                    catch (Exception e) { Debug.LogError("banner.Destroy() exception caught: " + e.Message); }
                }
            }
            /// <summary>
            /// Empty string when there is no view; otherwise it is the adapter class name reported
            /// by the plugin.
            /// </summary>
            public override string GetMediationName()
            {
                return banner != null ? banner.MediationAdapterClassName() : string.Empty;
            }

            /// <summary>
            /// CenterTop, CenterBottom and Center all become Center, and any value not listed falls
            /// back to Bottom.
            /// </summary>
            private GoogleMobileAds.Api.AdPosition ConvertAdPosition(AdPosition pos)
            {
                GoogleMobileAds.Api.AdPosition ad_pos = GoogleMobileAds.Api.AdPosition.Bottom;
                switch (pos)
                {
                    case AdPosition.Top:
                        ad_pos = GoogleMobileAds.Api.AdPosition.Top;
                        break;
                    case AdPosition.Top_Left:
                        ad_pos = GoogleMobileAds.Api.AdPosition.TopLeft;
                        break;
                    case AdPosition.Top_Right:
                        ad_pos = GoogleMobileAds.Api.AdPosition.TopRight;
                        break;
                    case AdPosition.Bottom:
                        ad_pos = GoogleMobileAds.Api.AdPosition.Bottom;
                        break;
                    case AdPosition.Bottom_Left:
                        ad_pos = GoogleMobileAds.Api.AdPosition.BottomLeft;
                        break;
                    case AdPosition.Bottom_Right:
                        ad_pos = GoogleMobileAds.Api.AdPosition.BottomRight;
                        break;
                    case AdPosition.CenterBottom:
                        ad_pos = GoogleMobileAds.Api.AdPosition.Center;
                        break;
                    case AdPosition.CenterTop:
                        ad_pos = GoogleMobileAds.Api.AdPosition.Center;
                        break;
                    case AdPosition.Center:
                        ad_pos = GoogleMobileAds.Api.AdPosition.Center;
                        break;
                }
                return ad_pos;
            }
            /// <summary>
            /// Smart_banner maps to the plugin's SmartBanner. Every other size passes its w and h,
            /// so w=320, h=50 gives a 320x50 plugin size.
            /// </summary>
            private GoogleMobileAds.Api.AdSize ConvertAdSize(AdSize ad_size)
            {
                if (ad_size == AdSize.Smart_banner)
                    return GoogleMobileAds.Api.AdSize.SmartBanner;
                return new GoogleMobileAds.Api.AdSize(ad_size.w, ad_size.h);
            }
            #region Ads Event handlers
            private void Banner_OnAdLoaded(object sender, EventArgs e)
            {
                AdReadyChanged(true);
            }
            /// <summary>
            /// Leaving the application is the only click signal the agent reports, so it becomes
            /// AdClicked.
            /// </summary>
            private void Banner_OnAdLeavingApplication(object sender, EventArgs e)
            {
                AdClicked();
            }
            private void Banner_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
            {
                AdReadyChanged(false, e.Message);
            }
            #endregion
        }
        /// <summary>
        /// Readiness comes from the plugin's IsLoaded rather than from ad_ready, so it reflects the
        /// current InterstitialAd.
        /// </summary>
        protected class InterstitialAgent : GoogleAdAgent, IInterstitialAgent
        {
            private InterstitialAd interstitial;
            public InterstitialAgent(IInterstitialListener listener):base(listener)
            {

            }
            /// <summary>
            /// ad_ready is cleared on close. The cast expects the agent to have been built with an
            /// IInterstitialListener, as TrySetInterListener does.
            /// </summary>
            public void AdClosed()
            {
                ad_ready = false;
                ((IInterstitialListener)listener).OnClosed();
            }
            public void AdShown()
            {
                ((IInterstitialListener)listener).OnShown();
            }
            public override bool IsAdReady()
            {
                return interstitial != null && interstitial.IsLoaded();
            }
            public override void LoadAd(bool position_changed, bool size_changed)
            {
                // A load is refused only while ad_loading is set; otherwise a new InterstitialAd
                // replaces the field.
                if (!ad_loading)
                {
                    base.LoadAd(position_changed, size_changed);

                    interstitial = new InterstitialAd(ad_unit);
                    interstitial.OnAdClosed += OnAdClosed;
                    interstitial.OnAdFailedToLoad += OnAdFailedToLoad;
                    interstitial.OnAdLeavingApplication += OnAdLeavingApplication;
                    interstitial.OnAdLoaded += OnAdLoaded;
                    interstitial.OnAdOpening += OnAdOpening;
                    interstitial.LoadAd(GoogleAdsRequest.Build(ad_content_settings, consent));
                }
                else
                    Debug.LogError("Can't load rewardedAd: " +
                       (ad_loading ? " another load is in  progress" : "rewarded is Null"));
            }

            public override void ShowAd()
            {
                if (interstitial != null)
                    interstitial.Show();
            }

            /// <summary>
            /// Same pattern as the banner: the flags are cleared first, then a Destroy exception is
            /// logged and not rethrown.
            /// </summary>
            public override void DisposeAd()
            {
                if (interstitial != null)
                {
                    ad_loading = ad_ready = false;
                    try { interstitial.Destroy(); }
                    catch (Exception e) { Debug.LogError("interstitial.Destroy() exception caught: " + e.Message); }
                }
            }

            public override string GetMediationName()
            {
                return interstitial != null ? interstitial.MediationAdapterClassName() : string.Empty;
            }

            #region event handlers
            /// <summary>
            /// Opening maps to AdShown, loaded and failed to AdReadyChanged, leaving the app to
            /// AdClicked, and closing to AdClosed.
            /// </summary>
            private void OnAdOpening(object sender, EventArgs e)
            {
                AdShown();
            }
            private void OnAdLoaded(object sender, EventArgs e)
            {
                AdReadyChanged(true);
            }
            private void OnAdLeavingApplication(object sender, EventArgs e)
            {
                AdClicked();
            }
            private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
            {
                AdReadyChanged(false, e.Message);
            }
            private void OnAdClosed(object sender, EventArgs e)
            {
                AdClosed();
            }
            #endregion
        }
        #endregion
    }
}
