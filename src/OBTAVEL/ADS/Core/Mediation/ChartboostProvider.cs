/*
 * Connects the Chartboost SDK for interstitial and rewarded ads; banners are not offered. A single
 * provider, created once, subscribes to the SDK's static events in its constructor and routes each
 * event to the matching agent. ProcessParams starts the SDK, and the didInitialize callback then
 * applies consent and settings and reports the outcome. Both agents share FullscreenAgent, whose
 * is_showing flag decides the answer to the shouldDisplay callbacks and lets each showing close
 * only once.
 */
using System;

using OBTAVEL.ADS.Core.Mediation.Common;
using UnityEngine;
using ChartboostSDK;
using OBTAVEL.ADS.Core.Mediation.Agents;

namespace OBTAVEL.ADS.Core.Mediation
{
	[AdsProviderNetAttribute("Chartboost")]
	public class ChartboostProvider : AdProviderBase
	{
		
		private static ChartboostProvider instance;

		private ChartboostProvider ()
		{
			SetListeners ();
		}


		/// <summary>
		/// Returns the provider only on the first call and null after that, so the SDK events are
		/// subscribed only once.
		/// </summary>
		public static ChartboostProvider Create()
		{
			if (instance == null) {
				return instance = new ChartboostProvider ();
			}
			return null;
		}

		#region Nested classes
		[Serializable]
		public class ChartboostParams
		{
			public string AppID;
			public string AppSignature;
			public ChartboostParams ()
			{}
			public ChartboostParams (string AppID, string AppSignature)
			{
				this.AppID = AppID;
				this.AppSignature = AppSignature;
			}

			public bool IsValid()
			{
				return !string.IsNullOrEmpty (AppID) && !string.IsNullOrEmpty (AppSignature);
			}

			/// <summary>
			/// Values are never printed: the result is "[ AppID  AppSignature ]" when both are set,
			/// otherwise "[ ]".
			/// </summary>
			public string GetNotEmptyParams()
			{
				return "[" + (IsValid() ? (" AppID " + " " + "AppSignature" + " ") : " ") + "]";
			}


		}

		/// <summary>
		/// Shared logic for Chartboost fullscreen ads at one CBLocation; subclasses supply the
		/// cache, check and show calls.
		/// </summary>
		private abstract class FullscreenAgent : InterstitialBaseAgent
		{
			
			protected CBLocation location;
			/// <summary>
			/// Set when ShowAd is called with an ad ready and cleared by the first AdClosed; the
			/// shouldDisplay callbacks allow display only while it is set.
			/// </summary>
			protected bool is_showing;
			public FullscreenAgent (IInterstitialListener listener, CBLocation location) : base(listener)
			{
				this.location = location;
			}

			public override void DisposeAd ()
			{
				
			}

			/// <summary>
			/// An ad that is already cached is reported ready at once; otherwise caching starts and
			/// the result comes back through the didCache or didFailToLoad callbacks.
			/// </summary>
			public override void LoadAd (bool position_changed, bool size_changed)
			{
				if (!IsAdReady ()) {
					CacheAd ();
				} else {
					AdReadyChanged (true);
				}
			}

			protected abstract void CacheAd();

			public override void ShowAd ()
			{
				// Calling ShowAd with nothing cached leaves is_showing false, so shouldDisplay
				// refuses any display.
				is_showing = IsAdReady();
			}

			public bool IsShowing()
			{
				return is_showing;
			}

			public override void AdClosed()
			{
				// Closes that didn't follow a ShowAd, or that repeat one already handled, are
				// dropped before they reach the listener.
				if (is_showing) {
					is_showing = false;
					base.AdClosed ();
				}
			}
		}

		private class InterstitialAgent : FullscreenAgent
		{
			public InterstitialAgent (IInterstitialListener listener, CBLocation location) : base(listener, location)
			{
				this.location = location;
			}

			protected override void CacheAd ()
			{
				Chartboost.cacheInterstitial(location);
			}

			public override bool IsAdReady ()
			{
				return Chartboost.hasInterstitial (location);
			}

			public override void ShowAd ()
			{
				// base.ShowAd must run first, because is_showing has to be set before the SDK asks
				// shouldDisplayInterstitial.
				base.ShowAd ();
				Chartboost.showInterstitial(location);
			}
		}

		private class RewardedAgent : FullscreenAgent, IRewardedAgent
		{
			public RewardedAgent (IRewardedListener listener, CBLocation location) : base(listener, location)
			{}

			protected override void CacheAd ()
			{
				Chartboost.cacheRewardedVideo(location);
			}

			public override bool IsAdReady ()
			{
				return Chartboost.hasRewardedVideo(location);
			}

			public override void ShowAd ()
			{
				base.ShowAd ();
				Chartboost.showRewardedVideo(location);
			}

			/// <summary>
			/// The cast holds because the constructor accepts only an IRewardedListener.
			/// </summary>
			public void AdCompleted()
			{
				((IRewardedListener)listener).OnCompleted ();
			}
		}
		#endregion

		private string demo_app_id {
			get {
				// iPhone players get the iOS demo values; every other platform gets the Android
				// ones.
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					return "YOUR_IOS_DEMO_APP_ID";
				}
				return "YOUR_ANDROID_DEMO_APP_ID";
			}
		}

		private string demo_app_signature {
			get {
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					return "YOUR_IOS_DEMO_APP_SIGNATURE";
				}
				return "YOUR_ANDROID_DEMO_APP_SIGNATURE";
			}
		}


		private const string network = "Chartboost";
		private InterstitialAgent interstitial;
		private RewardedAgent rewarded;

		private const bool REQUEST_ON_FIRST_SESSION = false;
		/// <summary>
		/// With automatic caching off, ads are cached only when LoadAd calls CacheAd.
		/// </summary>
		private const bool AUTO_CHACHE = false;

		private const string androidExampleAppID = "YOUR_ANDROID_EXAMPLE_APP_ID";
		private const string androidExampleAppSignature = "YOUR_ANDROID_EXAMPLE_APP_SIGNATURE";
		private const string iOSExampleAppID = "YOUR_IOS_EXAMPLE_APP_ID";
		private const string iOSExampleAppSignature = "YOUR_IOS_EXAMPLE_APP_SIGNATURE";


		private bool initialized;

		/// <summary>
		/// Both agents use this same default location.
		/// </summary>
		private CBLocation location = CBLocation.Default;

		protected override string GetNetwork ()
		{
			return network;
		}

		protected override void ProcessParams(string json_settings)
		{
			LogMessage("processing JSON params", false);
			ChartboostParams settings = json_settings.Equals(demo_id) ? new ChartboostParams(demo_app_id, demo_app_signature) : JsonUtility.FromJson<ChartboostParams>(json_settings);

			if (settings != null && settings.IsValid())
			{
				LogMessage("initializing with " + settings.GetNotEmptyParams(), false);
				// Success or failure is reported later from didInitialize, not here.
				Chartboost.CreateWithAppId(settings.AppID, settings.AppSignature);
			}
			else
			{
				OnInitialized(false, "init failure, not all params received");
			}
		}


		protected override void UpdateConsent ()
		{
			// Consent is sent only after the SDK reports it is initialized; didInitialize applies
			// the current value at that point.
			if (initialized) {
				Chartboost.setPIDataUseConsent (consent ? CBPIDataUseConsent.YesBehavioral : CBPIDataUseConsent.NoBehavioral);
			}
		}

		private void SetUpSDKSettings()
		{
			UpdateConsent ();

			Chartboost.setShouldRequestInterstitialsInFirstSession(REQUEST_ON_FIRST_SESSION);
			Chartboost.setAutoCacheAds(AUTO_CHACHE);
		}

		private void SetListeners()
		{
			Chartboost.didInitialize += didInitialize;
			Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
			Chartboost.didDismissInterstitial += didDismissInterstitial;
			Chartboost.didClickInterstitial += didClickInterstitial;
			Chartboost.didCacheInterstitial += didCacheInterstitial;
			Chartboost.shouldDisplayInterstitial += shouldDisplayInterstitial;
			Chartboost.didFailToRecordClick += didFailToRecordClick;
			Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
			Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
			Chartboost.didClickRewardedVideo += didClickRewardedVideo;
			Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
			Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideo;
			Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
			Chartboost.willDisplayVideo += willDisplayVideo;
		}

		protected override IBannerAgent GetBannerAgent ()
		{
			return null;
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

		/// <summary>
		/// Chartboost banners are not offered, so no banner listener is accepted.
		/// </summary>
		public override bool TrySetBannerListener (IBannerListener listener)
		{
			return false;
		}

		public override bool TrySetInterListener (IInterstitialListener listener)
		{
			// Each call replaces the agent and reports success.
			interstitial = new InterstitialAgent (listener, location);
			return interstitial != null;
		}

		public override bool TrySetRewardedListener (IRewardedListener listener)
		{
			rewarded = new RewardedAgent (listener, location);
			return rewarded != null;
		}
		#endregion

		#region Listener_methods

		private void didInitialize(bool status)
		{
			// initialized is set before SetUpSDKSettings so that UpdateConsent passes its check;
			// after a failed start consent is skipped, but the other settings are still applied.
			initialized = status;
			LogMessage(string.Format("didInitialize: {0}", status), false);
			SetUpSDKSettings ();
			OnInitialized(status, status ? string.Empty : "init failure, SDK did not initialize");
		} 

		private void didFailToLoadInterstitial(CBLocation location, CBImpressionError error)
		{
			LogMessage(string.Format("didFailToLoadInterstitial: {0} at location {1}", error, location), true);
			if (interstitial != null) {
				// A display error ends the current showing: the agent is closed first, which
				// clears is_showing and notifies OnClosed, and then the failure is reported.
				if (CBImpressionError.ErrorDisplayingView == error) {
					interstitial.AdClosed ();
				}
				interstitial.AdReadyChanged (false, error.ToString());
			}
		}

		/// <summary>
		/// Dismissal goes through AdClosed, so it reaches the listener only once per showing.
		/// </summary>
		private void didDismissInterstitial(CBLocation location)
		{
			if (interstitial != null) {
				interstitial.AdClosed ();
			}
		}

		private void didClickInterstitial(CBLocation location)
		{
			if (interstitial != null) {
				interstitial.AdClicked ();
			}
		}

		private void didCacheInterstitial(CBLocation location)
		{
			if (interstitial != null) {
				interstitial.AdReadyChanged (true);
			}
		}

		private bool shouldDisplayInterstitial(CBLocation location)
		{
			// Answers the SDK's display question and, when display is allowed, tells the listener
			// the ad is shown.
			bool show_it = interstitial != null && interstitial.IsShowing ();
			if (show_it) {
				interstitial.AdShown ();
			}
			return show_it;
		}

		private void didFailToRecordClick(CBLocation location, CBClickError error)
		{
			LogMessage(string.Format("didFailToRecordClick: {0} at location: {1}", error, location), true);
		}

		private void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
		{
			if (rewarded != null) {
				// Same order as for interstitials: close on a display error, then report not
				// ready.
				if (CBImpressionError.ErrorDisplayingView == error) {
					rewarded.AdClosed ();
				}
				rewarded.AdReadyChanged (false, error.ToString());
			}
		}

		private void didDismissRewardedVideo(CBLocation location)
		{
			if (rewarded != null) {
				rewarded.AdClosed ();
			}
		}

		private void didClickRewardedVideo(CBLocation location)
		{
			if (rewarded != null) {
				rewarded.AdClicked ();
			}
		}

		private void didCacheRewardedVideo(CBLocation location)
		{
			if (rewarded != null) {
				rewarded.AdReadyChanged (true);
			}
		}

		private bool shouldDisplayRewardedVideo(CBLocation location)
		{
			// As for interstitials, display is allowed only after ShowAd, and allowing it also
			// reports the ad as shown.
			bool show_it = rewarded != null && rewarded.IsShowing ();
			if (show_it) {
				rewarded.AdShown ();
			}
			return show_it;
		}

		private void didCompleteRewardedVideo(CBLocation location, int reward)
		{
			if (rewarded != null) {
				rewarded.AdCompleted ();
			}
		}

		private void willDisplayVideo(CBLocation location)
		{
			LogMessage("willDisplayVideo: " + location, false);
		}

		#endregion

	}
}
