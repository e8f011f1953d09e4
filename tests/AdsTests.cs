using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using AdSdk;
using ChartboostSDK;
using OBTAVEL;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core;
using OBTAVEL.ADS.Core.Mediation;
using OBTAVEL.ADS.Core.Mediation.Common;
using OBTAVEL.SceneManagement;
using UnityEngine;
using Xunit;

/// The ad mediation as the host starts it on Android: rules from the web stand-in, AdMob High and Low.
public class AdsTests
{
	static IAdStatus Status(AdType type, string identifier)
	{
		return AdsInterop.manager.GetStatus(type).FirstOrDefault(s => s.GetIdentifier() == identifier);
	}

	/// Loaded as the mediation counts it: the rules are in and the provider's listener has heard of
	/// the load, a frame after the SDK's IsReady (an ad closed by an earlier test is loading again).
	static bool Loaded(string identifier)
	{
		IAdStatus status = Status(AdType.Interstitial, identifier);
		return status != null && status.status == AdStatus.Succeeded && status.IsReady();
	}

	static string LastShown(AdType type)
	{
		AdsInterop.manager.GetLastInfo(type, out string label, out string mediation);
		return string.IsNullOrEmpty(mediation) ? null : label;
	}

	static void GoTo(string scene)
	{
		Game.Until(() => !SceneLoaderBase.IsLoadingLevel());
		SceneLoaderBase.SwitchToScene(scene);
		Game.Until(() => !SceneLoaderBase.IsLoadingLevel() && SceneLoaderBase.GetCurrentSceneName() == scene);
		StandInAds.CloseShown();
	}

	[Fact]
	public void InterstitialGoesDownTheOrderAndFallsBackOnNoFill()
	{
		Game.Start();
		StandInAds.CloseShown();
		Game.Until(() => Loaded("AdMob_High") && Loaded("AdMob_Low"));
		Assert.Equal(new[] { "AdMob_High", "AdMob_Low" }, AdsInterop.manager.GetStatus(AdType.Interstitial).Select(s => s.GetIdentifier()));
		Assert.True(ManagerGoogle.ShowInterstitial(false, true));
		Assert.Equal("AdMob_High", LastShown(AdType.Interstitial));
		Assert.Equal("GoogleMobileAds interstitial admob-high-interstitial", StandInAds.Shown);

		StandInAds.NoFill.Add("admob-high-interstitial");
		try
		{
			StandInAds.CloseShown();
			Game.Until(() => Status(AdType.Interstitial, "AdMob_High").status == AdStatus.Error);
			Assert.Equal("No Fill", Status(AdType.Interstitial, "AdMob_High").GetError());
			Assert.True(ManagerGoogle.ShowInterstitial(false, true));
			Assert.Equal("AdMob_Low", LastShown(AdType.Interstitial));
			Assert.Equal("GoogleMobileAds interstitial admob-low-interstitial", StandInAds.Shown);
		}
		finally
		{
			StandInAds.NoFill.Clear();
			StandInAds.CloseShown();
		}
	}

	/// A data folder for a host of its own whose cached rules, fresh for the hour, are the JSON given.
	static string DataWithRules(string rules)
	{
		string data = Game.NewDataFolder();
		Directory.CreateDirectory(Path.Combine(data, "cache"));
		File.WriteAllText(Path.Combine(data, "cache", "AdsRemoteOrder"), rules);
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"strings\":{\"adsremotelasttime\":\"" + DateTime.UtcNow.ToBinary() + "\"}}");
		return data;
	}

	/// Unity Ads, which is ready only after a poll, serves the banner and the interstitial: the banner
	/// starts it, and the interstitial, which finds it starting, hears of the start too and loads.
	[Fact]
	public void ProviderStartedByTheBannerAlsoLoadsTheInterstitial()
	{
		const string unity = """{"net":"Unity","label":"","settings":"{\"GameID\":\"1\",\"banner_PlacementID\":\"banner\",\"inter_PlacementID\":\"video\"}"}""";
		string output = Game.Host(DataWithRules("""{"Banner":[""" + unity + """],"Interstitial":[""" + unity + """],"Rewarded":[]}"""), "wait 6", "quit");
		Assert.Contains("AdSdk: UnityAds placement video requested", output);
	}

	/// Rules with no ads at all are rules too: read from the cache, not downloaded again.
	[Fact]
	public void RulesWithAllOrdersEmptyAreRead()
	{
		string output = Game.Host(DataWithRules("""{"Banner":[],"Interstitial":[],"Rewarded":[],"Location":"US"}"""), "wait 2", "quit");
		Assert.Contains("AdsRemoteSettings loaded from cache", output);
	}

	/// Consent given, then the rules read again (their JSON has no flags): the consent stays.
	[Fact]
	public void ConsentIsKeptWhenTheRulesAreReadAgain()
	{
		Game.Start();
		Game.Until(() => File.Exists(Path.Combine(Application.temporaryCachePath, "AdsRemoteOrder")));
		ManagerGoogle.SetConsent(true);
		try
		{
			AdsSettingsData loaded = null;
			AdsSettings.Load(data => loaded = data);
			Game.Until(() => loaded != null);
			Assert.True(loaded.askConsent);
		}
		finally
		{
			ManagerGoogle.SetConsent(false);
		}
	}

	[Fact]
	public void RequestWithoutConsentIsNonPersonalizedAlsoWithoutContentSettings()
	{
		Assert.Equal("1", GoogleAdsRequest.Build(null, false).extras["npa"]);
	}

	[Fact]
	public void SmallBannerIsShownInTheGameAndHiddenInTheMainMenu()
	{
		Game.Start();
		GoTo("Game");
		Game.Until(() => LastShown(AdType.Banner) == "AdMob_High");
		GoTo("MainMenu");
		Assert.Null(LastShown(AdType.Banner));
	}

	/// The rules read again (as InitAds reads them) from the cache, made fresh with the JSON given.
	static void ReadRules(string rules)
	{
		File.WriteAllText(Path.Combine(Application.temporaryCachePath, "AdsRemoteOrder"), rules);
		PlayerPrefs.SetString("adsremotelasttime", DateTime.UtcNow.ToBinary().ToString());
		AdsInterop.manager.InitAds(true);
	}

	/// AdMob High's banner is shown, then Unity Ads' banner, first in the order but started later, loads
	/// and waits out the shown one's minimum time; the rules read again meanwhile, the rebuilt manager
	/// shows it when the time is up.
	[Fact]
	public void RebuiltBannerManagerShowsTheBannerThatWaitedForTheShownOne()
	{
		Game.Start();
		GoTo("MainMenu");
		string cache = Path.Combine(Application.temporaryCachePath, "AdsRemoteOrder");
		Game.Until(() => File.Exists(cache) && Status(AdType.Banner, "AdMob_High").IsReady());
		string rules = File.ReadAllText(cache);
		JsonNode unity_first = JsonNode.Parse(rules);
		unity_first["Banner"].AsArray().Insert(0, JsonNode.Parse("""{"net":"Unity","label":"","settings":"{\"GameID\":\"1\",\"banner_PlacementID\":\"banner\"}"}"""));
		try
		{
			ReadRules(unity_first.ToJsonString());
			GoTo("Game");
			Game.Until(() => LastShown(AdType.Banner) == "AdMob_High");
			Game.Until(() => Status(AdType.Banner, "Unity").status == AdStatus.Succeeded && Status(AdType.Banner, "Unity").IsReady());
			ReadRules(unity_first.ToJsonString());
			Player.RunSeconds(5);
			AdsInterop.manager.GetLastInfo(AdType.Banner, out string shown, out _);
			Assert.Equal("Unity", shown);
		}
		finally
		{
			GoTo("MainMenu");
			ReadRules(rules);
		}
	}

	[Fact]
	public void InterstitialOfferSkipsItsScenesAndShowsInTheGameTransition()
	{
		Game.Start();
		GoTo("MainMenu");
		Game.Until(() => AdsInterop.manager.IsAdLoaded(AdType.Interstitial));
		Player.RunSeconds(31);
		Assert.True(ManagerGoogle.IsInterDelayPassed());
		var offer = SceneLoaderBase.FindOffer<InterstitialAdsOffer>();
		foreach(string scene in new[] { "None", "MainMenu", "RateMeScene", "PurchaseMeNew", "HomeADSBox" })
			Assert.Equal(OfferReply.goHead, offer.TryShow(scene, "Game"));
		bool obscured = false;
		SceneLoader.SimulateTransition(() => obscured = true);
		Player.RunSeconds(2);
		Assert.True(obscured);
		Assert.Null(StandInAds.Shown);

		GoTo("Game");
		Assert.True(ManagerGoogle.IsInterDelayPassed());
		int closed = 0;
		Action onClosed = () => closed++;
		ManagerGoogle.OnInterstitialClosed += onClosed;
		try
		{
			SceneLoader.SimulateTransition(() => { });
			Player.RunSeconds(2);
			Assert.StartsWith("GoogleMobileAds interstitial", StandInAds.Shown);
			Assert.True(AdsInterop.interstitial_shown);
			Assert.False(ManagerGoogle.IsInterDelayPassed());
			StandInAds.CloseShown();
			Player.RunFrames(3);
			Assert.Equal(1, closed);
			Assert.False(AdsInterop.interstitial_shown);
		}
		finally
		{
			ManagerGoogle.OnInterstitialClosed -= onClosed;
			GoTo("MainMenu");
		}
	}

	[Fact]
	public void RemoteRulesAreMergedWithTheBundledOnesAndCachedForAnHour()
	{
		Game.Start();
		string cache = Path.Combine(Application.temporaryCachePath, "AdsRemoteOrder");
		Game.Until(() => File.Exists(cache));
		AdsSettingsData merged = AdsSettings.settings;
		Assert.Equal("US", merged.Location);
		Assert.Equal("admob-app-id", merged.admob_app_id);
		string[] ids = merged.providers.Select(p => p.identifier).ToArray();
		Assert.Equal(new[] { "AdMob_High", "AdMob_Low", "OBTAVELTarget_Low" }, merged.Interstitial.Select(i => ids[i]));
		Assert.Contains("admob-high-banner", merged.providers[Array.IndexOf(ids, "AdMob_High")].settings);
		Assert.Equal(new[] { "AdMobRewarded", "OBTAVELTarget_Low" }, merged.Rewarded.Select(i => ids[i]));
		Assert.Contains("admob-rewarded", merged.providers[merged.Rewarded[0]].settings);

		string web = Web.WebServer.BaseUrl;
		Web.WebServer.BaseUrl = "http://127.0.0.1:9";
		try
		{
			AdsSettingsData loaded = null;
			AdsSettings.Load(data => loaded = data);
			Assert.Equal("US", loaded.Location);

			PlayerPrefs.SetString("adsremotelasttime", DateTime.UtcNow.AddHours(-2).ToBinary().ToString());
			loaded = null;
			AdsSettings.Load(data => loaded = data);
			Assert.Null(loaded);
			Game.Until(() => loaded != null);
			Assert.Same(AdsSettings.settings, loaded);
		}
		finally
		{
			Web.WebServer.BaseUrl = web;
		}
	}

	/// Hears one provider as the manager does: its init results, and the ads of a listener it was given.
	class ProviderListener : IAdProviderListener, IRewardedListener
	{
		public readonly List<bool> inits = new List<bool>();
		public int loaded;
		public AdPosition position = AdPosition.Bottom;
		public void OnInitialized(bool success, IAdAgentFactory factory, string message) { inits.Add(success); }
		public void Log(string message) { }
		public void LogError(string message) { }
		public void OnClick() { }
		public void OnLoaded() { loaded++; }
		public void OnFailedToLoad(string error) { }
		public AdPosition GetPosition() { return position; }
		public AdSize GetSize() { return AdSize.Standard_banner_320x50; }
		public void OnShown() { }
		public void OnClosed() { }
		public void OnCompleted() { }
	}

	/// A provider of its own: Create makes some only once a process (the game already holds AdMobRewarded's).
	static T New<T>() { return (T)Activator.CreateInstance(typeof(T), true); }

	static ProviderListener Init(IAdProvider provider, string settings)
	{
		var listener = new ProviderListener();
		provider.Init(new MediationInfo("Test", "", settings), listener, false, false);
		return listener;
	}

	/// Where the provider shows its banner asked at pos, as the SDK stand-in logs it.
	static string ShownAt(IAdProvider provider, ProviderListener listener, AdPosition pos)
	{
		listener.position = pos;
		provider.RequestAd(AdType.Banner, true, false);
		Game.Until(() => provider.IsAdReady(AdType.Banner));
		string line = Game.Logged(() => provider.ShowAd(AdType.Banner)).Single(l => l.Contains(" shown at "));
		provider.HideAd(AdType.Banner);
		return line.Substring(line.IndexOf(" shown at ") + 10);
	}

	[Fact]
	public void ProvidersReportAFailedInitOnlyAsAFailure()
	{
		Game.Start();
		foreach(IAdProvider provider in new IAdProvider[] { New<AppLovinProvider>(), New<FacebookProvider>(), New<InMobiProvider>() })
			Assert.Equal(new[] { false }, Init(provider, "").inits);

		Assert.Equal(new[] { true }, Init(New<AppLovinProvider>(), "{\"SDK_KEY\":\"applovin-key\",\"inter_zoneID\":\"applovin-inter\"}").inits);
		Assert.Equal(new[] { false }, Init(New<AppLovinProvider>(), "{\"SDK_KEY\":\"other-key\",\"inter_zoneID\":\"applovin-inter\"}").inits);

		ProviderListener chartboost = Init(New<ChartboostProvider>(), "{\"AppID\":\"app\",\"AppSignature\":\"signature\"}");
		// The SDK answers that it failed to start (the stand-in's own start always succeeds).
		var didInitialize = (Action<bool>)typeof(Chartboost).GetField("didInitialize", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		didInitialize(false);
		Assert.Equal(new[] { false }, chartboost.inits);
	}

	[Fact]
	public void BannersShowAtTheEdgeAndSideAsked()
	{
		Game.Start();
		var kidoz = New<KidozProvider>();
		ProviderListener listener = Init(kidoz, "{\"AppID\":\"app\",\"Token\":\"token\"}");
		Game.Until(() => listener.inits.Count > 0);
		Assert.True(kidoz.TrySetBannerListener(listener));
		var inmobi = New<InMobiProvider>();
		ProviderListener inmobi_listener = Init(inmobi, "{\"AccountID\":\"account\",\"banner_PlacementID\":\"inmobi-banner\"}");
		Assert.True(inmobi.TrySetBannerListener(inmobi_listener));
		foreach(var (pos, kidoz_place, inmobi_place) in new[] { (AdPosition.Top, "TOP", "TopCenter"),
			(AdPosition.TopLeft, "TOP_LEFT", "TopLeft"), (AdPosition.TopRight, "TOP_RIGHT", "TopRight"), (AdPosition.Bottom, "BOTTOM", "BottomCenter"),
			(AdPosition.BottomLeft, "BOTTOM_LEFT", "BottomLeft"), (AdPosition.BottomRight, "BOTTOM_RIGHT", "BottomRight") })
		{
			Assert.Equal(kidoz_place, ShownAt(kidoz, listener, pos));
			Assert.Equal(inmobi_place + " 320x50", ShownAt(inmobi, inmobi_listener, pos));
		}

		var applovin = New<AppLovinProvider>();
		listener = Init(applovin, "{\"SDK_KEY\":\"applovin-key\",\"banner_zoneID\":\"applovin-banner\"}");
		Assert.True(applovin.TrySetBannerListener(listener));
		string bottom = ShownAt(applovin, listener, AdPosition.BottomCenter);
		Assert.Equal(bottom.Split(' ')[0], ShownAt(applovin, listener, AdPosition.TopCenter).Split(' ')[0]);
	}

	[Fact]
	public void ARewardedListenerReplacedHearsNoMoreOfTheSharedVideo()
	{
		Game.Start();
		var rewarded = New<GoogleRewardedProvider>();
		Assert.Equal(new[] { true }, Init(rewarded, "{\"reward_AdUnit\":\"admob-rewarded\"}").inits);
		ProviderListener replaced = new ProviderListener(), current = new ProviderListener();
		Assert.True(rewarded.TrySetRewardedListener(replaced));
		Assert.True(rewarded.TrySetRewardedListener(current));
		rewarded.RequestAd(AdType.Rewarded, true, true);
		Game.Until(() => current.loaded > 0);
		Assert.Equal(0, replaced.loaded);
	}
}
