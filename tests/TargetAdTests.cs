using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JavaStandIns;
using OBTAVEL.ADS.TargetAd;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// The promoted-app ads (OBTAVEL.ADS.TargetAd) on Android: the native adapter stand-in asks the game's factory for ads,
/// over a list of apps each test sets, with the media of the web stand-in.
public class TargetAdTests
{
	/// The game started, with the ads asked for at startup settled, on the apps given as
	/// "alias model:hits:content ...".
	static ContentData Apps(params string[] apps)
	{
		Game.Start();
		// Both startup ads must leave the requested state before the list is replaced.
		Game.Until(() => TargetAdAdapter.Interstitial.state != "requested" && TargetAdAdapter.Banner.state != "requested");
		var data = new ContentData();
		foreach(string app in apps)
		{
			string[] words = app.Split(' ');
			// For example, "com.example.pizzachef Low:2:0 High:0:2" gives alias
			// com.example.pizzachef with model Low at 2 hits and content 0, and High at 0 hits and
			// content 2.
			data.data.Add(new CachedApp(words[0]) { models = words.Skip(1).Select(m => m.Split(':'))
				.Select(m => new Model { name = m[0], hits = int.Parse(m[1]), content = (AdContent)int.Parse(m[2]) }).ToArray() });
		}
		// Returns the same object the manager holds, so a test can watch its hits drop and its
		// apps disappear.
		return TargetAdManager.contentData = data;
	}

	static TargetAdAdapter Request(string model)
	{
		// Asks for an interstitial of the given model in group main; the state string then moves
		// on from requested.
		TargetAdAdapter ad = TargetAdAdapter.RequestInterstitial("{\"group\":\"main\",\"model\":\"" + model + "\"}", false);
		Game.Until(() => ad.state != "requested");
		return ad;
	}

	/// Requests an interstitial, shows it and gives the app whose video plays.
	static string ShowNext(string model)
	{
		TargetAdAdapter ad = Request(model);
		Assert.Equal("loaded", ad.state);
		Assert.True(TargetAdAdapter.Show());
		Game.Until(() => ad.state == "opened");
		// The video file is named after the app's alias, so its name without extension identifies
		// the app.
		return Path.GetFileNameWithoutExtension(UnityEngine.Object.FindObjectOfType<VideoPlayer>().url);
	}

	static void Destroy()
	{
		TargetAdAdapter.Destroy();
		// Two frames let the destroyed ad leave the scene before the next request.
		Player.RunFrames(2);
	}

	[Fact]
	public void StartupHandsTheFactoryOverAndTheListIsFetchedOncePerDay()
	{
		string data = Game.NewDataFolder();
		// First run: waits 2 s, shows an ad, waits 1 s and quits; the log shows the factory handed
		// over, the list filtered and a video played.
		string first = Game.Host(data, "wait 2", "targetad show", "wait 1", "quit");
		Assert.Contains("OBTAVELAdAdapter.setAdFactory(com.psvplugins.ads.UnityAdFactory proxy)", first);
		Assert.Contains("OBTAVELAdAdapter.filterInstalledApps(", first);
		Assert.Contains("OBTAVELAdAdapter.onAdLoaded(java.lang.Runnable, \"Pizza Chef\", byte[", first);
		Assert.Contains("Video: com.example.pizzachef.mp4 plays", first);
		Assert.Contains("OBTAVELAdAdapter.onAdOpened()", first);

		string second = Game.Host(data, "wait 2", "quit");
		// A second run the same day loads from the cached list without filtering again.
		Assert.Contains("OBTAVELAdAdapter.onAdLoaded()", second);
		Assert.DoesNotContain("filterInstalledApps", second);

		// The next day the list is fetched again: an app now installed is left out and its media deleted.
		string cache = Path.Combine(data, "cache", "OBTAVELTargetAdCacheData");
		ContentData yesterday = JsonUtility.FromJson<ContentData>(File.ReadAllText(cache));
		// Backdating createDate by a day makes the cache stale, and the installed list now holds
		// com.example.pizzachef.
		yesterday.createDate = DateTime.Today.AddDays(-1).ToBinary();
		File.WriteAllText(cache, JsonUtility.ToJson(yesterday));
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(data, "android")).FullName, "installed-packages.txt"), "com.example.pizzachef\n");
		string third = Game.Host(data, "wait 2", "targetad show", "wait 1", "quit");
		Assert.Contains("filterInstalledApps", third);
		Assert.DoesNotContain("com.example.pizzachef", File.ReadAllText(cache));
		Assert.False(File.Exists(Path.Combine(data, "cache", "psvtargetadcache", "com.example.pizzachef.mp4")));
	}

	[Fact]
	public void EachModelRotatesThroughTheAppsOnItsOwn()
	{
		Apps("com.example.pizzachef Low:-1:0 High:-1:2", "com.example.trainrun Low:-1:0 High:-1:2");
		var shown = new List<string>();
		foreach(string model in new[] { "Low", "Low", "High", "Low", "High" })
		{
			shown.Add(ShowNext(model));
			Destroy();
		}
		// Low goes pizzachef, trainrun, pizzachef; High keeps its own position and goes pizzachef,
		// trainrun.
		Assert.Equal(new[] { "com.example.pizzachef", "com.example.trainrun", "com.example.pizzachef", "com.example.pizzachef", "com.example.trainrun" }, shown);
	}

	[Fact]
	public void EachShowUsesAHitAndAnAppWithNoneLeftIsRemovedWithItsMedia()
	{
		ContentData apps = Apps("com.example.pizzachef Low:2:0 High:0:2", "com.example.trainrun Low:0:0");
		CachedApp pizza = apps[0];
		// Low starts at 2 hits, so the shows leave 1 and then 0. Each install click opens the
		// store and closes the ad.
		for(int hitsLeft = 1; hitsLeft >= 0; hitsLeft--)
		{
			Assert.Equal("com.example.pizzachef", ShowNext("Low"));
			Assert.Equal(hitsLeft, pizza.models[0].hits);
			Game.Until(() => GameObject.Find("InstallBtn") != null);
			List<string> log = Game.Logged(() => { Player.Click(GameObject.Find("InstallBtn")); Player.RunFrames(2); });
			Assert.Contains(log, l => l.StartsWith("Application.OpenURL https://play.google.com/store/apps/details?id=com.example.pizzachef&referrer=utm_source%3DOBTAVELTargetAd"));
			Assert.Equal("closed", TargetAdAdapter.Interstitial.state);
		}
		// At zero hits pizzachef is removed and its video file deleted.
		Assert.Equal(new[] { "com.example.trainrun" }, apps.data.Select(a => a.alias));
		Assert.False(File.Exists(pizza.GetVideoPathOrNull()));
		// Trainrun's Low model has no hits, so nothing is left to load; an empty list fails the
		// same way.
		Assert.Equal("failed 3", Request("Low").state);
		Apps();
		Assert.Equal("failed 3", Request("Low").state);
	}

	[Fact]
	public void AnAppWhoseVideoIsMissingIsSkippedForTheNext()
	{
		ContentData apps = Apps("com.example.farmfun Low:-1:0", "com.example.trainrun Low:-1:0");
		Assert.Equal("com.example.trainrun", ShowNext("Low"));
		Destroy();
		Assert.Equal(System.Net.HttpStatusCode.NotFound, apps[0].videoStatus);
		Assert.Equal("com.example.trainrun", ShowNext("Low"));
		Destroy();
	}

	[Fact]
	public void ABannerWhoseIconFailsGivesWayToTheNextAppAndItsClickOpensTheStore()
	{
		Apps("com.example.unlisted Low:-1:0", "com.example.trainrun Low:-1:0", "com.example.pizzachef Low:-1:0");
		TargetAdAdapter banner = TargetAdAdapter.RequestBanner("{\"group\":\"main\",\"model\":\"Low\"}");
		Game.Until(() => banner.state != "requested");
		// The unlisted app's icon fails to load, so the banner falls through to Train Run.
		Assert.Equal("Train Run", banner.name);
		Assert.True(new Texture2D(1, 1).LoadImage(banner.icon));
		List<string> log = Game.Logged(() => { TargetAdAdapter.ClickBanner(); Player.Frame(); });
		Assert.Contains(log, l => l.StartsWith("Application.OpenURL https://play.google.com/store/apps/details?id=com.example.trainrun&"));
	}

	[Fact]
	public void ABannerViewDestroysTheBackgroundOfTheContentBeforeAndTheLastOneOnDispose()
	{
		Game.Start();
		var view = new BannerView();
		RawImage bg = OBTAVEL.ServiceContainer.gameObject.transform.Find("BannerCanvas/BannerView/Background/bg").GetComponent<RawImage>();
		byte[] image = new Texture2D(4, 2).EncodeToPNG();
		view.SetContent(null, "Train Run", null, null, image);
		Texture first = bg.texture;
		view.SetContent(null, "Pizza Chef", null, null, image);
		Texture second = bg.texture;
		Player.Frame();
		// After a frame the first background texture is destroyed, and Unity's == compares a
		// destroyed object equal to null. Dispose then destroys the last one.
		Assert.True(first == null && second != null);
		view.Dispose();
		Player.Frame();
		Assert.True(second == null);
	}
}
