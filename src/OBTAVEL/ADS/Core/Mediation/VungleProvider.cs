/*
 * Adapts the Vungle SDK to the provider base. Create builds a single instance whose constructor
 * subscribes to Vungle's static events. ProcessParams reads JSON or the demo IDs, stores the two
 * placements and calls Vungle.init; success is reported after the SDK's init event plus a delay,
 * and that also opens the consent path. Playable, start and finish events come back with a
 * placement string, which GetAgent uses to pick the interstitial or rewarded agent. The rewarded
 * agent extends the interstitial one and adds a completion notice before the close.
 */
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;
using System.Collections.Generic;

namespace OBTAVEL.ADS.Core.Mediation {

    /// <summary>
    /// Adapter for the Vungle SDK; supports interstitial and rewarded only.
    /// </summary>
    [AdsProviderNet("Vungle")]
    public class VungleProvider : AdProviderBase {
        /// <summary>
        /// Set by the first Create call and never reset in this class, so every later Create
        /// returns null.
        /// </summary>
        static VungleProvider instance;

        /// <summary>
        /// Both agents stay null until the matching TrySet listener call, so SDK events that arrive
        /// earlier are dropped by the null checks in the callbacks.
        /// </summary>
        InterstitialAgent interstitial;
        RewardedAgent rewarded;

        const string network = "Vungle";
        /// <summary>
        /// Placements stay empty until ProcessParams receives valid settings, and they are not
        /// changed after that.
        /// </summary>
        string interstitial_placement = string.Empty;
        string rewarded_placement = string.Empty;

        VungleProvider() {
            // SDK events are static, so handlers are attached once in the constructor, which
            // Create allows only once.
            SetListeners();
        }

        public static VungleProvider Create() { return instance == null ? instance = new VungleProvider() : null; }
#region DEMO
        /// <summary>
        /// Chooses the demo application ID by platform: iPhone, Android, or the default for any
        /// other platform, such as the editor.
        /// </summary>
        string demo_application_id {
            get {
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer) {
                    return "YOUR_VUNGLE_IOS_APP_ID";
                }
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
                    return "YOUR_VUNGLE_ANDROID_APP_ID";
                }
                return "YOUR_VUNGLE_DEFAULT_APP_ID";
            }
        }
        string demo_interstitial_placement {
            get {
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer) {
                    return "YOUR_VUNGLE_IOS_INTERSTITIAL_PLACEMENT";
                }
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
                    return "YOUR_VUNGLE_ANDROID_INTERSTITIAL_PLACEMENT";
                }
                return "YOUR_VUNGLE_DEFAULT_INTERSTITIAL_PLACEMENT";
            }
        }
        string demo_rewarded_placement {
            get {
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer) {
                    return "YOUR_VUNGLE_IOS_REWARDED_PLACEMENT";
                }
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
                    return "YOUR_VUNGLE_ANDROID_REWARDED_PLACEMENT";
                }
                return "YOUR_VUNGLE_DEFAULT_REWARDED_PLACEMENT";
            }
        }
#endregion
        protected override IBannerAgent GetBannerAgent() { return null; }
        protected override IInterstitialAgent GetInterstitialAgent() { return interstitial; }
        protected override IRewardedAgent GetReweardedAgent() { return rewarded; }
        
        protected override string GetNetwork() { return network; }

        /// <summary>
        /// JsonUtility fills this class; fields missing from the JSON keep their defaults, so
        /// ApplicationID stays null and both placements stay empty.
        /// </summary>
        [System.Serializable]
        public class VungleParams {
            public string ApplicationID;
            public string inter_PlacementID = string.Empty;
            public string reward_PlacementID = string.Empty;

            public VungleParams() { }
            public VungleParams(string ApplicationID, string inter_PlacementID, string reward_PlacementID) {
                this.ApplicationID = ApplicationID;
                this.inter_PlacementID = inter_PlacementID;
                this.reward_PlacementID = reward_PlacementID;
            }

            /// <summary>
            /// For example, ApplicationID "a" with only reward_PlacementID "r" is valid; an empty
            /// ApplicationID fails whatever the placements hold.
            /// </summary>
            public bool IsValid() { return !string.IsNullOrEmpty(ApplicationID) && (!string.IsNullOrEmpty(inter_PlacementID) || !string.IsNullOrEmpty(reward_PlacementID)); }
            /// <summary>
            /// Lists the names of the set fields, not their values; with ApplicationID and the
            /// rewarded placement set, it returns "[ ApplicationID  reward_PlacementID ]".
            /// </summary>
            public string GetNotEmptyParams() {
                string s = "[";
                if (!string.IsNullOrEmpty(ApplicationID)) { s += " ApplicationID "; }
                if (!string.IsNullOrEmpty(inter_PlacementID)) { s += " inter_PlacementID "; }
                if (!string.IsNullOrEmpty(reward_PlacementID)) { s += " reward_PlacementID "; }
                return s + "]";
            }
        }

        protected override void ProcessParams(string json_settings) {
            LogMessage("processing JSON params", false);
            // The parsed placements are stored for routing SDK callbacks; init completion arrives
            // through onInitializeEvent.
            VungleParams settings = json_settings.Equals(demo_id) ?
                new VungleParams(demo_application_id, demo_interstitial_placement, demo_rewarded_placement) :
                UnityEngine.JsonUtility.FromJson<VungleParams>(json_settings);

            if (settings != null && settings.IsValid()) {
                interstitial_placement = settings.inter_PlacementID;
                rewarded_placement = settings.reward_PlacementID;

                LogMessage("initializing with " + settings.GetNotEmptyParams(), false);
                // A failed init is reported here only for invalid params; success is reported
                // later, from onInitializeEvent.
                Vungle.init(settings.ApplicationID);
            } else OnInitialized(false, "init failure, not all params received");
        }

        /// <summary>
        /// Set only in onInitializeEventDelayed and never cleared, so it gates UpdateConsent for
        /// the rest of the run.
        /// </summary>
        bool initialized = false;
        protected override void UpdateConsent() {
            // Consent is only pushed after init completes; a change before then is not sent here.
            if (initialized) { Vungle.updateConsentStatus(GetConsent(), "1.0"); }
        }

        Vungle.Consent GetConsent() {
            Vungle.Consent result = Vungle.Consent.Undefined;
            // Consent is undefined until ad content settings exist; after that the consent flag
            // decides accepted or denied.
            if (ad_content_settings != null) { result = consent ? Vungle.Consent.Accepted : Vungle.Consent.Denied; }
            return result;
        }

        /// <summary>
        /// Each handler is added once from the constructor, and nothing in this class removes it.
        /// </summary>
        void SetListeners() {
            Vungle.adPlayableEvent += adPlayableEvent;
            Vungle.onAdFinishedEvent += onAdFinishedEvent;
            Vungle.onAdStartedEvent += onAdStartedEvent;
            Vungle.onInitializeEvent += onInitializeEvent;
        }

        InterstitialAgent GetAgent(string placementID) {
            // Routing compares against the placements from ProcessParams; if the two are equal
            // every callback goes to the interstitial agent.
            if (placementID.Equals(interstitial_placement)) return interstitial;
            // An unknown ID, or a matching agent that has not been created yet, gives null, and
            // every callback checks for that before using the agent.
            if (placementID.Equals(rewarded_placement)) return rewarded;
            return null;
        }

        //--implementation
        public override bool TrySetBannerListener(IBannerListener listener) { return false; }
        /// <summary>
        /// The placement is captured now, so setting the listener before ProcessParams leaves the
        /// agent with an empty placement.
        /// </summary>
        public override bool TrySetInterListener(IInterstitialListener listener) { interstitial = new InterstitialAgent(listener, interstitial_placement);
            return true; }
        /// <summary>
        /// Returns true even when the stored placement is empty; any earlier agent is replaced
        /// without DisposeAd being called on it.
        /// </summary>
        public override bool TrySetRewardedListener(IRewardedListener listener) { rewarded = new RewardedAgent(listener, rewarded_placement);
            return true; }

        //--init callbacks
        void onInitializeEvent() { OBTAVEL.DelayedCallHandler.DelayedCall(onInitializeEventDelayed, 5f); }
        /// <summary>
        /// Runs 5 seconds after the SDK's init event. initialized is set before OnInitialized, so
        /// any UpdateConsent call made from then on reaches the SDK.
        /// </summary>
        void onInitializeEventDelayed() {
            initialized = true;
            OnInitialized(true);
        }

        //--interstitial callbacks
        void onAdStartedEvent(string placementID) {
            InterstitialAgent agent = GetAgent(placementID);
            if (agent != null) { agent.AdShown(); }
        }
        void onAdFinishedEvent(string placementID, AdFinishedEventArgs args) {
            InterstitialAgent agent = GetAgent(placementID);
            if (agent != null) {
                // The call is virtual, so the rewarded agent's override runs for the rewarded
                // placement and the plain interstitial handler runs for the other.
                agent.AdFinished(args);
            }
        }

        void adPlayableEvent(string placementID, bool adPlayable) {
            // AdReadyChanged is called for every event, including repeats of the same value; a
            // playable event passes an empty message.
            InterstitialAgent agent = GetAgent(placementID);
            if (agent != null) {
                // Non-playable is reported as "NoFill" whatever the SDK cause.
                agent.AdReadyChanged(adPlayable, adPlayable ? string.Empty : "NoFill");
            }
        }

        //--ads params
        public class InterstitialAgent : InterstitialBaseAgent {
            /// <summary>
            /// Fixed when the agent is built, so later placement changes in the provider do not
            /// reach an existing agent.
            /// </summary>
            readonly string placement_id = string.Empty;
            public InterstitialAgent(IInterstitialListener l, string placement_id) : base(l) { this.placement_id = placement_id; }

            public override void DisposeAd() {}
            
            /// <summary>
            /// Asks the SDK each time rather than reading the cached ready flag.
            /// </summary>
            public override bool IsAdReady() {
                return Vungle.isAdvertAvailable(placement_id);
            }

            public override void LoadAd(bool position_changed, bool size_changed) {
                // A load already in progress is not requested again; the base call handles the
                // loading state.
                if (!ad_loading) {
                    base.LoadAd(position_changed, size_changed);
                    Vungle.loadAd(placement_id);
                }
            }

            /// <summary>
            /// Plays by placement with no options argument; the result comes back through
            /// onAdStartedEvent and onAdFinishedEvent.
            /// </summary>
            public override void ShowAd() {
                Vungle.playAd(placement_id);
            }
            /// <summary>
            /// Sets orientation to true when any of the four autorotation directions is enabled;
            /// with all four off the dictionary is empty.
            /// </summary>
            public virtual Dictionary<string, object> GetPlayOptions() {
                var options = new Dictionary<string, object>();
                if (UnityEngine.Screen.autorotateToLandscapeLeft ||
                    UnityEngine.Screen.autorotateToLandscapeRight ||
                    UnityEngine.Screen.autorotateToPortrait ||
                    UnityEngine.Screen.autorotateToPortraitUpsideDown) {
                    options["orientation"] = true;
                }

                return options;
            }

            public virtual void AdFinished(AdFinishedEventArgs args) {
                // A click is reported before close so the listener sees both in that order.
                if (args.WasCallToActionClicked) AdClicked();
                AdClosed();
            }
        }

        public class RewardedAgent : InterstitialAgent, IRewardedAgent {
            public RewardedAgent(IRewardedListener l, string placement_id) : base(l, placement_id) { }

            public override Dictionary<string, object> GetPlayOptions() {
                return base.GetPlayOptions();
            }

            /// <summary>
            /// The cast holds because the constructor accepts only an IRewardedListener and passes
            /// it on as the listener.
            /// </summary>
            public void AdCompleted() { ((IRewardedListener)listener).OnCompleted(); }

			public override void AdFinished(AdFinishedEventArgs args) {
                // The reward fires only for a completed view and always before the close from the
                // base handler.
                if (args.IsCompletedView) AdCompleted();
                // For a completed view with a click, AdCompleted, AdClicked and AdClosed run in
                // that order; a skipped view with no click runs only AdClosed.
                base.AdFinished(args);
            }
        }
    }

}
