/*
 * Adapts the Kidoz SDK, whose calls and events are static, to the mediation base class. The
 * private constructor subscribes this provider's handlers to those events and creates the SDK
 * instance if none exists, and Create lets that happen only once. ProcessParams validates the app
 * id and token and calls init; success or failure then arrives through onKidozInitSuccess or
 * onKidozInitError, except invalid params, which fail at once. Load results, opens, closes and
 * reward completion are routed to the matching agent field through the base class, while the
 * agents only issue load, show and hide calls to the SDK.
 */
using UnityEngine;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;

namespace OBTAVEL.ADS.Core.Mediation
{
	[AdsProviderNetAttribute("Kidoz")]
	public class KidozProvider : AdProviderBase
	{
		private static KidozProvider instance = null;

		/// <summary>
		/// Because Create builds only one provider, each handler is attached to the static SDK
		/// events a single time.
		/// </summary>
		private KidozProvider ()
		{
			SetListeners ();

			KidozSDK.Kidoz.SetiOSAppPauseOnBackground(true);

			if (KidozSDK.Kidoz.Instance == null) {
				KidozSDK.Kidoz.Create ();
			}
		}

		[System.Serializable]
		public class KidozParams
		{
			public string AppID;
			public string Token;

			public KidozParams () {}

			public KidozParams (string AppID, string Token) 
			{
				this.AppID = AppID;
				this.Token = Token;
			}

			/// <summary>
			/// Both the app id and the token must be non-empty.
			/// </summary>
			public bool IsValid()
			{
				return  !string.IsNullOrEmpty (AppID) &&
					!string.IsNullOrEmpty(Token);
						

			}

			/// <summary>
			/// Prints field names, not values: "[ AppID  Token ]" when both are set, otherwise "[
			/// ]"; ProcessParams logs it only after IsValid has passed.
			/// </summary>
			public string GetNotEmptyParams()
			{
				string result = "[";
				result += (IsValid () ? " AppID  Token " : " ");
				result += "]";

				return result;
			}
		}

		private const string network = "Kidoz";

		private string demo_publisher_id
		{
			get {
				if (Application.platform == RuntimePlatform.IPhonePlayer)
					return "YOUR_IOS_PUBLISHER_ID";
				else
					return "YOUR_ANDROID_PUBLISHER_ID";
			}
		}
		private string demo_security_token
		{
			get {
				if (Application.platform == RuntimePlatform.IPhonePlayer)
					return "YOUR_IOS_SECURITY_TOKEN";
				else
					return "YOUR_ANDROID_SECURITY_TOKEN";
			}
		}

		/// <summary>
		/// Returns null on every call after the first, so the constructor and its event
		/// subscriptions run once.
		/// </summary>
		public static KidozProvider Create()
		{
			if (instance == null)
			{
				return instance = new KidozProvider();
			}
			return null;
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

		protected override string GetNetwork()
		{
			return network;
		}

		/// <summary>
		/// Sticky and plain top positions share a Kidoz position; any value not listed falls back
		/// to BOTTOM.
		/// </summary>
		private static KidozSDK.Kidoz.BANNER_POSITION ConvertAdPosition(AdPosition pos)
		{
			KidozSDK.Kidoz.BANNER_POSITION banner_position = KidozSDK.Kidoz.BANNER_POSITION.BOTTOM;

			switch (pos) {
			case AdPosition.StickyTop:
			case AdPosition.Top:
				banner_position = KidozSDK.Kidoz.BANNER_POSITION.TOP;
				break;
			case AdPosition.StickyTopLeft:
			case AdPosition.TopLeft:
				banner_position = KidozSDK.Kidoz.BANNER_POSITION.TOP_LEFT;
				break;
			case AdPosition.StickyTopRight:
			case AdPosition.TopRight:
				banner_position = KidozSDK.Kidoz.BANNER_POSITION.TOP_RIGHT;
				break;

			case AdPosition.Bottom:
				banner_position = KidozSDK.Kidoz.BANNER_POSITION.BOTTOM;
				break;
			case AdPosition.BottomLeft:
				banner_position = KidozSDK.Kidoz.BANNER_POSITION.BOTTOM_LEFT;
				break;
			case AdPosition.BottomRight:
				banner_position = KidozSDK.Kidoz.BANNER_POSITION.BOTTOM_RIGHT;
				break;
			}

			return banner_position;
		}

		/// <summary>
		/// Valid params only start initialization here; OnInitialized is called later by the init
		/// event handlers, while invalid params report failure immediately.
		/// </summary>
		protected override void ProcessParams(string json_settings)
		{
			LogMessage( "processing JSON params" );

			// A string equal to demo_id selects the placeholder publisher id and token for the
			// current platform; anything else is parsed as JSON into KidozParams.
			KidozParams settings = json_settings.Equals(demo_id) ? new KidozParams(demo_publisher_id,demo_security_token) : 
				JsonUtility.FromJson<KidozParams>(json_settings);

			if (settings != null && settings.IsValid()) 
			{
				LogMessage (string.Concat("initializing with ",settings.GetNotEmptyParams()));
				KidozSDK.Kidoz.init(settings.AppID,settings.Token);

			} 
			else 
			{
				OnInitialized (false, "init failure, not all params received");
			}
		}

		protected override void UpdateConsent ()
		{
	
		}

		void SetListeners()
		{
			//Init
			KidozSDK.Kidoz.initSuccess += onKidozInitSuccess;
			KidozSDK.Kidoz.initError += onKidozInitError;

			//Banner
			KidozSDK.Kidoz.bannerReady += bannerReady;
			KidozSDK.Kidoz.bannerError += bannerError;
			KidozSDK.Kidoz.bannerNoOffers += bannerNoOffers;
			KidozSDK.Kidoz.bannerContentLoaded += bannerContentLoaded;
			KidozSDK.Kidoz.bannerContentLoadFailed += bannerContentLoadFailed;

			//Interstitial
			KidozSDK.Kidoz.interstitialOpen += interstitialOpen;
			KidozSDK.Kidoz.interstitialClose += interstitialClose;
			KidozSDK.Kidoz.interstitialReady += interstitialReady;
			KidozSDK.Kidoz.interstitialOnLoadFail += interstitialOnLoadFail;
			KidozSDK.Kidoz.interstitialOnNoOffers += interstitialOnNoOffers;

			//Rewarded
			KidozSDK.Kidoz.onRewardedDone += rewardedDone;
			KidozSDK.Kidoz.rewardedOpen += rewardedOpen;
			KidozSDK.Kidoz.rewardedClose += rewardedClose;
			KidozSDK.Kidoz.rewardedReady += rewardedReady;
			KidozSDK.Kidoz.rewardedOnLoadFail += rewardedOnLoadFail;
			KidozSDK.Kidoz.rewardedOnNoOffers += rewardedOnNoOffers;
		}

		/// <summary>
		/// Disposing any ad type just hides it through the base HideAd for that type.
		/// </summary>
		public override void DisposeAd (AdType type)
		{
			HideAd (type);
		}

		private BannerAgent banner = null;
		private InterstitialAgent interstitial = null;
		private RewardedAgent rewarded = null;

		public override bool TrySetBannerListener (IBannerListener listener)
		{
			banner = new BannerAgent (listener);
			return banner != null;
		}

		public override bool TrySetInterListener (IInterstitialListener listener)
		{
			interstitial = new InterstitialAgent (listener);
			return interstitial != null;
		}

		public override bool TrySetRewardedListener (IRewardedListener listener)
		{
			rewarded = new RewardedAgent (listener);
			return rewarded != null;
		}

		/// <summary>
		/// Content-level banner events are only logged; readiness comes from bannerReady,
		/// bannerError and bannerNoOffers.
		/// </summary>
		void bannerContentLoaded(string value)
		{
			LogMessage ("bannerContentLoaded " + value);
		}

		void bannerContentLoadFailed(string error)
		{
			LogMessage ("bannerContentLoadFailed " + error, true);
		}

		void bannerReady(string value)
		{
			AdReadyChanged (banner, true);
		}

		void bannerError(string error)
		{
			AdReadyChanged (banner, false, error);
		}

		void bannerNoOffers(string error)
		{			
			AdReadyChanged (banner, false, error);
		}

		void interstitialOpen(string value)
		{
			AdShown (interstitial);
		}

		void interstitialClose(string value)
		{
			AdClosed (interstitial);
		}

		void interstitialReady(string value)
		{
			AdReadyChanged (interstitial, true);
		}

		/// <summary>
		/// The prefix tells load failures apart from the no-offers case, which otherwise reach
		/// AdReadyChanged the same way.
		/// </summary>
		void interstitialOnLoadFail(string error)
		{
			error = "LoadFail " + error;
			AdReadyChanged (interstitial, false, error);
		}

		void interstitialOnNoOffers(string error)
		{
			error = "NoOffers " + error;
			AdReadyChanged (interstitial, false, error);
		}

		void rewardedOpen(string value)
		{
			AdShown (rewarded);
		}

		void rewardedClose(string value)
		{
			AdClosed (rewarded);
		}

		/// <summary>
		/// The handler is subscribed from construction, before any listener may be set, so
		/// completion is forwarded only when a rewarded agent exists.
		/// </summary>
		void rewardedDone(string value)
		{
			if (rewarded != null) {
				rewarded.AdCompleted ();
			}
		}

		void rewardedReady(string value)
		{
			AdReadyChanged (rewarded, true);
		}

		void rewardedOnLoadFail(string error)
		{
			error = "LoadFail " + error;
			AdReadyChanged (rewarded, false, error);
		}

		void rewardedOnNoOffers(string error)
		{
			error = "NoOffers " + error;
			AdReadyChanged (rewarded, false, error);
		}

		void onKidozInitSuccess(string value)
		{
			LogMessage ("InitSuccess " + value);
			OnInitialized (true);
		}

		void onKidozInitError(string error)
		{
			LogMessage ("InitError: " + error, true);
			OnInitialized (false, error);
		}


		/// <summary>
		/// Drives the single SDK banner; readiness needs both a supported size and the base
		/// ad_ready flag, and banner_visible remembers the last show or hide request.
		/// </summary>
		public class BannerAgent : BannerBaseAgent 
		{
			public BannerAgent (IBannerListener listener) : base(listener) {}

			private static AdSize supported_size = AdSize.Standard_banner_320x50;

			private bool size_ok = false;
			private bool banner_visible;

			public override bool IsAdReady ()
			{
				return size_ok && ad_ready;
			}

			public override void LoadAd (bool position_changed, bool size_changed)
			{
				AdSize size = listener.GetSize ();
				// Smart_banner and any size smaller than 320x50 in either dimension are rejected:
				// 300x250 fails on width 300 < 320, while 728x90 passes.
				if (size.Equals(AdSize.Smart_banner) || size.h < supported_size.h || size.w < supported_size.w) {
					size_ok = false;

					DisposeAd ();

					OnAdReadyChanged (false, "NotSupportedSize");

					return;
				}

				size_ok = true;

				KidozSDK.Kidoz.BANNER_POSITION pos = ConvertAdPosition (listener.GetPosition());

				// A new request is made only when no banner is ready or loading; otherwise the
				// existing banner is moved to the new position and, if already loaded and idle,
				// readiness is reported again.
				if (!IsAdReady() && !ad_loading) {

					base.LoadAd (position_changed, size_changed);

					KidozSDK.Kidoz.loadBanner (false, pos);
				}
				else
				{
					KidozSDK.Kidoz.setBannerPosition(pos);

					if (IsAdReady () && !ad_loading) {
						AdReadyChanged (true);
					}
				}
			}

			public override void ShowAd () 
			{
				ShowBanner (true);
			}

			public override void HideAd() 
			{
				ShowBanner (false);
			}

			/// <summary>
			/// Hides only when the last request was to show, so disposing an already hidden banner
			/// makes no SDK call.
			/// </summary>
			public override void DisposeAd () 
			{
				if (banner_visible) 
				{
					HideAd ();
				}
			}

			private void ShowBanner(bool show)
			{
				banner_visible = show;
				if (banner_visible) {
					KidozSDK.Kidoz.showBanner ();
				} else {
					KidozSDK.Kidoz.hideBanner ();
				} 
			}
		}

		public class InterstitialAgent : InterstitialBaseAgent 
		{
			public InterstitialAgent (IInterstitialListener listener) : base(listener) {}


			/// <summary>
			/// Readiness is asked of the SDK each time rather than taken from the ready flag.
			/// </summary>
			public override bool IsAdReady ()
			{
				return KidozSDK.Kidoz.getIsInterstitialLoaded ();
			}

			public override void DisposeAd() {}

			/// <summary>
			/// Skipped while ad_loading is set; otherwise the base LoadAd runs before the SDK
			/// request.
			/// </summary>
			public override void LoadAd (bool position_changed, bool size_changed)
			{
				if (!ad_loading) {
					base.LoadAd (position_changed, size_changed);

					KidozSDK.Kidoz.loadInterstitialAd (false);
				}
			}

			/// <summary>
			/// Shows without checking readiness; open and close come back through interstitialOpen
			/// and interstitialClose on the provider.
			/// </summary>
			public override void ShowAd () 
			{
				KidozSDK.Kidoz.showInterstitial ();
			}
		}

		public class RewardedAgent : RewardedBaseAgent
		{
			public RewardedAgent (IRewardedListener listener) : base(listener) {}


			/// <summary>
			/// Readiness, loading and showing mirror the interstitial agent with the SDK's rewarded
			/// calls; completion is delivered by the provider's rewardedDone.
			/// </summary>
			public override bool IsAdReady ()
			{
				return KidozSDK.Kidoz.getIsRewardedLoaded ();
			}
			public override void DisposeAd() {}

			public override void LoadAd (bool position_changed, bool size_changed)
			{
				if (!ad_loading) {
					base.LoadAd (position_changed, size_changed);

					KidozSDK.Kidoz.loadRewardedAd (false);
				}
			}

			public override void ShowAd () 
			{
				KidozSDK.Kidoz.showRewarded ();
			}


		}
	}
}
