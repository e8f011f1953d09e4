// Stand-in for the Google Mobile Ads plugin (GoogleMobileAds.Api): the members the AdMob providers
// call. Ads load, fail and show through AdSdk.StandInAds (see there); events come on the main thread.
using System;
using System.Collections.Generic;
using AdSdk;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static string appId { get; private set; }
        public static void Initialize(string appId)
        {
            MobileAds.appId = appId;
            UnityEngine.Debug.Log("AdSdk: GoogleMobileAds initialized for " + appId);
        }
        /// <summary>
        /// Empty here; in the plugin it sets whether the iOS app pauses while a full-screen ad is
        /// shown.
        /// </summary>
        public static void SetiOSAppPauseOnBackground(bool pause) { }
    }

    public class AdRequest
    {
        public bool childDirected { get; private set; }
        public readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();
            public Builder TagForChildDirectedTreatment(bool tag) { request.childDirected = tag; return this; }
            public Builder AddExtra(string key, string value) { request.extras[key] = value; return this; }
            public AdRequest Build() => request;
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize(-1, -1);
        public int Width { get; }
        public int Height { get; }
        public AdSize(int width, int height) { Width = width; Height = height; }
        public override string ToString() => Width < 0 ? "smart" : Width + "x" + Height;
    }

    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>A banner; like the plugin's, it is on screen from its creation until hidden.</summary>
    public class BannerView
    {
        const string sdk = "GoogleMobileAds";
        readonly string unit;
        readonly AdSize size;
        AdPosition position;
        bool loaded, visible = true, destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize size, AdPosition position) { unit = adUnitId; this.size = size; this.position = position; }

        public void LoadAd(AdRequest request)
        {
            StandInAds.Load(sdk, "banner", unit, () =>
            {
                if (destroyed) return;
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
                if (visible) StandInAds.Banner(sdk, unit, true, position + " " + size);
            }, error => { if (!destroyed) OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = error }); });
        }

        public void SetPosition(AdPosition position)
        {
            this.position = position;
            if (loaded && visible) StandInAds.Banner(sdk, unit, true, position + " " + size);
        }

        public void Show() => SetVisible(true);
        public void Hide() => SetVisible(false);

        void SetVisible(bool on)
        {
            if (visible == on || destroyed) return;
            visible = on;
            if (loaded) StandInAds.Banner(sdk, unit, on, position + " " + size);
        }

        public void Destroy()
        {
            if (loaded && visible && !destroyed) StandInAds.Banner(sdk, unit, false, null);
            destroyed = true;
        }

        /// <summary>
        /// A fixed name once loaded, and null before; in the plugin it names the mediation adapter
        /// of the network that actually served the ad.
        /// </summary>
        public string MediationAdapterClassName() => loaded ? "StandIn.GoogleMobileAdsAdapter" : null;
    }

    public class InterstitialAd
    {
        const string sdk = "GoogleMobileAds";
        readonly string unit;
        bool loaded, destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) { unit = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            StandInAds.Load(sdk, "interstitial", unit, () =>
            {
                if (destroyed) return;
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }, error => { if (!destroyed) OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = error }); });
        }

        public bool IsLoaded() => loaded && !destroyed;

        /// <summary>Shows the loaded ad once; it is used up then.</summary>
        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            StandInAds.Show(sdk, "interstitial", unit, watched => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }

        public void Destroy() { destroyed = true; }

        /// <summary>
        /// The same fixed name even before any ad has loaded.
        /// </summary>
        public string MediationAdapterClassName() => "StandIn.GoogleMobileAdsAdapter";
    }

    /// <summary>The plugin's one rewarded video object; the unit is given with each load.</summary>
    public class RewardBasedVideoAd
    {
        const string sdk = "GoogleMobileAds";
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
        string unit;
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        RewardBasedVideoAd() { }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            unit = adUnitId;
            StandInAds.Load(sdk, "rewarded", unit, () =>
            {
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }, error => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = error }));
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            StandInAds.Show(sdk, "rewarded", unit, watched =>
            {
                // The reward is always type "reward" and amount 1 here; in the plugin it carries
                // the type and amount set up for the ad unit.
                if (watched) OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        public string MediationAdapterClassName() => "StandIn.GoogleMobileAdsAdapter";
    }
}
