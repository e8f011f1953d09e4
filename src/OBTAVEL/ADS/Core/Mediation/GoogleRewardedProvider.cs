/*
 * AdMob rewarded-video provider built on the plugin's single shared RewardBasedVideoAd. Create
 * hands out the provider only while the static instance is unset. ProcessParams succeeds only when
 * a rewarded unit is present. TrySetRewardedListener then builds a RewardedAgent that subscribes
 * to the shared plugin object, and because that object outlives any agent, the previous agent's
 * handlers are removed first. The agent turns opening into OnShown, the reward into OnCompleted
 * and closing into OnClosed on its listener.
 */
using GoogleMobileAds.Api;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;
using System;
using UnityEngine;

namespace OBTAVEL.ADS.Core.Mediation
{

    [AdsProviderNet(network)]
    public class GoogleRewardedProvider : GoogleBaseProvider
    {

        /// <summary>
        /// id of AdNetwork used for this Ads agent
        /// </summary>
        public const string network = "AdMobRewarded";

        // prevent Multiple instantiation
        private static GoogleRewardedProvider instance = null;

        private RewardedAgent rewarded;

        private GoogleRewardedProvider() { }

        protected string demo_rewarded_ad_unit
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                    return "ca-app-pub-3940256099942544/1712485313";
                else
                    return "ca-app-pub-3940256099942544/5224354917";
            }
        }
        /// <summary>
        /// Only the first call returns a provider. Every later call gets null, not the existing
        /// instance, so callers must handle null.
        /// </summary>
        public static GoogleRewardedProvider Create()
        {
            if (instance == null)
                return instance = new GoogleRewardedProvider();
            else
                return null;
        }

        protected override void ProcessParams(string json_settings)
        {
            base.ProcessParams(json_settings);
            // Only reward_AdUnit matters here; banner and interstitial units in the same JSON are
            // ignored.
            if (!string.IsNullOrEmpty(settings.reward_AdUnit))
                OnInitialized(true, string.Empty);
            else
                OnInitialized(false, "init failure, not all params received");
        }
        protected override GoogleAdsParams GetDemoParams()
        {
            // Demo params set only the rewarded unit, which is all ProcessParams checks.
            return new GoogleAdsParams(string.Empty, string.Empty, string.Empty, demo_rewarded_ad_unit);
        }
        protected override string GetNetwork()
        {
            return network;
        }
        private bool TrySetRewardedAdParams()
        {
            return TrySetAdParams(rewarded, settings.reward_AdUnit);
        }

        protected override Agents.IRewardedAgent GetReweardedAgent() { return rewarded; }
        /// <summary>
        /// Each call creates a new agent that subscribes the same shared plugin instance again;
        /// the earlier agent is unsubscribed first, so events reach only the last one.
        /// </summary>
        public override bool TrySetRewardedListener(IRewardedListener listener)
        {
            if (rewarded != null)
                rewarded.RemoveHandlers();
            rewarded = new RewardedAgent(listener);
            if (TrySetRewardedAdParams())
                return true;

            LogMessage("failed setting rewarded listener", true);
            return false;
        }

        #region Classes

        /// <summary>
        /// Also implements IInterstitialAgent, so close and show go through interstitial listener
        /// methods. The listener passed in must therefore also be an IInterstitialListener, or the
        /// casts in AdClosed and AdShown throw.
        /// </summary>
        protected class RewardedAgent : GoogleAdAgent, IInterstitialAgent, IRewardedAgent
        {
            private RewardBasedVideoAd rewarded;
            public RewardedAgent(IRewardedListener listener) : base(listener)
            {
                // Takes the plugin's shared instance instead of creating one, so every agent sees
                // the same ad and its events. The handlers stay attached until RemoveHandlers
                // runs.
                rewarded = RewardBasedVideoAd.Instance;
                if (rewarded != null)
                {
                    rewarded.OnAdClosed += OnAdClosed;
                    rewarded.OnAdFailedToLoad += OnAdFailedToLoad;
                    rewarded.OnAdLeavingApplication += OnAdLeavingApplication;
                    rewarded.OnAdLoaded += OnAdLoaded;
                    rewarded.OnAdRewarded += OnAdRewarded;
                    rewarded.OnAdOpening += OnAdOpening;
                }
            }
            /// <summary>
            /// Must run before the agent is dropped, or the shared instance keeps calling it. It
            /// removes the same method groups the constructor attached.
            /// </summary>
            public void RemoveHandlers()
            {
                if (rewarded != null)
                {
                    rewarded.OnAdClosed -= OnAdClosed;
                    rewarded.OnAdFailedToLoad -= OnAdFailedToLoad;
                    rewarded.OnAdLeavingApplication -= OnAdLeavingApplication;
                    rewarded.OnAdLoaded -= OnAdLoaded;
                    rewarded.OnAdRewarded -= OnAdRewarded;
                    rewarded.OnAdOpening -= OnAdOpening;
                }
            }
            #region interface methods
            /// <summary>
            /// ad_ready is cleared on close so the shown ad is not reported as ready again.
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
            public void AdCompleted()
            {
                ((IRewardedListener)listener).OnCompleted();
            }
            #endregion
            #region abstract methods
            /// <summary>
            /// Readiness is asked of the shared plugin object, not of ad_ready.
            /// </summary>
            public override bool IsAdReady()
            {
                return rewarded != null && rewarded.IsLoaded();
            }
            /// <summary>
            /// The ad unit is passed at load time because the shared object holds no unit of its
            /// own. A load is refused while another is in progress or when no instance was
            /// obtained, and the log names which case applied.
            /// </summary>
            public override void LoadAd(bool position_changed, bool size_changed)
            {
                if (rewarded != null && !ad_loading)
                {
                    base.LoadAd(position_changed, size_changed);
                    rewarded.LoadAd(GoogleAdsRequest.Build(ad_content_settings, consent), ad_unit);
                }
                else
                    Debug.LogError("Can't load rewardedAd: " +
                        (ad_loading ? " another load is in  progress" : "rewarded is Null"));
            }
            public override void ShowAd()
            {
                if (rewarded != null)
                    rewarded.Show();
            }
            /// <summary>
            /// Empty: the shared instance is never destroyed here, and ad_loading and ad_ready are
            /// left unchanged.
            /// </summary>
            public override void DisposeAd()
            {
            }
            public override string GetMediationName()
            {
                return rewarded != null? rewarded.MediationAdapterClassName(): string.Empty;
            }
            #endregion

            #region event handlers
            private void OnAdOpening(object sender, EventArgs e)
            {
                AdShown();
            }
            /// <summary>
            /// The reward payload is not read; receiving the event alone counts as completion.
            /// </summary>
            private void OnAdRewarded(object sender, Reward e)
            {
                AdCompleted();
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
