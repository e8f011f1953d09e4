/*
 * Adapts the InMobi SDK to the mediation base class. ProcessParams turns the settings string into
 * InMobiParams (placeholder ids when it equals demo_id), creates the InMobi plugin with the
 * current consent and reports the result through OnInitialized. The TrySet*Listener methods then
 * build one agent per ad type from the matching placement id, so they depend on settings having
 * been filled first. Each agent creates its own SDK ad object, subscribes the shared handlers to
 * its events and turns them into ready, click, shown, closed and completed notifications for the
 * base class and listener.
 */
using System;
using UnityEngine;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;

namespace OBTAVEL.ADS.Core.Mediation
{
	[AdsProviderNetAttribute("InMobi")]
	public class InMobiProvider : AdProviderBase
	{
		/// <summary>
		/// Filled by JsonUtility from the settings string, so the field names must match the JSON
		/// keys exactly.
		/// </summary>
		[System.Serializable]
		public class InMobiParams
		{
			public string AccountID;
			public string banner_PlacementID = string.Empty;
			public string inter_PlacementID = string.Empty;
			public string reward_PlacementID = string.Empty;

			public InMobiParams () {}

			public InMobiParams (string AccountID, string banner_PlacementID, string inter_PlacementID, string reward_PlacementID) 
			{
				this.AccountID = AccountID;
				this.banner_PlacementID = banner_PlacementID;
				this.inter_PlacementID = inter_PlacementID;
				this.reward_PlacementID = reward_PlacementID;
			}

			/// <summary>
			/// Needs an account id plus at least one placement; e.g. AccountID with only
			/// inter_PlacementID passes, but a later TrySetBannerListener then gets an empty
			/// placement and InMobiAgent's constructor throws.
			/// </summary>
			public bool IsValid()
			{
				return  !string.IsNullOrEmpty (AccountID) &&
					( !string.IsNullOrEmpty(banner_PlacementID) ||
						!string.IsNullOrEmpty(inter_PlacementID) ||
						!string.IsNullOrEmpty(reward_PlacementID) );
			}

			/// <summary>
			/// Lists only the names of non-empty fields, never their values; with AccountID and
			/// inter_PlacementID set it returns "[ AccountID  inter_PlacementID ]".
			/// </summary>
			public string GetNotEmptyParams()
			{
				string result = "[";

				if (!string.IsNullOrEmpty (AccountID)) {
					result += " AccountID ";
				}
				if (!string.IsNullOrEmpty (banner_PlacementID)) {
					result += " banner_PlacementID ";
				}
				if (!string.IsNullOrEmpty (inter_PlacementID)) {
					result += " inter_PlacementID ";
				}
				if (!string.IsNullOrEmpty (reward_PlacementID)) {
					result += " reward_PlacementID ";
				}

				result += "]";

				return result;
			}
		}

		private const string network = "InMobi";

		private static InMobiProvider instance = null;

		private InMobiProvider () {}

		private InMobiParams settings;

		private static bool DEBUG_MODE = false;

		private string demo_app_id
		{
			get {
				return "YOUR_INMOBI_ACCOUNT_ID";
			}
		}
		/// <summary>
		/// Placeholder ids used only when ProcessParams receives demo_id; each placement getter
		/// returns the iOS string on iPhone players and the Android string on every other platform.
		/// </summary>
		private string demo_banner_id
		{
			get {
				if (Application.platform == RuntimePlatform.IPhonePlayer)
					return "YOUR_IOS_BANNER_PLACEMENT_ID";
				else
					return "YOUR_ANDROID_BANNER_PLACEMENT_ID";
			}
		}
		private string demo_interstitial_id
		{
			get {
				if (Application.platform == RuntimePlatform.IPhonePlayer)
					return "YOUR_IOS_INTERSTITIAL_PLACEMENT_ID";
				else
					return "YOUR_ANDROID_INTERSTITIAL_PLACEMENT_ID";
			}
		}
		private string demo_rewarded_id
		{
			get {
				if (Application.platform == RuntimePlatform.IPhonePlayer)
					return "YOUR_IOS_REWARDED_PLACEMENT_ID";
				else
					return "YOUR_ANDROID_REWARDED_PLACEMENT_ID";
			}
		}

		/// <summary>
		/// Returns a provider only on the first call; every later call returns null rather than the
		/// existing instance.
		/// </summary>
		public static InMobiProvider Create()
		{
			if (instance == null)
			{
				return instance = new InMobiProvider();
			}
			return null;
		}

		/// <summary>
		/// The plugin is created only for valid params, and OnInitialized reports success or the
		/// failure text either way.
		/// </summary>
		protected override void ProcessParams(string json_settings)
		{
			LogMessage( "processing JSON params" );

			// A string equal to demo_id selects the placeholder ids; anything else is parsed as
			// JSON.
			settings = json_settings.Equals(demo_id) ? new InMobiParams(demo_app_id,demo_banner_id,demo_interstitial_id,demo_rewarded_id) : 
				JsonUtility.FromJson<InMobiParams>(json_settings);

			LogMessage (string.Concat("processing params ",settings?.GetNotEmptyParams()));

			if (settings != null && settings.IsValid()) 
			{
				// Consent comes from the base class; UpdateConsent pushes later changes to this
				// same plugin and does nothing before it exists.
				inmobiPlugin = new InMobiAds.Api.InMobiPlugin(settings.AccountID , consent);

				if (DEBUG_MODE) {
					inmobiPlugin.SetLogLevel ("Debug");
				}

				OnInitialized (true, string.Empty);
			} 
			else 
			{
				OnInitialized (false, "init failure, not all params received");
			}
		}

		protected override void UpdateConsent ()
		{
			if (inmobiPlugin != null) {
				inmobiPlugin.SetConsent (consent);
			}
		}

		protected override string GetNetwork()
		{
			return network;
		}

		protected override IBannerAgent GetBannerAgent()
		{
			return banner;
		}

		protected override IInterstitialAgent GetInterstitialAgent()
		{
			return interstitial;
		}

		protected override IRewardedAgent GetReweardedAgent()
		{
			return rewarded;
		}

		private BannerAgent banner = null;
		private InterstitialAgent interstitial = null;
		private RewardedAgent rewarded = null;

		private InMobiAds.Api.InMobiPlugin inmobiPlugin;

		/// <summary>
		/// Each call replaces the agent with one built from banner_PlacementID; the constructor
		/// throws on an empty placement, so the method either returns true or throws.
		/// </summary>
		public override bool TrySetBannerListener (IBannerListener listener)
		{
			banner = new BannerAgent (settings.banner_PlacementID, listener);
			return banner != null;
		}

		public override bool TrySetInterListener (IInterstitialListener listener)
		{
			interstitial = new InterstitialAgent (settings.inter_PlacementID, listener);
			return interstitial != null;
		}

		public override bool TrySetRewardedListener (IRewardedListener listener)
		{
			rewarded = new RewardedAgent (settings.reward_PlacementID, listener);
			return rewarded != null;
		}

		/// <summary>
		/// Common base for the three InMobi agents: keeps the trimmed placement and maps SDK load
		/// success, load failure and user-left-application events to AdReadyChanged and AdClicked.
		/// </summary>
		private abstract class InMobiAgent : AdAgent
		{
			protected string placementId;

			public InMobiAgent (string placement, IBannerListener listener) : base (listener) 
			{
				if (string.IsNullOrEmpty (placement)) {
					throw new ArgumentNullException ("placementId", "agent should have not empty placement");
				}
				// Trim(' ') strips only spaces, so " 123 " becomes "123" while tabs or newlines
				// stay.
				this.placementId = placement.Trim(' ');
			}

			public virtual void HandleOnAdLoadSucceeded(System.Object sender, System.EventArgs args)
			{
				AdReadyChanged (true);
			}

			public virtual void HandleAdLoadFailed(System.Object sender, InMobiAds.Api.AdLoadFailedEventArgs args) 
			{
				AdReadyChanged (false, args.Error);
			}

			/// <summary>
			/// Leaving the app is the only click signal wired here, so it is reported as AdClicked.
			/// </summary>
			public virtual void HandleUserLeftApplication (object sender, EventArgs args)
			{
				AdClicked ();
			}
		}

		private class BannerAgent : InMobiAgent, IBannerAgent
		{
			public BannerAgent(string placement, IBannerListener listener) : base (placement, listener) {}

			private InMobiAds.Api.BannerAd bannerAd;

			/// <summary>
			/// Every load destroys the previous banner first; a null size from the listener reports
			/// "SizeError" without requesting anything.
			/// </summary>
			public override void LoadAd (bool position_changed, bool size_changed)
			{
				DisposeAd ();

				base.LoadAd (position_changed, size_changed);

				int h = 0;
				int w = 0;
				if (ConvertAdSize (listener.GetSize (), ref w, ref h)) {
					RequestBanner (w, h, ConvertAdPosition (listener.GetPosition ()));
				} else {
					AdReadyChanged (false, "SizeError");
				}
			}

			private void RequestBanner(int width, int height, InMobiAds.Api.InMobiAdPosition pos)
			{
				bannerAd = new InMobiAds.Api.BannerAd (placementId, width, height, (int)pos);

				bannerAd.OnAdLoadSucceeded += HandleOnAdLoadSucceeded;
				bannerAd.OnAdLoadFailed += HandleAdLoadFailed;
				bannerAd.OnUserLeftApplication += HandleUserLeftApplication;

				bannerAd.LoadAd();

				// A freshly requested banner starts hidden and appears only on a later ShowAd.
				HideAd();
			}

			/// <summary>
			/// Clears the ready and loading flags only when a banner object exists, after
			/// destroying its view.
			/// </summary>
			public override void DisposeAd ()
			{
				if (bannerAd != null) {
					bannerAd.DestroyAd();

					ad_ready = false;
					ad_loading = false;
				}
			}

			public override bool IsAdReady ()
			{
				return ad_ready;
			}

			public override void ShowAd ()
			{
				if (bannerAd != null) {
					bannerAd.ShowAd();
				}
			}

			public void HideAd()
			{
				if (bannerAd != null) {
					bannerAd.HideAd();
				}
			}

			/// <summary>
			/// Copies width and height from the listener's AdSize; returns false for a null size so
			/// LoadAd can report the error.
			/// </summary>
			private bool ConvertAdSize(AdSize size, ref int w, ref int h)
			{
				bool result = false;

				if( size != null )
				{
					w = size.w;
					h = size.h;
					result = true;
				}

				return result;
			}
				
			/// <summary>
			/// Sticky and plain top positions map to the same InMobi position; any value not listed
			/// falls back to BottomCenter.
			/// </summary>
			private static InMobiAds.Api.InMobiAdPosition ConvertAdPosition(AdPosition pos)
			{
				InMobiAds.Api.InMobiAdPosition banner_position = InMobiAds.Api.InMobiAdPosition.BottomCenter;

				switch (pos) {
				case AdPosition.StickyTop:
				case AdPosition.Top:
					banner_position = InMobiAds.Api.InMobiAdPosition.TopCenter;
					break;
				case AdPosition.StickyTopLeft:
				case AdPosition.TopLeft:
					banner_position = InMobiAds.Api.InMobiAdPosition.TopLeft;
					break;
				case AdPosition.StickyTopRight:
				case AdPosition.TopRight:
					banner_position = InMobiAds.Api.InMobiAdPosition.TopRight;
					break;

				case AdPosition.Bottom:
					banner_position = InMobiAds.Api.InMobiAdPosition.BottomCenter;
					break;
				case AdPosition.BottomLeft:
					banner_position = InMobiAds.Api.InMobiAdPosition.BottomLeft;
					break;
				case AdPosition.BottomRight:
					banner_position = InMobiAds.Api.InMobiAdPosition.BottomRight;
					break;
				}

				return banner_position;
			}
		}

		/// <summary>
		/// Shared show and close bookkeeping for interstitial and rewarded ads. is_showing is set
		/// by ShowAd and checked by AdClosed, so a dismiss or display failure without a preceding
		/// show is ignored, and a second close after one show fires OnClosed only once.
		/// </summary>
		private abstract class FullSCreenAgent : InMobiAgent, IInterstitialAgent
		{
			private bool is_showing = false;

			public FullSCreenAgent(string placement, IInterstitialListener listener) : base (placement, listener) {}

			public virtual void AdClosed()
			{
				if (is_showing) {
					is_showing = false;

					// A shown ad counts as used, so ready is cleared until the next load.
					ad_ready = false;

					((IInterstitialListener)listener).OnClosed();
				}
			}

			public virtual void AdShown()
			{
				((IInterstitialListener)listener).OnShown();
			}

			public override void ShowAd ()
			{
				is_showing = true;
			}

			public override void DisposeAd ()
			{
			}

			public virtual void HandleAdDismissed(System.Object sender, System.EventArgs args)
			{
				AdClosed();
			}
				

			public virtual void HandleAdReceived(System.Object sender, System.EventArgs args)
			{
				MonoBehaviour.print("HandleAdReceived event received");
			}

			public virtual void HandleAdWillDisplay(System.Object sender, System.EventArgs args)
			{
				AdShown();
			}


			/// <summary>
			/// A failed display ends the show the same way a dismissal does, so the listener still
			/// gets OnClosed.
			/// </summary>
			public virtual void HandleAdDisplayFailed(System.Object sender, System.EventArgs args)
			{
				MonoBehaviour.print("HandleAdDisplayFailed event received");
				AdClosed();
			}
		}

		private class InterstitialAgent : FullSCreenAgent
		{
			public InterstitialAgent(string placement, IInterstitialListener listener) : base (placement, listener) {}

			private InMobiAds.Api.InterstitialAd interstitialAd;

			/// <summary>
			/// Each load creates a new SDK ad object and subscribes this agent to it; readiness is
			/// then read from that object rather than from ad_ready.
			/// </summary>
			public override void LoadAd (bool position_changed, bool size_changed)
			{
				interstitialAd = new InMobiAds.Api.InterstitialAd(placementId);

				interstitialAd.OnAdLoadSucceeded += HandleOnAdLoadSucceeded;
				interstitialAd.OnAdLoadFailed += HandleAdLoadFailed;
				interstitialAd.OnAdDismissed += HandleAdDismissed;
				interstitialAd.OnUserLeftApplication += this.HandleUserLeftApplication;
				interstitialAd.OnAdReceived += this.HandleAdReceived;
				interstitialAd.OnAdDisplayFailed += this.HandleAdDisplayFailed;
				interstitialAd.OnAdWillDisplay += this.HandleAdWillDisplay;

				interstitialAd.LoadAd();
			}

			public override bool IsAdReady ()
			{
				return interstitialAd != null && interstitialAd.isReady();
			}

			/// <summary>
			/// Does nothing when the ad is not ready; base.ShowAd runs before Show so is_showing is
			/// already true when the SDK fires display or dismiss events.
			/// </summary>
			public override void ShowAd ()
			{
				if (IsAdReady()) {
					base.ShowAd();
					interstitialAd.Show();
				}
			}
		}

		private class RewardedAgent : FullSCreenAgent, IRewardedAgent
		{
			public RewardedAgent(string placement, IRewardedListener listener) : base (placement, listener) {}

			private InMobiAds.Api.RewardedVideoAd rewardedVideoAd;

			public void AdCompleted()
			{
				((IRewardedListener)listener).OnCompleted();
			}

			/// <summary>
			/// Same wiring as the interstitial agent plus the reward-completed event, which reaches
			/// the listener as OnCompleted.
			/// </summary>
			public override void LoadAd (bool position_changed, bool size_changed)
			{
				rewardedVideoAd = new InMobiAds.Api.RewardedVideoAd(placementId);
				rewardedVideoAd.OnAdLoadSucceeded += HandleOnAdLoadSucceeded;
				rewardedVideoAd.OnAdLoadFailed += HandleAdLoadFailed;
				rewardedVideoAd.OnAdDismissed += HandleAdDismissed;
				rewardedVideoAd.OnUserLeftApplication += this.HandleUserLeftApplication;
				rewardedVideoAd.OnAdReceived += this.HandleAdReceived;
				rewardedVideoAd.OnAdDisplayFailed += this.HandleAdDisplayFailed;
				rewardedVideoAd.OnAdWillDisplay += this.HandleAdWillDisplay;
				rewardedVideoAd.OnAdRewardActionCompleted += HandleRewardActionCompleted;

				rewardedVideoAd.LoadAd();
			}

			public override bool IsAdReady ()
			{
				return rewardedVideoAd != null && rewardedVideoAd.isReady();
			}

			public override void ShowAd ()
			{
				if (IsAdReady()) {
					base.ShowAd();
					rewardedVideoAd.Show();
				}
			}

			public void HandleRewardActionCompleted(System.Object sender, InMobiAds.Api.AdRewardActionCompletedEventArgs args)
			{
				AdCompleted();
			}
		}
	}
}
