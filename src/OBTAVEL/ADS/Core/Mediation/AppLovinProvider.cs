/*
 * Connects the AppLovin SDK to the mediation layer. ProcessParams turns the settings into
 * AppLovinParams and starts the SDK once per process under a static key. The TrySet*Listener
 * methods then create one agent per ad type for its configured zone and record it in static
 * per-type dictionaries. SDK events arrive at an AppLovinEventListener object, which calls the
 * static On* methods here; these look up the agent by type and zone and forward the event. The
 * banner agent adds position mapping, a visibility check and a timed refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;
using UnityEngine;

namespace OBTAVEL.ADS.Core.Mediation
{
	[AdsProviderNetAttribute("AppLovin")]
	public class AppLovinProvider : AdProviderBase
	{
		private static AppLovinProvider instance;

		private AppLovinProvider ()
		{
		}


		public static AppLovinProvider Create()
		{
			return new AppLovinProvider ();
		}

		private event Action OnOrientationChanged
		{
			add { DeviceOrientationMonitor.AddListener (value); }
			remove { DeviceOrientationMonitor.RemoveListener (value); }
		}

		#region Nested classes

		[Serializable]
		public class AppLovinParams
		{
			public string SDK_KEY;
			public string banner_zoneID = string.Empty;
			public string inter_zoneID = string.Empty;
			public string reward_zoneID = string.Empty;
			public AppLovinParams ()
			{}
			public AppLovinParams (string SDK_KEY, string banner_zoneID = "", string inter_zoneID = "", string reward_zoneID = "")
			{
				this.SDK_KEY = SDK_KEY;
				this.banner_zoneID = banner_zoneID;
				this.inter_zoneID = inter_zoneID;
				this.reward_zoneID = reward_zoneID;
			}

			/// <summary>
			/// Needs the SDK key and at least one zone; agents are created only for zones that are
			/// set.
			/// </summary>
			public bool IsValid()
			{
				return !string.IsNullOrEmpty (SDK_KEY) && 
				       (!string.IsNullOrEmpty (banner_zoneID) || 
						!string.IsNullOrEmpty (inter_zoneID) || 
						!string.IsNullOrEmpty (reward_zoneID));
			}

			/// <summary>
			/// Reports which settings are present without their values: "[ SDK_KEY ]" when the key
			/// is set, otherwise "[]".
			/// </summary>
			public string GetNotEmptyParams()
			{
				string result = "[";
				if (!string.IsNullOrEmpty (SDK_KEY)) result += " SDK_KEY ";
				result += "]";
				return result;
			}
		}

		private abstract class AppLovinAgent : AdAgent
		{
			protected string zoneID;
			public AppLovinAgent (string zoneID, IBannerListener listener) :base(listener)
			{
				if (string.IsNullOrEmpty(zoneID)) {
					throw new ArgumentNullException ("zoneID", "not allowed empty adZones");
				}
				this.zoneID = zoneID;
			}

			public string GetZoneID ()
			{
				return zoneID;
			}

			/// <summary>
			/// These default no-ops let the static dispatchers call AdShown, AdCompleted and
			/// AdClosed on any agent; subclasses override the ones their ad type receives.
			/// </summary>
			public virtual void AdShown()
			{
			}

			public virtual void AdCompleted()
			{
			}

			public virtual void AdClosed()
			{
			}
		}

		private class BannerAgent : AppLovinAgent, IBannerAgent
		{
			private bool size_ok;
			/// <summary>
			/// True from RenderAd until HideAd; while it is set, a fresh load result is rendered
			/// instead of reported.
			/// </summary>
			private bool on_air;
			private const float banner_refresh_interval = 30f;
			/// <summary>
			/// Seconds counted toward the refresh; it is reset only when a refresh is requested, so
			/// a count cut short by HideAd carries into the next showing.
			/// </summary>
			private float on_air_time;
			/// <summary>
			/// 0 after the show is sent, 1 once the SDK reports DISPLAYED, and -1 after hiding or a
			/// HIDDEN event.
			/// </summary>
			private int is_visible;
			private Coroutine refresh_timer;

			public BannerAgent (string zoneID, IBannerListener listener) : base(zoneID, listener)
			{
			}

			/// <summary>
			/// Hiding first clears on_air, so the AdReadyChanged that follows takes the base path
			/// and the listener gets OnFailedToLoad with this reason.
			/// </summary>
			public void OnOrientationChanged ()
			{
				HideAd ();
				AdReadyChanged (false, "Orientation_changed");
			}

			public override void DisposeAd ()
			{
				HideAd ();
			}

			public override bool IsAdReady ()
			{
				return size_ok && ad_ready;
			}

			public override void LoadAd (bool position_changed, bool size_changed)
			{
				// Only the supported size passes; a smart banner or any other size is disposed and
				// reported as a failure through OnAdReadyChanged, which leaves ad_ready untouched.
				AdSize size = listener.GetSize ();
				if (AdSize.Smart_banner.Equals (size) || !supported_size.Equals (size)) {
					size_ok = false;
					DisposeAd ();
					OnAdReadyChanged (false, "NotSupportedSize");
					return;
				}
				size_ok = true;
				// A showing banner is hidden before it is moved, which also clears on_air so the
				// ready report below goes to the listener.
				HideAd ();

				float x;
				float y;
				ConvertPosition (listener.GetPosition (), out x, out y);
				AppLovin.SetAdPosition(x, y);
				// When a loaded ad is already held, nothing is requested and the listener is told
				// it is ready at once.
				if (!IsAdReady ()) {
					RequestAd ();
				} else {
					AdReadyChanged (true);
				}
			}

			/// <summary>
			/// Maps each AdPosition to the coordinate pair passed to SetAdPosition; both top-center
			/// spellings share one pair, and any position not listed falls back to that same pair.
			/// </summary>
			private void ConvertPosition(AdPosition pos, out float x, out float y)
			{
				switch (pos)
				{
					case AdPosition.TopCenter:
					case AdPosition.top_center:
						x = -10000f;
						y = -50000;
						break;
					case AdPosition.top_left:
					case AdPosition.TopLeft:
						x = -30000f;
						y = -50000f;
						break;
					case AdPosition.BottomCenter:
						x = -10000f;
						y = -40000f;
						break;
					case AdPosition.BottomLeft:
						x = -30000f;
						y = -40000f;
						break;
					case AdPosition.BottomRight:
						x = -20000f;
						y = -40000f;
						break;
					default:
						x = -10000f;
						y = -50000f;
						break;
				}
			}


			private void RequestAd ()
			{
				AppLovin.LoadAd(zoneID);
			}

			public override void AdShown()
			{
				is_visible = 1;
			}

			public override void AdClosed()
			{
				is_visible = -1;
			}

			/// <summary>
			/// While on air, a load result can only come from the refresh request, so it is
			/// rendered at once without notifying the listener; every other result goes through the
			/// base class.
			/// </summary>
			public override void AdReadyChanged (bool ready, string error = "")
			{
				if (ready && on_air) {
					RenderAd();
				} else {
					base.AdReadyChanged (ready, error);
				}
			}

			/// <summary>
			/// Runs once per showing. After one second it checks that the SDK reported DISPLAYED,
			/// and hides and reports failure if not. Otherwise it counts seconds up to 30 and then
			/// requests a new ad, whose ready event renders it through AdReadyChanged.
			/// </summary>
			private IEnumerator DelayedRefresh()
			{
				yield return new WaitForSeconds (1f);
				if (!IsVisible()) {
					HideAd ();
					AdReadyChanged(false, "ad failed to render");
					yield break;
				}

				// Starting from on_air_time 0, this loops 30 times, about 31 seconds after
				// RenderAd counting the first wait.
				while (on_air_time < banner_refresh_interval) {
					on_air_time++;
					yield return new WaitForSeconds(1f);
				}
				on_air_time = 0;
				RequestAd ();
			}

			private bool IsVisible()
			{
				return is_visible > 0;
			}

			private void SetOnAir(bool is_on_air)
			{
				Debug.Log ("[AppLovinUnity] Set onAir " + is_on_air + " for zone " + zoneID);
				on_air = is_on_air;
				// Stopping the old timer before starting a new one keeps at most one refresh
				// coroutine per agent.
				CoroutineHandler.Stop (refresh_timer);
				if (on_air) refresh_timer = CoroutineHandler.Start (DelayedRefresh(), false);
			}

			public override void ShowAd ()
			{
				Debug.Log ("[AppLovinUnity] ShowAd on_air=" + on_air + " for zone " + zoneID);
				// Calls made while a banner is already on air are ignored; the refresh cycle
				// replaces that banner instead.
				if (IsAdReady () && !on_air) {
					RenderAd ();
				}
			}

			private void RenderAd()
			{
				SetOnAir (true);
				is_visible = 0;
				AppLovin.ShowAd (zoneID);
			}

			public void HideAd()
			{
				// Does nothing unless on air, so repeated calls send only one hide to the SDK.
				if (on_air) {
					Debug.Log ("[AppLovinUnity] HideAd for zone " + zoneID);
					SetOnAir (false);
					is_visible = -1;
					AppLovin.HideAd ();
				}
			}
		}



		private class InterstitialAgent : AppLovinAgent, IInterstitialAgent
		{
			public InterstitialAgent(string zoneID, IInterstitialListener listener) :
				base(zoneID, listener)
			{

			}
			public override void LoadAd (bool position_changed, bool size_changed)
			{
				// A request already in flight is not repeated; ad_loading is cleared when the SDK
				// reports the load result through AdReadyChanged.
				if (ad_loading) return;
				base.LoadAd (position_changed, size_changed);
				AppLovin.PreloadInterstitial (zoneID);
			}

			public override void DisposeAd ()
			{
				
			}

			public override bool IsAdReady ()
			{
				return AppLovin.HasPreloadedInterstitial (zoneID);
			}

			public override void ShowAd ()
			{
				if (string.IsNullOrEmpty (zoneID)) {
					AppLovin.ShowInterstitial ();
				} else {
					AppLovin.ShowInterstitialForZoneId (zoneID);
				}
			}

			public override void AdClosed()
			{
				// AppLovinAgent doesn't derive from InterstitialBaseAgent, so the close handling
				// is repeated here: ad_ready is refreshed from the SDK before the listener hears
				// of the close.
				ad_ready = IsAdReady();
				((IInterstitialListener)listener).OnClosed();
			}

			public override void AdShown()
			{
				((IInterstitialListener)listener).OnShown();
			}
		}

		private class RewardedAgent : AppLovinAgent, IRewardedAgent
		{
			public RewardedAgent(string zoneID, IRewardedListener listener) :
				base(zoneID, listener)
			{

			}

			public override void LoadAd (bool position_changed, bool size_changed)
			{
				// Unlike the interstitial agent, this neither checks nor sets ad_loading, so each
				// call sends a new request.
				AppLovin.LoadRewardedInterstitial (zoneID);
			}

			public override void AdClosed()
			{
				ad_ready = IsAdReady();
				((IInterstitialListener)listener).OnClosed();
			}

			public override void AdShown()
			{
				((IInterstitialListener)listener).OnShown();
			}

			public override void AdCompleted()
			{
				((IRewardedListener)listener).OnCompleted ();
			}

			public override void DisposeAd ()
			{

			}

			public override bool IsAdReady ()
			{
				return AppLovin.IsIncentInterstitialReady (zoneID);
			}

			public override void ShowAd ()
			{
				AppLovin.ShowRewardedInterstitialForZoneId (zoneID);
			}
		}
		#endregion

		private string demo_SDK_KEY
		{
			get
			{
				return "YOUR_APPLOVIN_DEMO_SDK_KEY";
			}
		}

		private string demo_banner_zone
		{
			get
			{
				return "YOUR_DEMO_BANNER_ZONE_ID";
			}
		}
		private string demo_interstitial_zone
		{
			get
			{
				return "YOUR_DEMO_INTERSTITIAL_ZONE_ID";
			}
		}
		private string demo_rewarded_zone
		{
			get
			{
				return "YOUR_DEMO_REWARDED_ZONE_ID";
			}
		}

		private const string network = "AppLovin";
		private AppLovinProvider.BannerAgent banner;
		private AppLovinProvider.InterstitialAgent interstitial;
		private AppLovinProvider.RewardedAgent rewarded;

		/// <summary>
		/// The listener GameObject is created under this name and the SDK is given the same name,
		/// so the two must match.
		/// </summary>
		private const string event_listener_name = "[Applovin]EventLisntener";

		private const bool DEBUG_MODE = false;

		/// <summary>
		/// True only on the instance that initialized the SDK, so only that instance sets consent.
		/// </summary>
		private bool first_instance;
		/// <summary>
		/// Static so the key is shared across provider instances; it stays empty until the first
		/// valid settings start the SDK.
		/// </summary>
		private static string SDK_KEY = string.Empty;
		private static readonly AdSize supported_size = AdSize.Standard_banner_320x50;

		/// <summary>
		/// Static so the static event handlers can find agents; each dictionary maps a zone id to
		/// the one agent created for it.
		/// </summary>
		private static Dictionary<string, AppLovinProvider.AppLovinAgent> banner_agents = new Dictionary<string, AppLovinProvider.AppLovinAgent>();
		private static Dictionary<string, AppLovinProvider.AppLovinAgent> interstitial_agents = new Dictionary<string, AppLovinProvider.AppLovinAgent>();
		private static Dictionary<string, AppLovinProvider.AppLovinAgent> rewarded_agents = new Dictionary<string, AppLovinProvider.AppLovinAgent>();

		private AppLovinParams settings;

		protected override void ProcessParams(string json_settings)
		{
			LogMessage ("processing JSON params", false);

			// Settings equal to demo_id select the built-in demo parameters and turn on test ads;
			// anything else is parsed as JSON.
			bool is_test = json_settings.Equals(demo_id);
			settings = is_test ? new AppLovinParams(demo_SDK_KEY, demo_banner_zone, demo_interstitial_zone, demo_rewarded_zone) : JsonUtility.FromJson<AppLovinParams>(json_settings);
			LogMessage("processing params " + settings?.GetNotEmptyParams(), false);

			if (settings != null && settings.IsValid())
			{
				// A different key reports failure only; the SDK keeps the first key.
				if (!string.IsNullOrEmpty(SDK_KEY) && !SDK_KEY.Equals(settings.SDK_KEY))
				{
					OnInitialized(false, "Initialization failed: ApplovinSDK is already initialized with other SDK key.");
					return;
				}

				// Only the first valid key starts the SDK; a later instance with the same key
				// skips setup but still reports success.
				if (string.IsNullOrEmpty(SDK_KEY))
				{
					SDK_KEY = settings.SDK_KEY;
					SetListener ();
					AppLovin.SetSdkKey(SDK_KEY);
					AppLovin.InitializeSdk();
					first_instance = true;
					AppLovin.SetTestAdsEnabled (is_test ? "true" : "false");
					AppLovin.SetVerboseLoggingOn("false");
					UpdateConsent ();
				}
				OnInitialized(true, string.Empty);
			}
			else
			{
				OnInitialized(false, "init failure, not all params received");
			}
		}

		protected override void UpdateConsent ()
		{
			if (first_instance) {
				AppLovin.SetHasUserConsent (GetConsent());
			}
		}

		private void SetListener ()
		{
			// DontDestroyOnLoad keeps the listener alive across scene loads, so events keep
			// arriving after a scene change.
			GameObject event_listener = new GameObject (event_listener_name, typeof(AppLovinEventListener));
			UnityEngine.Object.DontDestroyOnLoad (event_listener);
			AppLovin.SetUnityAdListener (event_listener_name);
		}


		private Dictionary<string, AppLovinAgent> GetContainer(AdType type)
		{
			switch (type)
			{
				case AdType.INTERSTITIAL:
					return interstitial_agents; 
				case AdType.BANNER: 
					return banner_agents; 
				case AdType.REWARDED: 
					return rewarded_agents; 
			}
			return null;
		}

		private bool IsZoneOK(string zoneID, Dictionary<string, AppLovinAgent> container)
		{
			// A zone is accepted only when it is set and not yet registered, so a second provider
			// configured with the same zone gets no agent.
			return !string.IsNullOrEmpty (zoneID) && !container.ContainsKey(zoneID);
		}

		protected override string GetNetwork ()
		{
			return network;
		}

		protected override IBannerAgent GetBannerAgent ()
		{
			return banner;
		}

		protected override IInterstitialAgent GetInterstitialAgent ()
		{
			return interstitial;
		}

		protected override IRewardedAgent GetReweardedAgent ()
		{
			return rewarded;
		}

		#region implemented abstract members of AdProviderBase

		private static bool CanChangeOrientation()
		{
			// True only when autorotation allows at least one landscape and at least one portrait
			// orientation.
			return (Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight) && (Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown);
		}

		public override bool TrySetBannerListener (IBannerListener listener)
		{
			// settings is assigned only by ProcessParams, so agents can be created only after the
			// params are processed; an empty or already-used zone gives false.
			if (settings != null) {
				string zone_id = settings.banner_zoneID;
				if (IsZoneOK (zone_id, banner_agents)) {
					banner = new BannerAgent (zone_id, listener);
					banner_agents[zone_id] = banner;
					// Lets orientation changes hide the banner and report it as not ready.
					OnOrientationChanged += banner.OnOrientationChanged;
					return banner != null;
				}
			}
			return false;
		}

		public override bool TrySetInterListener (IInterstitialListener listener)
		{
			if (settings != null) {
				string zone_id = settings.inter_zoneID;
				if (IsZoneOK (zone_id, interstitial_agents)) {
					interstitial = new InterstitialAgent (zone_id, listener);
					interstitial_agents[zone_id] = interstitial;
					return interstitial != null;
				}
			}
			return false;
		}

		public override bool TrySetRewardedListener (IRewardedListener listener)
		{
			if (settings != null) {
				string zone_id = settings.reward_zoneID;
				if (IsZoneOK (zone_id, rewarded_agents)) {
					rewarded = new RewardedAgent (zone_id, listener);
					rewarded_agents[zone_id] = rewarded;
					return rewarded != null;
				}
			}
			return false;
		}

		private static AppLovinAgent GetAgent (AdType type, string zoneID) {
			AppLovinAgent agent = null;
			switch (type)
			{
				case AdType.INTERSTITIAL:
					interstitial_agents.TryGetValue(zoneID, out agent);
					break;
				case AdType.REWARDED: 
					rewarded_agents.TryGetValue(zoneID, out agent);
					break;
				case AdType.BANNER: 
					banner_agents.TryGetValue(zoneID, out agent);
					break;
			}
			return agent;
		}

		/// <summary>
		/// This dispatcher and the ones below drop any event for which no agent is found.
		/// </summary>
		public static void OnAdReadyChanged (AdType ad_type, string zoneID, bool ready, string error = "") {
			AppLovinAgent agent = GetAgent (ad_type, zoneID);
			if (agent != null) {
				agent.AdReadyChanged (ready, error);
			}
		}

		public static void OnAdClicked (AdType ad_type, string zoneID)
		{
			AppLovinAgent agent = GetAgent (ad_type, zoneID);
			if (agent != null) {
				agent.AdClicked();
			}
		}

		public static void OnAdShown (AdType ad_type, string zoneID)
		{
			AppLovinAgent agent = GetAgent (ad_type, zoneID);
			if (agent != null) {
				agent.AdShown();
			}
		}

		public static void OnAdClosed (AdType ad_type, string zoneID)
		{
			AppLovinAgent agent = GetAgent (ad_type, zoneID);
			if (agent != null) {
				agent.AdClosed();
			}
		}

		public static void OnAdCompleted (AdType ad_type, string zoneID)
		{
			AppLovinAgent agent = GetAgent (ad_type, zoneID);
			if (agent != null) {
				agent.AdCompleted();
			}
		}
		#endregion
	}
}
