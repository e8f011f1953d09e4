/*
 * Provides the Facebook Audience Network ads. ProcessParams turns the JSON settings, or the DEMO
 * keyword, into placement IDs and reports initialization. Each TrySet*Listener call then builds a
 * fresh agent, but only for a placement that is set, and the base class routes requests to these
 * agents by ad type. Each nested agent wraps one SDK ad object registered on a shared persistent
 * GameObject and turns SDK callbacks into ready, click, show, close and completion events. Banners
 * also subscribe to the orientation monitor so they can be placed again after the device rotates.
 */
using UnityEngine;
using System;
using OBTAVEL;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core.Mediation;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;
using AudienceNetwork;
using AudienceNetwork.Utility;

namespace OBTAVEL.ADS.Core.Mediation {

[AdsProviderNet(AdNetwork.Facebook)]
public class FacebookProvider : AdProviderBase {

	/// <summary>
	/// Filled by JsonUtility, so the public field names must match the JSON keys.
	/// </summary>
	[Serializable]
	public class FacebookParams {
		public string banner_PlacementID = string.Empty;
		public string inter_PlacementID = string.Empty;
		public string reward_PlacementID = string.Empty;
		public FacebookParams() { }

		public FacebookParams(string banner_PlacementID, string inter_PlacementID, string reward_PlacementID) {
			this.banner_PlacementID = banner_PlacementID;
			this.inter_PlacementID = inter_PlacementID;
			this.reward_PlacementID = reward_PlacementID;
		}

		/// <summary>
		/// Valid when at least one placement is set; for an empty one, the matching TrySet*Listener
		/// call returns false.
		/// </summary>
		public bool IsValid() {
			return !string.IsNullOrEmpty(banner_PlacementID) || !string.IsNullOrEmpty(inter_PlacementID) || !string.IsNullOrEmpty(reward_PlacementID);
		}

		/// <summary>
		/// Lists only the names of the set fields, never their values, e.g. "[ banner_PlacementID
		/// reward_PlacementID ]".
		/// </summary>
		public string GetNotEmptyParams() {
			string str = "[";
			if(!string.IsNullOrEmpty(banner_PlacementID)) {
				str += " banner_PlacementID ";
			}
			if(!string.IsNullOrEmpty(inter_PlacementID)) {
				str += " inter_PlacementID ";
			}
			if(!string.IsNullOrEmpty(reward_PlacementID)) {
				str += " reward_PlacementID ";
			}
			str += "]";
			return str;
		}
	}

	private static FacebookProvider instance;

	private const string network = AdNetwork.Facebook;

	/// <summary>
	/// Static, so every provider instance shares the one handler object that the SDK ad objects
	/// register on.
	/// </summary>
	private static GameObject ad_handler;
	private FacebookParams settings;
	private BannerAgent banner;
	private InterstitialAgent interstitial;
	private RewardedAgent rewarded;

	private const string demo_placement = "YOUR_PLACEMENT_ID";
	private const string demo_banner_placement = "IMG_16_9_APP_INSTALL#" + demo_placement;
	private const string demo_interstitial_placement = demo_placement;
	private const string demo_rewarded_placement = demo_placement;

	/// <summary>
	/// Creates the shared handler only once and keeps it across scene loads with DontDestroyOnLoad.
	/// AdUtility is initialized in the same step, so later constructions skip both.
	/// </summary>
	private FacebookProvider() {
		if (ad_handler == null) {
			ad_handler = new GameObject("FacebookAdHandler");
			GameObject.DontDestroyOnLoad(ad_handler);

			AudienceNetwork.Utility.AdUtility.Initialize();
		}
	}

	/// <summary>
	/// Forwards to the static DeviceOrientationMonitor event, so a handler added here stays
	/// registered until it is removed explicitly.
	/// </summary>
	private event Action OnOrientationChanged {
		add {
			DeviceOrientationMonitor.AddListener(value);
		}
		remove {
			DeviceOrientationMonitor.RemoveListener(value);
		}
	}

	/// <summary>
	/// Public way to obtain a provider, since the constructor is private.
	/// </summary>
	public static AdProviderBase Create() {
		return new FacebookProvider ();
	}

	protected override void ProcessParams(string json_settings) {
		LogMessage("processing JSON params");

		// The literal DEMO (demo_id) selects the built-in demo placements for all three formats;
		// any other string is parsed as JSON into FacebookParams.
		settings = json_settings.Equals(demo_id) ?
			new FacebookParams(demo_banner_placement, demo_interstitial_placement, demo_rewarded_placement) :
			JsonUtility.FromJson<FacebookParams>(json_settings);

		// The null-conditional keeps this log line from throwing if parsing yields null.
		LogMessage("processing params " + settings?.GetNotEmptyParams());

		// The child-directed flag reaches the SDK before success is reported; Init set
		// ad_content_settings before calling this method.
		if (settings != null && settings.IsValid()) {
			AdSettings.SetIsChildDirected(ad_content_settings.tagged_for_children);
			OnInitialized(true, string.Empty);
		} else {
			OnInitialized(false, "init failure, not all params received");
		}
	}

	/// <summary>
	/// Left empty: SetConsent still stores the value in the base class, but it is not passed on to
	/// these agents.
	/// </summary>
	protected override void UpdateConsent() {
	}

	protected override string GetNetwork() {
		return network;
	}

	protected override IBannerAgent GetBannerAgent() {
		return banner;
	}

	protected override IInterstitialAgent GetInterstitialAgent() {
		return interstitial;
	}

	protected override IRewardedAgent GetReweardedAgent() {
		return rewarded;
	}

	/// <summary>
	/// Needs settings from a successful ProcessParams. With no banner placement it returns false
	/// and keeps the previous agent.
	/// </summary>
	public override bool TrySetBannerListener(IBannerListener listener) {
		string placement = settings.banner_PlacementID;
		if (!string.IsNullOrEmpty (placement)) {
			if (banner != null)
				OnOrientationChanged -= banner.OnOrientationChanged;
			banner = new BannerAgent (placement, listener);
			// Each call makes a new agent and adds a new handler; the earlier banner agent is
			// unsubscribed from rotation events first.
			OnOrientationChanged += banner.OnOrientationChanged;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Each successful call replaces the interstitial agent with a new one bound to the given
	/// listener.
	/// </summary>
	public override bool TrySetInterListener(IInterstitialListener listener) {
		string placement = settings.inter_PlacementID;
		if (!string.IsNullOrEmpty (placement)) {
			interstitial = new InterstitialAgent (placement, listener);
			return true;
		}

		return false;
	}

	public override bool TrySetRewardedListener(IRewardedListener listener) {
		string placement = settings.reward_PlacementID;
		if (!string.IsNullOrEmpty (placement)) {
			rewarded = new RewardedAgent (placement, listener);
			return true;
		}

		return false;
	}

	/**
	 * Each agent is implemented in inner class
	 */

	private class BannerAgent : BannerBaseAgent {
		private AdView ad_view;
		private string placementID;

		/// <summary>
		/// ad_visible records whether the banner should be on screen, and rotation handling and
		/// UpdateAd check it; size_ok records whether the last requested height was supported.
		/// </summary>
		private bool ad_visible = false;
		private bool size_ok = false;

		public BannerAgent(string placementID, IBannerListener listener) : base(listener) {
			this.placementID = placementID;
		}


		/// <summary>
		/// Moves a visible banner off-screen at once, then after the 1f wait UpdateAd draws it
		/// again at the position computed for the new screen. Hidden banners are left untouched.
		/// </summary>
		public void OnOrientationChanged () {
			Debug.Log ("Banner OnOrientationChanged, ad visible = " + ad_visible);
			if (ad_visible) {
				MoveAdOutOfScreen ();
				CoroutineHandler.Start (new CoroutineHandler.Wait (1f, UpdateAd, false, true), false);
			}
		}

		/// <summary>
		/// Checks again because a HideAd or DisposeAd during the wait clears ad_visible, and the
		/// banner must then stay hidden.
		/// </summary>
		private void UpdateAd () {
			if (ad_visible) {

				ShowAd ();
			}
		}

		/// <summary>
		/// Heights other than 50, 90 and 250 dispose the view and report NotSupportedSize. If only
		/// the position changed and an ad is ready, it is hidden and reported ready again instead
		/// of reloaded, so the next ShowAd places it. Otherwise the old view is disposed and a new
		/// AdView is loaded.
		/// </summary>
		public override void LoadAd(bool position_changed, bool size_changed) {
			AdSize size = listener.GetSize();
			size_ok = IsSupportedSize(size);
			if(!size_ok) {
				DisposeAd();
				OnAdReadyChanged(false, "NotSupportedSize");
				return;
			}
			if (!size_changed && position_changed && IsAdReady()) {
				HideAd();
				AdReadyChanged(true);
				return;
			}

			DisposeAd();

			ad_view = new AdView(placementID, ConvertSize(size));
			ad_view.Register(ad_handler);
			// Reports ready only when the loaded view is also valid.
			ad_view.AdViewDidLoad = delegate() {
				bool is_valid = ad_view.IsValid();
				AdReadyChanged(is_valid, is_valid ? string.Empty : "NotValidAd");
			};
			ad_view.AdViewDidFailWithError = delegate(string error) {
				AdReadyChanged(false, error);
			};
			ad_view.AdViewDidClick = AdClicked;

			ad_view.LoadAd();
		}

		public override void DisposeAd () {
			ad_visible = false;

			if(ad_view != null) {
				ad_view.Dispose();
				ad_view = null;
			}
		}

		public override void HideAd() {
			ad_visible = false;
			MoveAdOutOfScreen();
		}

		/// <summary>
		/// Showing the view at float.MinValue coordinates puts it off-screen but keeps it loaded,
		/// so it can be shown again without a new request.
		/// </summary>
		private void MoveAdOutOfScreen()
		{
			if(ad_view != null) {
				ad_view.Show(float.MinValue, float.MinValue);
			}
		}

		/// <summary>
		/// Needs a supported size, a live and valid view, and the base agent's ad_ready flag.
		/// </summary>
		public override bool IsAdReady() {
			return size_ok && ad_view != null && ad_view.IsValid() && ad_ready;
		}

		/// <summary>
		/// Reads size and position from the listener on every call, so a changed position takes
		/// effect on the next show.
		/// </summary>
		public override void ShowAd() {
			if(ad_view != null) {
				AdSize size = listener.GetSize ();
				AudienceNetwork.AdSize bsize = ConvertSize (size);

				double	x;
				double	y;

				ConvertPosition(listener.GetPosition(), out x, out y, bsize);

				ad_view.Show(x, y, size.w, size.h);

				ad_visible = true;
			}
		}

		private bool IsSupportedSize(AdSize size) {
			return size.h == 50 || size.h == 90 || size.h == 250;
		} 

		/// <summary>
		/// Maps 90 and 250 to their SDK sizes and any other height to the 50 size; LoadAd has
		/// already rejected heights it cannot use.
		/// </summary>
		private AudienceNetwork.AdSize ConvertSize(AdSize size) {
			if(size.h == 90) {
				return AudienceNetwork.AdSize.BANNER_HEIGHT_90;
			}
			if(size.h == 250) {
				return AudienceNetwork.AdSize.RECTANGLE_HEIGHT_250;
			}
			return AudienceNetwork.AdSize.BANNER_HEIGHT_50;
		}

		/// <summary>
		/// The switch first sets x to -1, 0 or 1 for left, centre or right, and sets align_y for
		/// bottom positions; any other value stays centred at the top. Example: width 1080 and
		/// banner width 320 give x 380 when centred or 760 on the right; height 1920 and banner
		/// height 50 give y 1870 at the bottom.
		/// </summary>
		private void ConvertPosition(AdPosition pos, out double x, out double y, AudienceNetwork.AdSize size) {
			x = 0;
			bool align_y = false;
			switch(pos) {
			case AdPosition.BottomCenter:
			case AdPosition.BottomAbsoluteCenter:
				align_y = true;
				break;
			case AdPosition.BottomLeft:
			case AdPosition.BottomAbsoluteLeft:
				align_y = true;
				x = -1;
				break;
			case AdPosition.BottomRight:
			case AdPosition.BottomAbsoluteRight:
				align_y = true;
				x = 1;
				break;
			case AdPosition.Left:
				x = -1;
				break;
			case AdPosition.Right:
				x = 1;
				break;
			}

			double	height 	= AdUtility.Height();
			double	width 	= AdUtility.Width();

			y = align_y ? height - listener.GetSize ().h : 0;

			int 	w 	= listener.GetSize().w;

			if(x != 0) {
				x = x > 0 ? width - w : 0;
			} else {//center x
				x = (width - w) * 0.5f;
			}
		}
	}

	private class InterstitialAgent : InterstitialBaseAgent {


		private InterstitialAd interstitialAd;
		private string placementID;

		public InterstitialAgent(string placementID, IInterstitialListener listener) : base(listener) {
			this.placementID = placementID;
		}

		public override void DisposeAd () {
			if(interstitialAd != null) {
				interstitialAd.Dispose();
				interstitialAd = null;
			}
		}

		/// <summary>
		/// Each load creates a new SDK ad on the shared handler; ready is reported only if the SDK
		/// marks it valid once it has loaded.
		/// </summary>
		public override void LoadAd(bool position_changed, bool size_changed) {
			interstitialAd = new InterstitialAd(placementID);
			interstitialAd.Register(ad_handler);
			interstitialAd.InterstitialAdDidLoad = delegate () {
				if(interstitialAd.IsValid()) {
					AdReadyChanged(true);
				} else {
					AdReadyChanged(false, "Interstitial is invalid");
				}
			};
			interstitialAd.InterstitialAdDidFailWithError = delegate (string error) {
				AdReadyChanged(false, error);
			};
			interstitialAd.InterstitialAdDidClick = AdClicked;
			interstitialAd.InterstitialAdDidClose = AdClosed;
			interstitialAd.interstitialAdActivityDestroyed = delegate () {
				Debug.LogError("Interstitial activity destroyed without being closed first.");
			};

			interstitialAd.LoadAd();
		}

		public override bool IsAdReady() {
			return interstitialAd != null && interstitialAd.IsValid() && ad_ready;
		}

		/// <summary>
		/// AdShown fires as soon as Show is called, not from an SDK callback.
		/// </summary>
		public override void ShowAd () {
			if(interstitialAd != null) {
				interstitialAd.Show();
				AdShown();
			}
		}

		/// <summary>
		/// Disposing on close sets interstitialAd to null, so IsAdReady stays false until the next
		/// LoadAd builds a new ad.
		/// </summary>
		public override void AdClosed () {
			DisposeAd();
			base.AdClosed ();
		}
	}

	private class RewardedAgent : RewardedBaseAgent {
		private RewardedVideoAd rewardedVideoAd;
		private string placementID;

		public RewardedAgent(string placementID, IRewardedListener listener) : base(listener) {
			this.placementID = placementID;
		}


		public override void LoadAd(bool position_changed, bool size_changed) {
			rewardedVideoAd = new RewardedVideoAd(placementID);
			rewardedVideoAd.Register(ad_handler);
			rewardedVideoAd.RewardedVideoAdDidLoad = delegate () {
				if(rewardedVideoAd.IsValid()) {
					AdReadyChanged(true);
				} else {
					AdReadyChanged(false, "Rawarded is invalid");
				}
			};
			rewardedVideoAd.RewardedVideoAdDidFailWithError = delegate (string error) {
				AdReadyChanged(false, error);
			};
			rewardedVideoAd.RewardedVideoAdDidClick = AdClicked;
			// Completion goes to AdCompleted, which calls the rewarded listener's OnCompleted;
			// closing arrives separately through AdClosed.
			rewardedVideoAd.RewardedVideoAdComplete = AdCompleted;
			rewardedVideoAd.RewardedVideoAdDidClose = AdClosed;
			rewardedVideoAd.RewardedVideoAdActivityDestroyed = delegate () {
				Debug.LogError("Rewarded video activity destroyed without being closed first.");
			};

			rewardedVideoAd.LoadAd();
		}

		public override void DisposeAd () {
			if(rewardedVideoAd != null) {
				rewardedVideoAd.Dispose();
				rewardedVideoAd = null;
			}
		}

		public override bool IsAdReady() {
			return rewardedVideoAd != null && rewardedVideoAd.IsValid() && ad_ready;
		}

		public override void ShowAd () {
			if(rewardedVideoAd != null) {
				rewardedVideoAd.Show();
				AdShown();
			}
		}

		/// <summary>
		/// Disposes before notifying, as the interstitial does, so a reload is needed before this
		/// ad can be shown again.
		/// </summary>
		public override void AdClosed () {
			DisposeAd();
			base.AdClosed ();
		}
	}
}

}
