/*
 * Covers Escape handling in the menu and the Game scene, scene switches held by network
 * reachability, stacked warnings, ordered views, the game pause through ads and application
 * pauses, store version checks and a weighted random pick. Some tests run Game.Host on a fresh
 * data folder with a list of commands and read its text output. The others drive the game in this
 * process with Player frames. Ad tests share static helpers and call Settle before and after, so
 * each starts with no ad on screen and an interstitial loaded. Static state a test changes is put
 * back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AdSdk;
using OBTAVEL;
using OBTAVEL.ADS;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class UIUtilitiesTests
{
	/// <summary>
	/// Gives the first Text whose text matches exactly, or null; the asserts test presence through
	/// Unity's object-to-bool conversion.
	/// </summary>
	static Text Shown(string text)
	{
		return Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.text == text);
	}

	/// <summary>
	/// The object stays inactive, so components added to it can have their fields set before Awake
	/// and OnEnable run on activation.
	/// </summary>
	static GameObject Inactive(string name)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		return go;
	}

	[Fact]
	public void EscapeInMainMenuAsksToQuitAndAcceptEndsTheHost()
	{
		string output = Game.Host(Game.NewDataFolder(), "key Escape", "show Message", "key Escape", "wait 1", "show Message",
			"key Escape", "click AcceptButton", "show Cloud1");
		// IndexOf gives -1 when a line is missing, so the range from 0 also requires the question
		// to appear, and to appear before the second Escape closes it.
		int open = output.IndexOf("Text \"Do you want to quit?\""), closed = output.IndexOf("show: no object Message");
		Assert.InRange(open, 0, closed);
		Assert.True(closed < output.IndexOf("Application.Quit"));
		// The host ends at the accept, so the last command never reports Cloud1.
		Assert.DoesNotContain("Cloud1 active", output);
	}

	[Fact]
	public void EscapeAndTheBlockerPauseAndResumeTheGameScene()
	{
		string data = Game.NewDataFolder();
		// The saved prefs mark the tutorial mission completed before the host starts.
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"ints\":{\"TutorialMissionIsCompleted\":1}}");
		string output = Game.Host(data, "click PlayButton", "wait 3", "key Escape", "wait 1", "show PausePanel", "wait 1",
			"key Escape", "wait 1", "show PausePanel", "key Escape", "wait 1", "click PauseBlocker", "touch 540 500", "drag 560 700",
			"wait 2", "show Car");
		// Game time stands still while paused and runs again after the resume.
		float[] time = Regex.Matches(output, @"time (\S+) s").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
		Assert.Equal(time[1], time[2]);
		Assert.True(time[3] > time[2] + 0.9f);
		// There are only two PausePanel reports: shown after the first Escape, hidden after the
		// second.
		Assert.Equal(new[] { "active", "inactive" }, Regex.Matches(output, @"PausePanel (\w+)").Select(m => m.Groups[1].Value));
		// Paused by Esc, resumed by the blocker: the car drives again.
		float z = float.Parse(Regex.Match(output, @"Car active\s+Transform position \(\S+ \S+ (\S+)\)").Groups[1].Value, CultureInfo.InvariantCulture);
		// The car's z must pass 30 after the blocker resumes the game and two seconds of touch and
		// drag.
		Assert.True(z > 30);
	}

	[Fact]
	public void SceneSwitchWaitsForNetworkAndWarnsOnMobileData()
	{
		Game.Start();
		ManagerGoogle.ResetLastInterstitialTime(); // none due when leaving the game: no ad left on screen
		try
		{
			// While unreachable, the switch is held in MainMenu with the waiting text; it
			// completes within two seconds once LAN returns.
			Application.internetReachability = NetworkReachability.NotReachable;
			SceneLoader.SwitchToScene(Scenes.Game);
			Player.RunSeconds(3);
			Assert.Equal("MainMenu", SceneLoaderBase.GetCurrentSceneName());
			Assert.True(Shown("Waiting for network connection"));
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Player.RunSeconds(2);
			Assert.Equal("Game", SceneLoaderBase.GetCurrentSceneName());
			Assert.False(Shown("Waiting for network connection"));

			// On carrier data the switch waits behind a WiFi warning whose toggle starts on;
			// Cancel turns WiFi-only off and lets the switch go through.
			Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
			SceneLoader.SwitchToScene(Scenes.MainMenu);
			Player.RunSeconds(2);
			Assert.Equal("Game", SceneLoaderBase.GetCurrentSceneName());
			Text warning = Shown("Recommended to use WiFi only");
			Assert.True(warning.transform.parent.Find("Toggle").GetComponent<Toggle>().isOn);
			Player.Click(warning.transform.parent.Find("CancelButton").gameObject);
			Player.RunSeconds(2);
			Assert.False(NetworkReachabilityHandler.isUseWiFiOnly);
			Assert.Equal("MainMenu", SceneLoaderBase.GetCurrentSceneName());
		}
		finally
		{
			// Reachability and the WiFi-only flag are static, so both are reset for later tests.
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			NetworkReachabilityHandler.isUseWiFiOnly = true;
		}
	}

	[Fact]
	public void NewerWarningHidesTheOneBeforeUntilItCloses()
	{
		Game.Start();
		WarningPanel quit = WarningPanel.Show("Quit?", false).OnCancel(null, true);
		// The newer warning hides the older one. Clicking it destroys it and the older one shows
		// again; its Cancel then destroys it and leaves no warning shown.
		WarningPanel wait = WarningPanel.ShowPleaseWait();
		Assert.False(quit.gameObject.activeSelf);
		Player.Click(wait.gameObject);
		Player.RunSeconds(1);
		// A destroyed Unity object compares as false.
		Assert.False(wait);
		Assert.True(quit.gameObject.activeSelf);
		Assert.True(WarningPanel.IsShown);
		Player.Click(quit.transform.Find("Panel/CancelButton").gameObject);
		Player.RunSeconds(1);
		Assert.False(quit);
		Assert.False(WarningPanel.IsShown);
	}

	[Fact]
	public void OrderedViewOfHigherOrderClosesTheDialogueBelow()
	{
		Game.Start();
		// The dialogue is built by hand from inactive parts with view order 1. Activating an
		// OrderedGameObject of order 2 must close its open panel.
		GameObject root = Inactive("Dialogue");
		var dialogue = root.AddComponent<DialoguePanel>();
		dialogue.pannel = (RectTransform)Inactive("Pannel").transform;
		dialogue.blocker = Inactive("Blocker");
		dialogue.contains_external_links = true;
		dialogue.order_of_view = 1;
		root.SetActive(true);
		Player.Frame();
		dialogue.TogglePannel();
		Player.RunSeconds(0.5f);
		Assert.True(dialogue.pannel.gameObject.activeSelf);

		GameObject button = Inactive("MoreGames");
		button.AddComponent<OrderedGameObject>().order = 2;
		button.SetActive(true);
		Player.RunSeconds(0.5f);
		Assert.True(button.activeSelf);
		Assert.False(dialogue.pannel.gameObject.activeSelf);
		// Both objects are destroyed so they do not remain in later tests.
		Object.Destroy(root);
		Object.Destroy(button);
		Player.Frame();
	}

	/// <summary>
	/// Clicks the named sibling of the label's parent, then waits a second for the panel to react.
	/// </summary>
	static void Click(Text label, string button)
	{
		Player.Click(label.transform.parent.Find(button).gameObject);
		Player.RunSeconds(1);
	}

	/// Runs frames until an interstitial is loaded and its status settled.
	static void WaitInterstitial()
	{
		// Gives up after 150 frames without failing; ShowInterstitial's assert catches an ad that
		// never loaded.
		for(int i = 0; i < 150 && !AdsInterop.manager.IsAdLoaded(AdType.Interstitial); i++)
			Player.Frame();
		Player.RunFrames(3);
	}

	/// An interstitial of the ad stand-ins on screen.
	static void ShowInterstitial()
	{
		WaitInterstitial();
		Assert.True(ManagerGoogle.ShowInterstitial(false, false));
		Player.RunFrames(2);
		Assert.True(AdsInterop.interstitial_shown);
	}

	static void CloseAd()
	{
		StandInAds.CloseShown();
		// Three frames let the game react to the close before the next assert.
		Player.RunFrames(3);
	}

	/// Closes any ad left on screen and lets the next interstitial load.
	static void Settle()
	{
		StandInAds.CloseShown();
		WaitInterstitial();
	}

	[Fact]
	public void GamePauseIsKeptThroughAdsAndApplicationPauses()
	{
		Game.Start();
		// Settling first keeps a leftover ad from adding a pause event to the list.
		Settle();
		PauseManager.SetPause(false);
		var heard = new List<bool>();
		PauseManager.OnPause += heard.Add;
		try
		{
			ShowInterstitial();
			// The ad pauses the game with timeScale 0, and closing it brings timeScale back to 1.
			Assert.True(PauseManager.IsPaused());
			Assert.Equal(0, Time.timeScale);
			CloseAd();
			Assert.Equal(1, Time.timeScale);

			// With the game paused beforehand, the ad and an application pause and resume leave it
			// paused, and a forced timeScale of 1 is reset to 0 on the next frame.
			PauseManager.SetPause(true);
			ShowInterstitial();
			CloseAd();
			Player.Pause(true);
			Player.Pause(false);
			Assert.True(PauseManager.IsPaused());
			Time.timeScale = 1;
			Player.Frame();
			Assert.Equal(0, Time.timeScale);
			PauseManager.SetPause(false);
			Assert.Equal(1, Time.timeScale);

			Player.Pause(true);
			Assert.True(PauseManager.IsPaused());
			Player.Pause(false);
			Assert.False(PauseManager.IsPaused());
			// Traced: ad shown true, ad closed false, SetPause(true) true, SetPause(false) false,
			// application pause true, resume false. The ad and application pause while already
			// paused add nothing.
			Assert.Equal(new[] { true, false, true, false, true, false }, heard);
		}
		finally
		{
			// Unsubscribed so later pauses do not reach this test's list.
			PauseManager.OnPause -= heard.Add;
			PauseManager.SetPause(false);
			Settle();
		}
	}

	[Fact]
	public void PausePanelTogglesOnEscapeResumesOnBlockerAndStaysHiddenForAds()
	{
		Game.Start();
		Settle();
		PauseManager.SetPause(false);
		GameObject root = Inactive("Pause");
		var pause = root.AddComponent<PausePanel>();
		pause.pannel = (RectTransform)Inactive("Pannel").transform;
		pause.blocker = Inactive("Blocker");
		root.SetActive(true);
		try
		{
			Player.RunSeconds(0.5f);
			Player.KeyDown(KeyCode.Escape);
			Player.RunSeconds(0.5f);
			Assert.True(PauseManager.IsPaused());
			Assert.True(pause.pannel.gameObject.activeSelf);
			Player.KeyDown(KeyCode.Escape);
			Player.RunSeconds(0.5f);
			Assert.False(PauseManager.IsPaused());
			Assert.False(pause.pannel.gameObject.activeSelf);

			// A third Escape pauses again; the blocker click resumes and hides the blocker.
			Player.KeyDown(KeyCode.Escape);
			Player.RunSeconds(0.5f);
			Player.Click(pause.blocker);
			Player.RunSeconds(0.5f);
			Assert.False(PauseManager.IsPaused());
			Assert.False(pause.blocker.activeSelf);

			// An ad pauses the game, but the pause panel stays hidden.
			ShowInterstitial();
			Player.RunSeconds(0.5f);
			Assert.True(PauseManager.IsPaused());
			Assert.False(pause.pannel.gameObject.activeSelf);
			CloseAd();
		}
		finally
		{
			Object.Destroy(root);
			Settle();
		}
		Assert.False(PauseManager.IsPaused());
	}

	[Fact]
	public void StoreIsAskedOnceADayAndANewerVersionShowsTheUpdate()
	{
		Game.Start();
		var heard = new List<uint>();
		CheckVersionModule.OnVersionChecked += heard.Add;
		try
		{
			// With no last-check date stored, the first check runs.
			PlayerPrefs.DeleteKey("dateVersLastCheck");
			Web.StorePage.Version = "1.2.0";
			CheckVersionModule.CheckVersion();
			Player.RunSeconds(1);
			// "1.2.0" is reported as 1002000: 1 × 1000000 + 2 × 1000 + 0; "1.0" later gives
			// 1000000.
			Assert.Equal(new[] { 1002000u }, heard);
			Assert.True(CheckVersionModule.IsAvailableUpdateApp());
			Click(Shown("Update is available!"), "CancelButton");
			Assert.False(Shown("Update is available!"));

			// A second check on the same day is skipped: nothing new is heard, yet the update
			// warning still shows.
			Web.StorePage.Version = "1.0";
			CheckVersionModule.CheckVersion();
			Player.RunSeconds(1);
			Assert.Single(heard);
			Click(Shown("Update is available!"), "CancelButton");

			// A last check one day back lets the check run again; the lower version clears the
			// update.
			PlayerPrefs.SetString("dateVersLastCheck", DateTime.UtcNow.AddDays(-1).ToBinary().ToString());
			CheckVersionModule.CheckVersion();
			Player.RunSeconds(1);
			Assert.Equal(new[] { 1002000u, 1000000u }, heard);
			Assert.False(CheckVersionModule.IsAvailableUpdateApp());
			Assert.False(Shown("Update is available!"));
		}
		finally
		{
			CheckVersionModule.OnVersionChecked -= heard.Add;
			Web.StorePage.Version = null;
		}
	}

	[Fact]
	public void UpdateKnownFor14DaysMakesCancelQuit()
	{
		string data = Game.NewDataFolder();
		long now = DateTime.UtcNow.ToBinary(), past = DateTime.UtcNow.AddDays(-14).ToBinary();
		// A required version with its first notice 14 days back makes Cancel quit the app instead
		// of closing the warning.
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"ints\":{\"requereVersionUpdate\":1002000},\"strings\":{"
			+ "\"dateVersLastCheck\":\"" + now + "\",\"dateFirstRequereUpdate\":\"" + past + "\"}}");
		string output = Game.Host(data, "wait 1", "show UpdateAppButton", "show Title", "click CancelButton", "show Cloud1");
		Assert.Contains("Canvas/UpdateAppButton active", output);
		Assert.Contains("Text \"Update is available!\"", output);
		Assert.Contains("Application.Quit", output);
		Assert.DoesNotContain("Cloud1 active", output);
	}

	[Fact]
	public void AWeightedPickOfOneStaysInsideTheWeights()
	{
		// The seed's first Random.value is 1, and the last cumulative share of these weights is just below one.
		UnityEngine.Random.InitState(24917099);
		// Index 1 is the last weight's; the pick stays within the array.
		Assert.Equal(1, WeightedRandom.RandomW(new[] { 0.1f, 0.2f }));
	}
}
