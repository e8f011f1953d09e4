// Stand-in for the Audience Network SDK (AudienceNetwork, AudienceNetwork.Utility): the members the
// Facebook provider calls. Ads load, fail and show through AdSdk.StandInAds (see there).
using System;
using AdSdk;
using UnityEngine;

namespace AudienceNetwork
{
    /// <summary>
    /// Each ad object loads its placement through StandInAds and counts as valid only from a
    /// successful load until Dispose. Load results that arrive after Dispose are dropped. An
    /// interstitial or rewarded video goes back to not loaded once shown, so each load allows one
    /// show. A rewarded video fires its completion action only when StandInAds reports the video as
    /// watched, and then fires its close action.
    /// </summary>
    public enum AdSize { BANNER_HEIGHT_50, BANNER_HEIGHT_90, RECTANGLE_HEIGHT_250 }

    public static class AdSettings
    {
        public static bool childDirected { get; private set; }
        public static void SetIsChildDirected(bool childDirected) { AdSettings.childDirected = childDirected; }
    }

    /// <summary>What the three ad kinds share: a placement loaded once, valid until disposed.</summary>
    public abstract class StandInAd : IDisposable
    {
        protected const string sdk = "AudienceNetwork";
        protected readonly string placement;
        protected bool loaded, disposed;
        protected StandInAd(string placementId) { placement = placementId; }
        public void Register(GameObject gameObject) { }
        public bool IsValid() => loaded && !disposed;
        protected void Load(string kind, Action didLoad, Action<string> didFail)
        {
            StandInAds.Load(sdk, kind, placement, () =>
            {
                if (disposed) return;
                loaded = true;
                didLoad?.Invoke();
            }, error => { if (!disposed) didFail?.Invoke(error); });
        }
        public virtual void Dispose() { disposed = true; }
    }

    public class AdView : StandInAd
    {
        readonly AdSize size;
        bool visible;
        public Action AdViewDidLoad;
        public Action<string> AdViewDidFailWithError;
        public Action AdViewDidClick;

        public AdView(string placementId, AdSize size) : base(placementId) { this.size = size; }
        public void LoadAd() => Load("banner", () => AdViewDidLoad(), e => AdViewDidFailWithError(e));

        /// <summary>Draws the banner with its top left corner at x, y; float.MinValue puts it off screen.</summary>
        public bool Show(double x, double y) => Show(x, y, -1, -1);
        public bool Show(double x, double y, double width, double height)
        {
            if (!IsValid()) return false;
            bool on = x > float.MinValue && y > float.MinValue;
            if (on || visible) StandInAds.Banner(sdk, placement, on, "x " + x + " y " + y + " " + size);
            visible = on;
            return true;
        }

        public override void Dispose()
        {
            if (visible && !disposed) StandInAds.Banner(sdk, placement, false, null);
            base.Dispose();
        }
    }

    public class InterstitialAd : StandInAd
    {
        public Action InterstitialAdDidLoad;
        public Action<string> InterstitialAdDidFailWithError;
        public Action InterstitialAdDidClick;
        public Action InterstitialAdDidClose;
        public Action interstitialAdActivityDestroyed;

        public InterstitialAd(string placementId) : base(placementId) { }
        public void LoadAd() => Load("interstitial", () => InterstitialAdDidLoad(), e => InterstitialAdDidFailWithError(e));

        public bool Show()
        {
            if (!IsValid()) return false;
            loaded = false;
            StandInAds.Show(sdk, "interstitial", placement, watched => InterstitialAdDidClose?.Invoke());
            return true;
        }
    }

    public class RewardedVideoAd : StandInAd
    {
        public Action RewardedVideoAdDidLoad;
        public Action<string> RewardedVideoAdDidFailWithError;
        public Action RewardedVideoAdDidClick;
        public Action RewardedVideoAdComplete;
        public Action RewardedVideoAdDidClose;
        public Action RewardedVideoAdActivityDestroyed;

        public RewardedVideoAd(string placementId) : base(placementId) { }
        public void LoadAd() => Load("rewarded", () => RewardedVideoAdDidLoad(), e => RewardedVideoAdDidFailWithError(e));

        public bool Show()
        {
            if (!IsValid()) return false;
            loaded = false;
            StandInAds.Show(sdk, "rewarded", placement, watched =>
            {
                if (watched) RewardedVideoAdComplete?.Invoke();
                RewardedVideoAdDidClose?.Invoke();
            });
            return true;
        }
    }
}

namespace AudienceNetwork.Utility
{
    public static class AdUtility
    {
        public static void Initialize() { }
        /// <summary>The screen size in pixels.</summary>
        public static double Width() => Screen.width;
        public static double Height() => Screen.height;
    }
}
