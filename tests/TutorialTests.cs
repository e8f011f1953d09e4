using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : IDisposable
{
	readonly bool tutorialWasDone;
	readonly List<TutorialState> states = new List<TutorialState>();

	/// The Game scene loaded from the start of the tutorial.
	public TutorialTests()
	{
		Game.Start();
		tutorialWasDone = GameSettings.IsTutorialComplete();
		Game.LoadGameScene(false, 100);
	}

	/// Back to the main menu, the tutorial flag as it was.
	public void Dispose()
	{
		Game.BackToMenu();
		GameSettings.SetTutorialComplete(tutorialWasDone);
	}

	static void Finger(bool down, float x, float y)
	{
		Player.SetTouch(down, new Vector2(x, y));
		Player.Frame();
	}

	/// Runs frames until the condition holds (at most the frames given), closing any ad and noting each tutorial state.
	void Until(Func<bool> done, int frames = 900)
	{
		for(int i = 0; i < frames && !done(); i++)
		{
			AdSdk.StandInAds.CloseShown();
			Player.Frame();
			var state = TutorialController.instance.CurrentState;
			if(states.Count == 0 || states[states.Count - 1] != state)
				states.Add(state);
		}
	}

	static bool In(TutorialState state) => TutorialController.instance.CurrentState == state;

	[Fact]
	public void TheTutorialRunsThroughItsStatesAndTheFirstMissionPressEndsIt()
	{
		var tutorial = TutorialController.instance;
		Assert.True(tutorial.tutorialPanel.activeSelf);
		Finger(true, 540, 500);
		Until(() => In(TutorialState.AxcelerationLearn));
		Finger(true, 540, 700);
		Until(() => In(TutorialState.TurningLearn));
		// Right at the first crossroad; the east edge's corner makes the second turn with the finger still right.
		Finger(true, 800, 600);
		Until(() => In(TutorialState.CoinsCollect));
		Finger(false, 800, 600);
		Until(() => false, 60);

		var car = CarController.instance;
		foreach(var coin in UnityEngine.Object.FindObjectsOfType<Coin>().Take(3))
		{
			car.transform.position = coin.transform.position.SetY(0.36f);
			Player.Frame();
		}
		Until(() => GameObject.Find("MissionCompletePanel") != null);
		Until(() => false, 60);
		Player.Click(GameObject.Find("MissionCompleteCloseButton"));
		Until(() => In(TutorialState.ChosingMission));
		Until(() => false, 60);

		Assert.Equal(new[] { TutorialState.WaitForTouch, TutorialState.AxcelerationLearn, TutorialState.TurningLearn,
			TutorialState.CoinsCollect, TutorialState.ChosingMission }, states);
		Assert.False(GameSettings.IsTutorialComplete());
		Assert.Equal("ChosingMissionHelperPosition", tutorial.fingerSkeleton.transform.parent.name);
		Assert.True(tutorial.fingerSkeleton.gameObject.activeInHierarchy);
		// The offered mission's button is the first that reacts.
		foreach(var button in new[] { "PoliceMissionButton", "TaxiMissionButton", "FireMissionButton" })
			if(!GameSettings.IsTutorialComplete())
				Player.Click(GameObject.Find(button));
		Assert.True(GameSettings.IsTutorialComplete());
		Assert.False(tutorial.tutorialPanel.activeSelf);
		Player.Click(GameObject.Find("CloseStartMissionPanelButton"));
	}

	[Fact]
	public void LiftingTheFingerDrainsTheBar()
	{
		var slider = TutorialController.instance.stateSlider;
		Finger(true, 540, 500);
		Player.RunSeconds(0.5f);
		float held = slider.value;
		Assert.True(held > 0.1f);
		Finger(false, 540, 500);
		Player.RunSeconds(0.2f);
		Assert.InRange(slider.value, 0.01f, held - 0.05f);
		Player.RunSeconds(1);
		Assert.Equal(0, slider.value);
		Assert.False(slider.gameObject.activeSelf);
		Assert.True(In(TutorialState.WaitForTouch));
	}
}
