// Stand-in for the InMobi plugin (InMobiAds.Api): the members the InMobi provider calls.
// Ads load, fail and show through AdSdk.StandInAds; results come as the plugin's events.
using System;
using AdSdk;

namespace InMobiAds.Api
{
    public enum InMobiAdPosition { BottomCenter, BottomLeft, BottomRight, TopCenter, TopLeft, TopRight }

    public class AdLoadFailedEventArgs : EventArgs { public string Error { get; set; } }
    public class AdRewardActionCompletedEventArgs : EventArgs { }

    public class InMobiPlugin
    {
        public string accountId { get; }
        public bool consent { get; private set; }
        public InMobiPlugin(string accountId, bool consent) { this.accountId = accountId; this.consent = consent; }
        public void SetLogLevel(string level) { }
        public void SetConsent(bool consent) { this.consent = consent; }
    }

    /// <summary>What the ad kinds share: one placement, loaded once.</summary>
    public abstract class StandInAd
    {
        protected const string sdk = "InMobi";
        protected readonly string placement;
        protected bool loaded;
        public event EventHandler OnAdLoadSucceeded;
        public event EventHandler<AdLoadFailedEventArgs> OnAdLoadFailed;
        public event EventHandler OnUserLeftApplication;
        protected StandInAd(string placement) { this.placement = placement; }
        protected void Load(string kind)
        {
            StandInAds.Load(sdk, kind, placement, () => { loaded = true; OnAdLoadSucceeded?.Invoke(this, EventArgs.Empty); },
                error => OnAdLoadFailed?.Invoke(this, new AdLoadFailedEventArgs { Error = error }));
        }
    }

    public class BannerAd : StandInAd
    {
        readonly string where;
        bool destroyed;
        public BannerAd(string placement, int width, int height, int position) : base(placement) { where = (InMobiAdPosition)position + " " + width + "x" + height; }
        public void LoadAd() => Load("banner");
        public void ShowAd() { if (loaded && !destroyed) StandInAds.Banner(sdk, placement, true, where); }
        public void HideAd() { if (loaded && !destroyed) StandInAds.Banner(sdk, placement, false, null); }
        public void DestroyAd() { destroyed = true; }
    }

    public class InterstitialAd : StandInAd
    {
        public event EventHandler OnAdDismissed, OnAdReceived, OnAdDisplayFailed, OnAdWillDisplay;
        public InterstitialAd(string placement) : base(placement) { }
        public void LoadAd() { Load(Kind); }
        public bool isReady() => loaded;
        protected virtual string Kind => "interstitial";

        public void Show()
        {
            if (!loaded) { OnAdDisplayFailed?.Invoke(this, EventArgs.Empty); return; }
            loaded = false;
            OnAdWillDisplay?.Invoke(this, EventArgs.Empty);
            StandInAds.Show(sdk, Kind, placement, watched =>
            {
                if (watched) Watched();
                OnAdDismissed?.Invoke(this, EventArgs.Empty);
            });
        }
        protected virtual void Watched() { }
    }

    public class RewardedVideoAd : InterstitialAd
    {
        public event EventHandler<AdRewardActionCompletedEventArgs> OnAdRewardActionCompleted;
        public RewardedVideoAd(string placement) : base(placement) { }
        protected override string Kind => "rewarded";
        protected override void Watched() => OnAdRewardActionCompleted?.Invoke(this, new AdRewardActionCompletedEventArgs());
    }
}
