/*
 * Adapts the Unity Monetization and Advertisements SDK to the mediation provider base.
 * ProcessParams turns JSON settings, or demo placements when the string equals demo_id, into
 * UnityAdsParams. It then initializes the SDK and polls until the SDK reports initialized before
 * calling OnInitialized. The listener setters create one agent per ad type and give it the
 * placement id from the parsed settings, or an empty id if none were parsed yet. The banner agent
 * drives Advertisement.Banner through load and error callbacks. Interstitial and rewarded agents
 * follow the static onPlacementContentStateChange event and show through ShowAdPlacementContent.
 */
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;
using UnityEngine.Monetization;

namespace OBTAVEL.ADS.Core.Mediation {

    [AdsProviderNet("Unity")]
    public class UnityAdsProvider : AdProviderBase {
        static UnityAdsProvider instance;

        const string network = "Unity";

        BannerAgent banner;
        InterstitialAgent interstitial;
        ReweardedAgent rewarded;

        const bool DEBUG_MODE = false;
        const bool TEST_MODE = false;
        

        UnityAdsProvider() {
        }

        string demo_game_id {
            get {
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer) {
                    return "YOUR_UNITY_IOS_GAME_ID";
                }
                return "YOUR_UNITY_ANDROID_GAME_ID";
            }
        }
        string demo_banner_placement { get { return "banner"; } }
        string demo_inter_placement { get { return "video"; } }
        string demo_reward_placement { get { return "rewardedVideo"; } }

        /// <summary>
        /// Returns a new provider only on the first call; every later call returns null, so only
        /// one instance exists.
        /// </summary>
        public static UnityAdsProvider Create() { return instance == null ? instance = new UnityAdsProvider() : null; }

        protected override string GetNetwork() { return network; }
        protected override IBannerAgent GetBannerAgent() { return banner; }
        protected override IInterstitialAgent GetInterstitialAgent() { return interstitial; }
        protected override IRewardedAgent GetReweardedAgent() { return rewarded; }

        /// <summary>
        /// Filled by JsonUtility, so keys absent from the JSON keep their defaults: an empty
        /// placement id, or a null GameID.
        /// </summary>
        [System.Serializable]
        public class UnityAdsParams {
            public string GameID;
            public string banner_PlacementID = string.Empty;
            public string inter_PlacementID = string.Empty;
            public string reward_PlacementID = string.Empty;

            public UnityAdsParams() { }
            public UnityAdsParams(string GameID, string banner_PlacementID, string inter_PlacementID, string reward_PlacementID) {
                this.GameID = GameID;
                this.banner_PlacementID = banner_PlacementID;
                this.inter_PlacementID = inter_PlacementID;
                this.reward_PlacementID = reward_PlacementID;
            }

            /// <summary>
            /// Needs a GameID plus at least one placement; for example a GameID with only
            /// inter_PlacementID set is valid, but a GameID alone is not.
            /// </summary>
            public bool IsValid() { return !string.IsNullOrEmpty(GameID) && (!string.IsNullOrEmpty(banner_PlacementID) || !string.IsNullOrEmpty(inter_PlacementID) || !string.IsNullOrEmpty(reward_PlacementID)); }
            /// <summary>
            /// Lists the names, not the values, of non-empty fields; GameID and inter_PlacementID
            /// give "[ GameID  inter_PlacementID ]".
            /// </summary>
            public string GetNotEmptyParams() {
                string s = "[";
                if (!string.IsNullOrEmpty(GameID)) { s += " GameID "; }
                if (!string.IsNullOrEmpty(banner_PlacementID)) { s += " banner_PlacementID "; }
                if (!string.IsNullOrEmpty(inter_PlacementID)) { s += " inter_PlacementID "; }
                if (!string.IsNullOrEmpty(reward_PlacementID)) { s += " reward_PlacementID "; }
                return s + "]";
            }
        }

        UnityAdsParams settings;
        protected override void ProcessParams(string json_settings) {
            // On an unsupported platform this returns without calling OnInitialized.
            if (!IsSupported()) {
                LogMessage("init failure, platfrom not supported", true);
                return;
            }

            LogMessage("processing JSON params", false);
            settings = json_settings.Equals(demo_id) ?
                new UnityAdsParams(demo_game_id, demo_banner_placement, demo_inter_placement, demo_reward_placement) :
                UnityEngine.JsonUtility.FromJson<UnityAdsParams>(json_settings);

            if (settings != null && settings.IsValid()) {
                LogMessage("initializing with " + settings.GetNotEmptyParams(), false);
                Monetization.Initialize(settings.GameID, TEST_MODE);
                // The first readiness check runs two seconds after Initialize.
                OBTAVEL.DelayedCallHandler.DelayedCall(OnInitializedDelayed, 2f);
                UnityEngine.Advertisements.Advertisement.debugMode = DEBUG_MODE;
            }
            else { 
                OnInitialized(false, "init failure, not all params received"); }
        }

        /// <summary>
        /// Polls with no limit: the first check after two seconds, then every three seconds until
        /// Monetization.isInitialized is true.
        /// </summary>
        void OnInitializedDelayed() {
            if (Monetization.isInitialized) {
                OnInitialized(true, "SDK version " + Monetization.version);
            }
            else 
                OBTAVEL.DelayedCallHandler.DelayedCall(OnInitializedDelayed, 3f);
        }

        /// <summary>
        /// Consent goes to the SDK as "gdpr" metadata with a "consent" key, and only where the
        /// platform is supported.
        /// </summary>
        protected override void UpdateConsent() {
            if (IsSupported()) {
                MetaData user_consent = new MetaData("gdpr");
                user_consent.Set("consent", GetConsent());
                Monetization.SetMetaData(user_consent);
            }
        }

        /// <summary>
        /// Returns false when the agent does not exist, in which case no placement is stored.
        /// </summary>
        bool TrySetAdParams(UnityAdAgent agent, string placementId) { if (agent != null) { agent.SetPlacement(placementId); return true; } return false; }

        bool TrySetBannerAdParams() {
            string placementId = settings != null ? settings.banner_PlacementID : string.Empty;
            return TrySetAdParams(banner, placementId);
        }
        bool TrySetInterstitialAdParams() {
            string placementId = settings != null ? settings.inter_PlacementID : string.Empty;
            return TrySetAdParams(interstitial, placementId);
        }
        bool TrySetRewardedAdParams() {
            string placementId = settings != null ? settings.reward_PlacementID : string.Empty;
            return TrySetAdParams(rewarded, placementId);
        }
        bool IsSupported() { return Monetization.isSupported; }

        /// <summary>
        /// Each call replaces the previous agent; an old interstitial or rewarded agent is first
        /// unsubscribed from the static SDK event.
        /// </summary>
        public override bool TrySetBannerListener(IBannerListener listener) {
            if (IsSupported()) {
                banner = new BannerAgent(listener);
                return TrySetBannerAdParams();
            }
            return false;
        }
        public override bool TrySetInterListener(IInterstitialListener listener) {
            if (IsSupported()) {
                if (interstitial != null) { interstitial.RemoveListeners(); }
                interstitial = new InterstitialAgent(listener);
                return TrySetInterstitialAdParams();
            }
            return false;
        }
        public override bool TrySetRewardedListener(IRewardedListener listener) {
            if (IsSupported()) {
                if (rewarded != null) { rewarded.RemoveListeners(); }
                rewarded = new ReweardedAgent(listener);
                return TrySetRewardedAdParams();
            }
            return false;
        }
        
        /// <summary>
        /// The placement id stays empty until SetPlacement runs; DisposeAd does nothing here, and
        /// only the banner agent overrides it.
        /// </summary>
        abstract class UnityAdAgent : AdAgent {
            protected string placementId = string.Empty;
            public UnityAdAgent(IBannerListener listener) : base(listener) { }
            public void SetPlacement(string placementId) { this.placementId = placementId; }
            public override void DisposeAd() {}
        }

        class BannerAgent : UnityAdAgent, IBannerAgent {

            /// <summary>
            /// Requested sizes smaller than this in either dimension are rejected in LoadAd.
            /// </summary>
            static OBTAVEL.ADS.AdSize supported_size = OBTAVEL.ADS.AdSize.Standard_banner_320x50;

            const bool destroy_on_dispose = true;
            bool banner_visible = false;

            public BannerAgent(IBannerListener listener) : base(listener) {}

            public override bool IsAdReady() { return UnityEngine.Advertisements.Advertisement.Banner.isLoaded; }

            public override void LoadAd(bool position_changed, bool size_changed) {
                AdSize banner_size = listener.GetSize();
                // Smart banners and sizes below 320x50 are refused. For example, 300x250 fails on
                // width (300 < 320), hides any visible banner and reports not ready with
                // "NotSupportedSize".
                if (banner_size.Equals(AdSize.Smart_banner) || banner_size.h < supported_size.h || banner_size.w < supported_size.w) {
                    if(banner_visible) { HideAd(); }
                    OnAdReadyChanged(false, "NotSupportedSize");
                    return; 
                }
                // Resets the ready and loading flags and destroys the previous banner without a
                // not-ready notification before the new load.
                DisposeAd();
                UnityEngine.Advertisements.BannerPosition pos = ConvertPosition(listener.GetPosition());
                UnityEngine.Advertisements.Advertisement.Banner.SetPosition(pos);
                LoadBanner();
            }
            void LoadBanner() {
                var options = new UnityEngine.Advertisements.BannerLoadOptions {
                    errorCallback = OnError,
                    loadCallback = OnLoad
                };

                UnityEngine.Advertisements.Advertisement.Banner.Load(placementId, options);
            }

            /// <summary>
            /// Middle positions map to the bottom corners, and any position not listed, such as
            /// BottomCenter, falls back to BOTTOM_CENTER.
            /// </summary>
            static UnityEngine.Advertisements.BannerPosition ConvertPosition(OBTAVEL.ADS.AdPosition pos) {
                switch (pos) {
                    case OBTAVEL.ADS.AdPosition.BottomLeft:
                    case OBTAVEL.ADS.AdPosition.MiddleLeft:
                        return UnityEngine.Advertisements.BannerPosition.BOTTOM_LEFT;
                    case OBTAVEL.ADS.AdPosition.BottomRight:
                    case OBTAVEL.ADS.AdPosition.MiddleRight:
                        return UnityEngine.Advertisements.BannerPosition.BOTTOM_RIGHT;
                    case OBTAVEL.ADS.AdPosition.TopCenter:
                        return UnityEngine.Advertisements.BannerPosition.TOP_CENTER;
                    case OBTAVEL.ADS.AdPosition.TopLeft:
                        return UnityEngine.Advertisements.BannerPosition.TOP_LEFT;
                    case OBTAVEL.ADS.AdPosition.TopRight:
                        return UnityEngine.Advertisements.BannerPosition.TOP_RIGHT;
                    default:
                        return UnityEngine.Advertisements.BannerPosition.BOTTOM_CENTER;
                }
            }

            /// <summary>
            /// Ready is raised only on a transition, so repeated load callbacks do not notify
            /// twice.
            /// </summary>
            void OnLoad() {
                if (!ad_ready) { AdReadyChanged(true); }
            }
            void OnError(string message) {
                AdReadyChanged(false, message);
            }

            public override void ShowAd() {
                banner_visible = true;
                UnityEngine.Advertisements.Advertisement.Banner.Show(placementId);
            }
            public void HideAd() {
                HideBanner(false);
            }

            public override void DisposeAd() {
                ad_ready = ad_loading = false;
                HideBanner(true, false);
            }

            /// <summary>
            /// Acts when the banner is visible or a destroy is requested. With notify set, it
            /// reports not ready only if the SDK no longer has a banner loaded.
            /// </summary>
            public void HideBanner(bool destroy = false, bool notify = true) {
                if (banner_visible || destroy) {
                    banner_visible = false;
                    UnityEngine.Advertisements.Advertisement.Banner.Hide(destroy);
                    if (notify) {
                        if (!IsAdReady())
                            AdReadyChanged(false, "BannerHidden");
                    }
                }
            }
        }

        class InterstitialAgent : UnityAdAgent, IInterstitialAgent {

            public InterstitialAgent(IInterstitialListener listener) : base(listener) {
                SetListeners();
            }

            /// <summary>
            /// Subscribed from the constructor; because the event is static, the owner calls
            /// RemoveListeners before replacing the agent.
            /// </summary>
            protected virtual void SetListeners() {
                Monetization.onPlacementContentStateChange += onPlacementContentStateChange;
            }

            public void RemoveListeners() { Monetization.onPlacementContentStateChange -= onPlacementContentStateChange; }

            /// <summary>
            /// Events for other placements are ignored. Ready is raised only on a transition.
            /// NotAvailable, Waiting and NoFill always report not ready. Disabled reports not ready
            /// only when the SDK also says the placement is not ready.
            /// </summary>
            private void onPlacementContentStateChange(object sender, PlacementContentStateChangeEventArgs e) {
                if (placementId.Equals(e.placementId)) {
                    UnityEngine.Debug.Log("onPlacementContentStateChange " + e.newState + " [" + e.placementId + "]");
                    switch (e.newState) {
                        case PlacementContentState.Ready:
                            if (!ad_ready) { AdReadyChanged(true); }
                            break;
                        case PlacementContentState.NotAvailable:
                        case PlacementContentState.Waiting:
                        case PlacementContentState.NoFill:
                            AdReadyChanged(false, e.newState.ToString());
                            break;
                        case PlacementContentState.Disabled:
                            if (!IsAdReady()) AdReadyChanged(false, e.newState.ToString());
                            break;
                        default:
                            break;
                    }
                }
            }

            public override bool IsAdReady() { return Monetization.IsReady(placementId); }

            /// <summary>
            /// Requests nothing: it only reports ready if the SDK already holds content, and
            /// otherwise relies on the state-change events.
            /// </summary>
            public override void LoadAd(bool position_changed, bool size_changed) {
                if (IsAdReady()) { AdReadyChanged(true); }
            }

            /// <summary>
            /// If the placement content is missing or not show-ad content, nothing is shown and no
            /// shown or closed callbacks fire.
            /// </summary>
            public override void ShowAd() {
                UnityEngine.Monetization.ShowAdPlacementContent ad = null;

                // Get the Ad Placement Content.
                ad = Monetization.GetPlacementContent(placementId) as UnityEngine.Monetization.ShowAdPlacementContent;

                if (ad != null) {
                    UnityEngine.Monetization.ShowAdCallbacks options = new UnityEngine.Monetization.ShowAdCallbacks {
                        finishCallback = AdFinished,
                        startCallback = AdShown,
                    };

                    ad.Show(options);
                }
            }

            /// <summary>
            /// Only a Finished result reaches AdCompleted, which gives the reward in the rewarded
            /// agent; skipped and failed results do not. AdClosed runs in every case.
            /// </summary>
            protected virtual void AdFinished(UnityEngine.Monetization.ShowResult result) {
                UnityEngine.Debug.Log("AdFinished " + result);
                switch (result) {
                    case UnityEngine.Monetization.ShowResult.Finished: AdCompleted(); break;
                    case UnityEngine.Monetization.ShowResult.Skipped: break;
                    case UnityEngine.Monetization.ShowResult.Failed: break;
                }
                AdClosed();
            }

            public virtual void AdCompleted() { }

            /// <summary>
            /// After closing, readiness is re-checked so content the SDK already holds is reported
            /// without waiting for a state event.
            /// </summary>
            public virtual void AdClosed() {
                ((IInterstitialListener)listener).OnClosed();
                if (IsAdReady() && !ad_ready)
                    AdReadyChanged(true);
            }
            public virtual void AdShown() {
                ((IInterstitialListener)listener).OnShown();
            }
        }

        /// <summary>
        /// Inherits the placement subscription and show flow, adding only the OnCompleted
        /// notification when a video finishes.
        /// </summary>
        class ReweardedAgent : InterstitialAgent, IRewardedAgent {
            public ReweardedAgent(IRewardedListener listener) : base(listener) { }

            

            public override void AdCompleted() {
                ((IRewardedListener)listener).OnCompleted();
            }
        }
    }
}
