using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Kind = MissionsController.PoliceMissionType;

/// The police mission played in the Game scene: the criminals launched at a crossroad ram the car, then get away (the
/// escape countdown), are caught by the raid on the highway, or throw the money bags that the car gathers.
public class PoliceMissionTests : IDisposable
{
	readonly CarController car;
	readonly CriminalsAutopilot criminals;

	public PoliceMissionTests()
	{
		Game.LoadGameScene();
		Frames(30);
		UnityEngine.Random.InitState(7);
		car = CarController.instance;
		criminals = MissionsController.instance.criminalsAutopilot;
	}

	public void Dispose() => Game.BackToMenu();

	static void Frames(int n)
	{
		for(int i = 0; i < n; i++)
		{
			AdSdk.StandInAds.CloseShown();
			Player.Frame();
		}
	}

	static bool Active(string name) => GameObject.Find(name) != null;

	static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

	static float ProgressBar() => (float)typeof(UIManager).GetField("progressBarCurrentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UIManager.instance);

	/// The player accepts the police mission; its kind is set before the criminals come out.
	static void StartPoliceMission(Kind kind)
	{
		UIManager.instance.SelectMissionHolder(MissionType.Police, 0);
		Player.Click(GameObject.Find("StartMissionButton"));
		MissionsController.CurrentPoliceMissionType = kind;
	}

	/// Drives with a finger held up the screen, to the side the navigation asks to turn, until done or the time is up.
	void Drive(Func<bool> done, float seconds)
	{
		Player.SetTouch(true, new Vector2(540, 500));
		Frames(1);
		for(int i = 0; i < seconds * 30 && !done(); i++)
		{
			Triple turn = NavigationController.instance.shouldTurnRight;
			Player.SetTouch(true, new Vector2(turn == Triple.Yes ? 900 : turn == Triple.No ? 180 : 540, 800));
			Frames(1);
		}
		Player.SetTouch(false, Vector2.zero);
		Frames(1);
	}

	/// Drives north to the first crossroad, where the criminals come out of a side street and ram the car.
	void DriveToTheRam()
	{
		Drive(() => criminals.state == CriminalsAutopilot.State.NavigationMoving, 20);
		Assert.Equal(MissionsController.State.PoliceCatchACriminalChasing, MissionsController.CurrentState);
		Assert.True(Active("PoliceSiren"));
	}

	[Fact]
	public void TheCriminalsGetAwayAfterThirtySecondsAndASecondMissionStillMovesTheProgressBar()
	{
		StartPoliceMission(Kind.CriminalsCatch);
		DriveToTheRam();
		// The car stops; once the criminals are far enough the countdown starts at 30.
		for(int i = 0; i < 600 && !Active("TimerPanel"); i++)
			Frames(1);
		Assert.Equal("30", Text("TimerText"));
		Frames(10 * 30);
		Assert.Equal("20", Text("TimerText"));
		Frames(19 * 30);
		Assert.False(Active("MissionFailedPanel"));
		Frames(2 * 30);
		Assert.True(Active("MissionFailedPanel"));
		Assert.False(Active("TimerPanel"));
		Assert.False(criminals.gameObject.activeSelf);
		Assert.Equal(MissionType.Police, MissionsController.CurrentMission);

		Player.Click(GameObject.Find("ConfirmMissionFailedButton"));
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);
		Assert.False(Active("PoliceSiren"));
		// The siren, repeated every 7 s during the chase, is silent for good.
		Frames(8 * 30);
		Assert.Null(OBTAVEL.AudioHandlerExtensions.Container(OBTAVEL.StreamGroup.FX).GetPlaying("police_siren_long"));

		StartPoliceMission(Kind.CarStealing);
		DriveToTheRam();
		Frames(30);
		float before = ProgressBar();
		Drive(() => false, 3);
		Assert.NotEqual(before, ProgressBar());
	}

	[Fact]
	public void FollowedToTheHighwayTheCriminalsAreCaughtByTheRaid()
	{
		StartPoliceMission(Kind.CriminalsCatch);
		DriveToTheRam();
		Drive(() => MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalHighwayCatching, 90);
		Drive(() => criminals.state == CriminalsAutopilot.State.Idle, 60);
		Assert.Equal(CarController.DriveMode.Highway, car.CurrentDriveMode);
		Assert.Equal(CriminalsAutopilot.DriveMode.Highway, criminals.driveMode);
		Assert.False(TouchController.Active);
		Assert.False(Active("PoliceSiren"));
		Frames(5 * 30);
		Assert.True(Active("MissionCompletePanel"));
		Assert.False(criminals.gameObject.activeSelf);
	}

	[Fact]
	public void ACarAheadOfTheCriminalsAtTheHighwayEntryIsTurnedSouthOnceAndDrivesOn()
	{
		StartPoliceMission(Kind.CriminalsCatch);
		DriveToTheRam();
		// The finger held straight up: north to row 1, west along it and into [3,1] ahead of the criminals.
		var lines = Game.Logged(() =>
		{
			Player.SetTouch(true, new Vector2(540, 800));
			Game.Until(() => car.currentRoad.coordinates.Equals(new RoadCoordinates(3, 1)) && car.state == CarController.State.MovingCity, 60);
			Frames(2 * 30);
		});
		Assert.Single(lines, line => line.StartsWith("Not allowed to enter highway"));
		Assert.Equal(Direction.S, car.movingDirection);
		Assert.Equal(180, car.transform.eulerAngles.y, 1);
		Assert.Equal(3, car.currentRoad.coordinates.x);
		Assert.InRange(car.transform.position.z, 12, 420);
	}

	[Fact]
	public void TheCriminalsKeepTheirLaneIntoATurnWhicheverWayTheyHead()
	{
		StartPoliceMission(Kind.CarStealing);
		DriveToTheRam();
		// Through the first fifth of each turn (3 of 15 frames) the criminals still run along the road they leave.
		var headings = new System.Collections.Generic.List<Direction>();
		Vector3 before = criminals.transform.position;
		Direction heading = criminals.currentMoveDirection;
		int frame = 0;
		Drive(() =>
		{
			Vector3 now = criminals.transform.position;
			if(criminals.state != CriminalsAutopilot.State.Turning)
			{
				before = now;
				heading = criminals.currentMoveDirection;
				frame = 0;
			}
			else if(++frame <= 3)
			{
				if(frame == 1)
					headings.Add(heading);
				Assert.InRange(heading == Direction.E || heading == Direction.W ? now.z - before.z : now.x - before.x, -0.06f, 0.06f);
			}
			return headings.Count == 2 && frame >= 3;
		}, 30);
		Assert.Equal(new[] { Direction.N, Direction.W }, headings);
	}

	[Fact]
	public void CriminalsTurningOntoThePlayersWayHeadOnAreLeftToTheirTurn()
	{
		StartPoliceMission(Kind.MoneyGathering);
		// The finger held straight up: after the ram the car is turned south at [3,1] as the criminals, coming east along
		// row 29, are about to turn north at [3,29] towards it; they turn south, the car's way, instead.
		Player.SetTouch(true, new Vector2(540, 500));
		Frames(1);
		Player.SetTouch(true, new Vector2(540, 800));
		Game.Until(() => criminals.CurrentRoad != null && criminals.CurrentRoad.coordinates.Equals(new RoadCoordinates(3, 29)) && criminals.currentMoveDirection == Direction.S && car.currentRoad.coordinates.x == 3, 100);
		Assert.Equal(CriminalsAutopilot.State.Turning, criminals.state);
		Frames(15);
		Assert.Equal(CriminalsAutopilot.State.NavigationMoving, criminals.state);
		Assert.Equal(180, criminals.transform.eulerAngles.y, 1);
	}

	[Fact]
	public void EveryGatheredMoneyBagIsCountedAndTheLastCompletesTheMission()
	{
		StartPoliceMission(Kind.MoneyGathering);
		DriveToTheRam();
		Drive(() => Active("MoneyBagsGatheringPanel"), 60);
		Assert.Equal("0 / 5", UIManager.instance.moneyGatheringText.text);
		for(int bag = 1; bag <= 5; bag++)
		{
			MoneyBag thrown = null;
			for(int i = 0; i < 10 * 30 && thrown == null; i++)
			{
				Frames(1);
				thrown = UnityEngine.Object.FindObjectOfType<MoneyBag>();
			}
			Assert.NotNull(thrown);
			car.transform.position = thrown.transform.position.SetY(0.36f);
			Frames(2 * 30);
			Assert.Equal(bag + " / 5", UIManager.instance.moneyGatheringText.text);
		}
		Frames(5 * 30);
		Assert.True(Active("MissionCompletePanel"));
	}

	[Fact]
	public void MoreMoneyBagsThanFreeRoadsAreLaidOnTheRoadsButTheCarsOwnAndTheGameGoesOn()
	{
		// The car's road refuses a bag; once every other road has one, the call must still return.
		var laying = System.Threading.Tasks.Task.Run(() => SpawnController.instance.GenerateCityMoneyBags(1000));
		Assert.True(laying.Wait(10000), "laying the bags did not end");
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<MoneyBag>(), bag => bag.roadReference == car.currentRoad);
	}

	[Fact]
	public void TheDeveloperButtonsReplayThePoliceAndTaxiCutscenes()
	{
		Player.Click(GameObject.Find("SoundTestButton"));
		Player.Click(GameObject.Find("PoliceStart2"));
		Assert.False(Active("SoundTestPanel"));
		Assert.Equal("CriminalsCatch", GameObject.Find("PoliceCutsceneImage").GetComponent<Image>().sprite.name);
		Frames(4 * 30);
		Assert.False(Active("PoliceCutscenePanel"));
		Player.Click(GameObject.Find("SoundTestButton"));
		Player.Click(GameObject.Find("PoliceFinish1"));
		Frames(1);
		Assert.Equal("CarStealingCaught", GameObject.Find("PoliceCutsceneImage").GetComponent<Image>().sprite.name);
		Frames(4 * 30);
		Player.Click(GameObject.Find("SoundTestButton"));
		Player.Click(GameObject.Find("TaxiStart1"));
		Assert.Equal(CameraMode.TaxiCutscene, CameraController.instance.CameraMode);
		Frames(30);
		Assert.True(Active("TaxiCharacter"));
	}
}
