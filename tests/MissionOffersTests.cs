/*
 * Each test snapshots the mission queue and completion flags in the constructor, then restores
 * them, their prefs and the rate-me key in Dispose before going back to the menu. Offer sorts the
 * queue into Police, Taxi, FireFight, marks the given missions completed and loads the Game scene.
 * It then runs six seconds with ads closed, so the first offer has appeared. Panel states and
 * prices are read from private CarPanel fields by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OBTAVEL;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static CarPanel.PanelState;

/// The mission offers, the start panel and the end of a mission in the Game scene, with the tutorial done. Each test
/// puts back the missions' queue and progress and the rate-me answer, and leaves the main menu as it found it.
public class MissionOffersTests : System.IDisposable
{
	/// <summary>
	/// The fixed order that Offer sorts the queue into and States reports in.
	/// </summary>
	static readonly MissionType[] All = { MissionType.Police, MissionType.Taxi, MissionType.FireFight };
	/// <summary>
	/// A new list holding the same Mission objects, so Dispose resets those objects' fields as well
	/// as the list's order.
	/// </summary>
	readonly List<Mission> queue;
	readonly bool[] completed;

	public MissionOffersTests()
	{
		Game.Start();
		queue = GameSettings.AllMissions.ToList();
		completed = queue.Select(m => m.IsCompleted).ToArray();
		// Each test starts with no rate-me answer, so the rating prompt can appear.
		PlayerPrefs.DeleteKey("RateMeDone");
	}

	public void Dispose()
	{
		// The shared list is cleared and refilled rather than replaced, then QueueIndex is
		// renumbered by position.
		GameSettings.AllMissions.Clear();
		GameSettings.AllMissions.AddRange(queue);
		for(int i = 0; i < queue.Count; i++)
		{
			queue[i].QueueIndex = i;
			queue[i].IsCompleted = completed[i];
			// The completion flag is written to prefs too, under the mission type followed by
			// MissionIsCompleted.
			PlayerPrefs.SetInt(queue[i].MissionType + "MissionIsCompleted", completed[i] ? 1 : 0);
		}
		PlayerPrefs.DeleteKey("RateMeDone");
		Game.BackToMenu();
	}

	/// Frames for the seconds given, an interstitial that comes closed at once.
	static void Run(float seconds)
	{
		// Runs seconds × 30 frames, closing any shown ad before each one.
		for(int i = 0; i < seconds * 30; i++)
		{
			AdSdk.StandInAds.CloseShown();
			Player.Frame();
		}
	}

	/// The Game scene with the queue Police, Taxi, FireFight, the missions given completed, and its first offer made.
	static void Offer(int coins, params MissionType[] done)
	{
		// Sorting by position in All gives Police, Taxi, FireFight whatever the saved order was.
		GameSettings.AllMissions.Sort((a, b) => System.Array.IndexOf(All, a.MissionType) - System.Array.IndexOf(All, b.MissionType));
		foreach(Mission mission in GameSettings.AllMissions)
		{
			mission.QueueIndex = System.Array.IndexOf(All, mission.MissionType);
			mission.IsCompleted = done.Contains(mission.MissionType);
		}
		ManagerGoogle.ResetLastInterstitialTime();
		Game.LoadGameScene(true, coins);
		Run(6);
	}

	static CarPanel Panel(MissionType type) => Object.FindObjectsOfType<CarPanel>().First(p => p.MissionType == type);
	/// <summary>
	/// Reads a private instance field by name; a missing field throws.
	/// </summary>
	static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	static CarPanel.PanelState State(MissionType type) => Field<CarPanel.PanelState>(Panel(type), "_currentState");
	static CarPanel.PanelState[] States() => All.Select(State).ToArray();
	static int Price(MissionType type) => Field<int>(Panel(type), "price");
	static GameObject Find(string name) => Program.Find(name);

	static void Click(string name)
	{
		Player.Click(Find(name));
		Player.Frame();
	}

	static void Click(MissionType type)
	{
		Player.Click(Panel(type).gameObject);
		Player.Frame();
	}

	[Fact]
	public void TheFirstUncompletedMissionIsOfferedThenAllOfThemInQueueOrderEveryMinute()
	{
		Offer(300);
		// Nothing done: only Police, first in the queue, is offered, with no timer.
		Assert.Equal(new[] { AvaliableWithoutTimer, Disabled, Disabled }, States());
		Offer(300, MissionType.Police);
		// With Police done, Taxi becomes the free offer and Police shows as paid.
		Assert.Equal(new[] { PaidEnoughMoney, AvaliableWithoutTimer, Disabled }, States());

		// With all done, Police is offered on a timer under a minute and the queue has rotated to
		// Taxi, FireFight, Police.
		Offer(300, All);
		Assert.Equal(AvaliableWithTimer, State(MissionType.Police));
		Assert.Equal(new[] { MissionType.Taxi, MissionType.FireFight, MissionType.Police }, GameSettings.AllMissions.Select(m => m.MissionType));
		Assert.Matches("^0:5[0-9]$", Field<UnityEngine.UI.Text>(Panel(MissionType.Police), "_missionAvaliableTimerText").text);
		// After 62 seconds a new round is offered, and FireFight is next in the queue.
		Run(62);
		Assert.Equal(new[] { PaidNotEnoughMoney, AvaliableWithTimer, PaidEnoughMoney }, States());
		Assert.Equal(MissionType.FireFight, GameSettings.GetNextMission().MissionType);
	}

	[Fact]
	public void TheOtherMissionsCost200Then400AndShowWhetherTheBalanceCoversThem()
	{
		Offer(300, All);
		// Taxi costs 200 and FireFight 400: 300 coins cover only the first, and 100 cover neither.
		Assert.Equal((PaidEnoughMoney, 200), (State(MissionType.Taxi), Price(MissionType.Taxi)));
		Assert.Equal((PaidNotEnoughMoney, 400), (State(MissionType.FireFight), Price(MissionType.FireFight)));
		Offer(100, All);
		Assert.Equal((PaidNotEnoughMoney, 200), (State(MissionType.Taxi), Price(MissionType.Taxi)));
		Assert.Equal((PaidNotEnoughMoney, 400), (State(MissionType.FireFight), Price(MissionType.FireFight)));
	}

	[Fact]
	public void AReminderAsTheFingerGoesDownHighlightsTheOfferAndTheButtonsHideAfterIt()
	{
		Offer(300, MissionType.Police);
		// The second button starts to shrink, the last one not yet.
		Player.SetTouch(true, new Vector2(540, 500));
		Player.RunFrames(2);
		UIManager.instance.RemingAboutCurrentMission();
		Game.Until(() => Panel(MissionType.Taxi).IsHighlighted, 1);
		Game.Until(() => Panel(MissionType.FireFight).transform.localScale == Vector3.zero, 4);
	}

	[Fact]
	public void HidingAHiddenButtonStillCallsBack()
	{
		Offer(300, MissionType.Police);
		Player.SetTouch(true, new Vector2(540, 500));
		Run(1);
		bool hidden = false;
		// Hiding a button that is already hidden must still call the callback.
		Panel(MissionType.FireFight).HidePanel(() => hidden = true);
		Assert.True(hidden);
	}

	[Fact]
	public void AMissionStartsFreeOrForItsPriceAndTooFewCoinsOfferCoinsInstead()
	{
		Offer(300, All);
		// Opening the start panel pauses the game at time scale 0; Police starts free and switches
		// the car, the speedometer and the mission state.
		Click(MissionType.Police);
		Assert.True(UIManager.instance.startButton.activeInHierarchy);
		Assert.Equal(0, Time.timeScale);
		Click("StartMissionButton");
		Run(2);
		Assert.Equal(MissionType.Police, MissionsController.CurrentMission);
		Assert.Equal(CarController.CarType.Police, CarController.instance.currentCarType);
		Assert.Equal(UIManager.instance.policeSpeedometerBackSprite, UIManager.instance.speedometerBackImage.sprite);
		Assert.Equal(MissionsController.State.PoliceCatchACriminalSearching, MissionsController.CurrentState);

		Offer(300, All);
		Click(MissionType.Taxi);
		// Taxi costs 200 out of 300, which leaves 100.
		Assert.Equal("200", UIManager.instance.startByCoinsPriceText.text);
		Click("StartMissionByCoinsButton");
		Run(2);
		Assert.Equal(100, CoinsManager.instance.Coins);
		Assert.Equal(MissionType.Taxi, MissionsController.CurrentMission);

		Offer(100, All);
		Click(MissionType.Taxi);
		// With only 100 coins the purchase panel opens instead, nothing is spent and no mission
		// starts; closing it or the start panel restores time and touch.
		Click("StartMissionByCoinsButton");
		Assert.True(Find("PurchasePanel").activeSelf);
		Assert.Equal(100, PlayerPrefs.GetInt("CoinsAmount"));
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);
		Click("PurchaseCloseButton");
		Assert.Equal(1, Time.timeScale);
		Click(MissionType.Police);
		Click("CloseStartMissionPanelButton");
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);
		Assert.Equal(1, Time.timeScale);
		Assert.True(TouchController.Active);
	}

	[Fact]
	public void ConfirmingTheFailedWindowEndsTheMissionUncounted()
	{
		Offer(300, MissionType.Police, MissionType.Taxi);
		Click(MissionType.FireFight);
		Click("StartMissionButton");
		Run(2);
		// A failed fire mission shows the failed panel and blocks touch until confirmed; it is
		// then not counted, and six seconds later FireFight is offered again with no timer.
		MissionsController.instance.OnFireMissionFinished(false);
		Assert.True(Find("MissionFailedPanel").activeSelf);
		Assert.False(TouchController.Active);
		Click("ConfirmMissionFailedButton");
		Assert.False(Find("MissionFailedPanel").activeSelf);
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);
		Assert.False(GameSettings.IsMissionOfTypeCompleted(MissionType.FireFight));
		Assert.True(TouchController.Active);
		Run(6);
		Assert.Equal(AvaliableWithoutTimer, State(MissionType.FireFight));
	}

	[Fact]
	public void TheThirdClosedCompletePanelAsksForARatingAndEachCloseOffersTheNextMission()
	{
		// SceneLoadingTests puts an empty scene in its place.
		SceneManager.RegisterScene("RateMeScene", (int)Scenes.RateMeScene, RateMeScene.Build);
		Offer(300, MissionType.Police, MissionType.Taxi);
		// With the count at 1, this completion makes it 2 and the next one makes it 3, which asks
		// for a rating.
		BufferManager.SetVar("SuccessfulMissionsCount", 1);
		Click(MissionType.FireFight);
		Click("StartMissionButton");
		Run(2);
		MissionsController.instance.OnFireMissionFinished(true);
		Run(1);
		Click("MissionCompleteCloseButton");
		Run(2);
		Assert.Equal(2, BufferManager.GetVar<int>("SuccessfulMissionsCount"));
		Assert.False(SceneManager.GetSceneByName("RateMeScene").isLoaded);
		Assert.True(GameSettings.IsMissionOfTypeCompleted(MissionType.FireFight));
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);

		Run(6);
		Assert.Equal(AvaliableWithTimer, State(MissionType.Police));
		Click(MissionType.Police);
		Click("StartMissionButton");
		// The complete panel is shown directly, so Police ends without being played.
		UIManager.instance.ShowMissionCompletePanel(MissionType.Police);
		Run(1);
		Click("MissionCompleteCloseButton");
		Assert.Equal(3, BufferManager.GetVar<int>("SuccessfulMissionsCount"));
		Assert.True(SceneManager.GetSceneByName("RateMeScene").isLoaded);
		// The rating prompt keeps its never button hidden.
		Assert.False(Find("NeverButton").activeSelf);
		Assert.Equal(MissionType.Police, MissionsController.CurrentMission);

		// Rate opens the market address, closes the prompt, ends the current mission and saves the
		// rate-me answer as 1.
		string opened = Game.Logged(() => Click("RateButton")).LastOrDefault(l => l.StartsWith("Application.OpenURL"));
		Assert.Equal("Application.OpenURL " + ConstSettings.GetApplicationMarketURL(), opened);
		Assert.False(SceneManager.GetSceneByName("RateMeScene").isLoaded);
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);
		Assert.Equal(1, PlayerPrefs.GetInt("RateMeDone"));
	}
}
