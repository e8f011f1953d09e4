/*
 * Covers the popularity rating: loading it from the server, the cache or the bundled file,
 * dropping installed games from the children ads, and the home-ads box offered when leaving the
 * Game scene. Started waits until the rating has written its next-check-date pref, so each test
 * sees the startup load finished. The mission counter, the isChildrenGame flag and the
 * interstitial timer together decide whether the box may take the place of the next scene.
 */
using System;
using System.IO;
using System.Linq;
using JavaStandIns;
using OBTAVEL;
using OBTAVEL.PopularNotify;
using OBTAVEL.SceneManagement;
using UnityEngine;
using Xunit;

public class PopularNotifyTests
{
	/// <summary>
	/// Buffer variable holding the successful-mission count that the home-ads offer reads.
	/// </summary>
	const string missions = "SuccessfulMissionsCount";

	/// The game started, with the rating loaded at startup.
	static void Started()
	{
		Game.Start();
		// The wait is bounded at 300 frames, so a load that never writes the pref does not hang
		// the test.
		for(int i = 0; i < 300 && !PlayerPrefs.HasKey(PopularityRating.dataNextCheckDatePref); i++)
			Player.Frame();
		Player.RunFrames(10);
	}

	static void Click(string name)
	{
		Player.Click(Program.Find(name));
		Player.Frame();
	}

	[Fact]
	public void StartupLoadsTheRatingFromTheServerAndPushesItToThePlugin()
	{
		// Runs the host on a fresh data folder, waits 2 s and dumps prefs; the output carries the
		// plugin calls, analytics lines and pref values checked below.
		string output = Game.Host(Game.NewDataFolder(), "wait 2", "prefs");
		Assert.Contains("Priority.loadPopularityData", output);
		Assert.Contains("Priority.setStoredDataVersion(2)", output);
		Assert.Contains("Analytics: pr {Rating: 1}", output);
		Assert.Contains("\"City Driving\" \"A new game is waiting in the box!\"", output);
		Assert.Contains("PriorityLogicDelayDays = 2", output);
	}

	[Fact]
	public void RatingComesFromTheServerThenTheCacheThenTheBundledFile()
	{
		Started();
		using(PopularityRating rating = PopularityRating.Builder())
		{
			Assert.Equal(2, rating.GetStoredDataVersion());
			// The startup load has just moved the check date forward, so the delay has not yet
			// passed.
			Assert.False(Utils.HasTimePassed(PopularityRating.dataNextCheckDatePref, PlayerPrefs.GetInt(PopularityRating.delayDaysCheckDataPref), true));
			string json = null;
			Assert.Equal(2, rating.LoadData(ref json).version);
			string cache = rating.GetPopularityDataPath();
			// Without the cache file, LoadData falls back to the bundled data, version 1. The file
			// is moved back afterwards so later tests still find it.
			File.Move(cache, cache + ".kept");
			json = null;
			Assert.Equal(1, rating.LoadData(ref json).version);
			File.Move(cache + ".kept", cache);
		}
	}

	[Fact]
	public void ChildrenAdsLeaveOutInstalledGamesWithoutEmptySlots()
	{
		Started();
		string installed = Path.Combine(JavaStore.Folder, "installed-packages.txt");
		HomeChildrenAdsData update = null;
		Action<HomeChildrenAdsData> onUpdate = data => update = data;
		HomeChildrenAdsData.OnDataUpdate += onUpdate;
		try
		{
			// Three of the listed children games are marked installed; the update then carries
			// only the remaining one with one slot, not empty slots.
			File.WriteAllLines(installed, new[] { "com.example.kids.farm", "com.example.kids.trains", "com.example.kids.doctor" });
			using(PopularityRating rating = PopularityRating.Builder())
			{
				string json = null;
				PopularityData data = rating.LoadData(ref json);
				// One above StorageVersion, so the data counts as newer than what is stored.
				data.version = HomeChildrenAdsData.StorageVersion + 1;
				HomeChildrenAdsData.InitChildrenAds(data, rating);
			}
			Assert.Equal(new[] { "com.example.kids.zoo" }, update.alias);
			Assert.Equal(1, update.countShow);
			Assert.True(HomeChildrenAdsData.isChildrenGame);
		}
		finally
		{
			// The static event is unhooked and the installed list deleted even if an assert fails,
			// so neither leaks into later tests.
			HomeChildrenAdsData.OnDataUpdate -= onUpdate;
			File.Delete(installed);
		}
	}

	[Fact]
	public void AfterTwoMissionsLeavingTheGameShowsTheHomeAdsBoxOncePerSession()
	{
		Started();
		var offer = SceneLoaderBase.FindOffer<HomeAdsOffer>();
		try
		{
			SceneLoader.SwitchToScene(Scenes.Game);
			Player.RunSeconds(2);
			BufferManager.SetVar(missions, 1);
			// One mission is too few; at two the box also needs isChildrenGame.
			Assert.False(offer.CanBeShown("Game"));
			BufferManager.SetVar(missions, 2);
			HomeChildrenAdsData.isChildrenGame = false;
			Assert.False(offer.CanBeShown("Game"));
			HomeChildrenAdsData.isChildrenGame = true;

			// An interstitial that is due (30 s after the last) takes the turn before the box.
			ManagerGoogle.ResetLastInterstitialTime();
			SceneLoader.SwitchToScene(Scenes.MainMenu);
			Player.RunSeconds(2);
			// The box scene takes MainMenu's place, and MainMenu waits suspended until Blocker
			// closes the box.
			Assert.Equal("HomeADSBox", SceneLoaderBase.GetCurrentSceneName());
			Assert.Equal("MainMenu", SceneLoaderBase.GetSuspendedSceneName());
			Click("HomeAdsBox");
			Player.RunSeconds(3);
			var card = UnityEngine.Object.FindObjectOfType<HomeAdsChildrenElem>();
			Assert.True(card.gameIcon.sprite);
			// The first click opens the card; a second click on the open card opens the store link
			// tagged ChildrenBox.
			Click(card.name);
			Player.RunSeconds(1);
			Assert.True(card.isOpen);
			string opened = Game.Logged(() => Click(card.name)).LastOrDefault(l => l.StartsWith("Application.OpenURL"));
			Assert.StartsWith("Application.OpenURL https://play.google.com/store/apps/details?id=com.example.kids.", opened);
			Assert.Contains("utm_source%3DChildrenBox%26", opened);
			Click("Blocker");
			Player.RunSeconds(2);
			Assert.Equal("MainMenu", SceneLoaderBase.GetCurrentSceneName());

			SceneLoader.SwitchToScene(Scenes.Game);
			Player.RunSeconds(2);
			BufferManager.SetVar(missions, 2);
			// Two missions again in the same session, but the box was already shown, so it is
			// refused.
			Assert.False(offer.CanBeShown("Game"));
		}
		finally
		{
			// The counter is reset and the menu restored so the next test starts clean.
			BufferManager.SetVar(missions, 0);
			SceneLoader.SwitchToScene(Scenes.MainMenu);
			Player.RunSeconds(2);
		}
	}
}
