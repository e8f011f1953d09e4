using System.Collections.Generic;
using System.Linq;
using OBTAVEL;
using UnityEngine;
using Xunit;

/// The taxi mission in the Game scene, from its button to its complete panel, driven as a player drives: the finger
/// held up, moved to the side the navigation shows before each crossroad, lifted while a cutscene has the controls.
public class TaxiMissionTests : System.IDisposable
{
	/// The district lines of the destination phrase (AudioHandler's voice files "kmv-N" / "kfv-N").
	static readonly Dictionary<CityDistricts, string[]> DistrictLines = new Dictionary<CityDistricts, string[]>
	{
		{ CityDistricts.Beach, new[] { "11" } }, { CityDistricts.Building, new[] { "8" } },
		{ CityDistricts.BusinessCenter, new[] { "15" } }, { CityDistricts.Cottages, new[] { "12", "13" } },
		{ CityDistricts.Farm, new[] { "10" } }, { CityDistricts.Industrial, new[] { "7" } },
		{ CityDistricts.OldTown, new[] { "14" } }, { CityDistricts.Park, new[] { "16" } },
		{ CityDistricts.Port, new[] { "5", "6" } },
	};

	readonly List<Mission> order = GameSettings.AllMissions.ToList();
	readonly bool[] completed = GameSettings.AllMissions.Select(m => m.IsCompleted).ToArray();
	readonly int taxiPref = PlayerPrefs.GetInt("TaxiMissionIsCompleted");
	readonly HashSet<string> heard = new HashSet<string>();
	bool fingerDown;

	/// Back to the main menu with the missions' progress as it was.
	public void Dispose()
	{
		Game.BackToMenu();
		GameSettings.AllMissions.Clear();
		GameSettings.AllMissions.AddRange(order);
		for (int i = 0; i < order.Count; i++)
		{
			order[i].IsCompleted = completed[i];
			order[i].QueueIndex = i;
		}
		PlayerPrefs.SetInt("TaxiMissionIsCompleted", taxiPref);
	}

	/// The Game scene with the taxi as the one mission left to do, started from its button.
	void StartTaxi(float highwayChance)
	{
		Game.Start();
		foreach (Mission mission in GameSettings.AllMissions)
			mission.IsCompleted = mission.MissionType != MissionType.Taxi;
		Game.LoadGameScene(true, 100);
		MissionsController.instance.taxiHighwayChance = highwayChance;
		Player.RunSeconds(6);
		Player.Click(GameObject.Find("TaxiMissionButton"));
		Player.Frame();
		Player.Click(GameObject.Find("StartMissionButton"));
		Player.Frame();
		Assert.Equal(MissionType.Taxi, MissionsController.CurrentMission);
	}

	/// Drives as the navigation shows until done holds (true) or the frames run out (false).
	bool Drive(System.Func<bool> done, int frames = 30 * 240)
	{
		for (int i = 0; i < frames; i++)
		{
			foreach (var sound in AudioController.GetGroup(StreamGroup.VOICE).GetAllPlaying())
				heard.Add(sound.Clip().name);
			if (done())
				return true;
			var car = CarController.instance;
			var navigation = NavigationController.instance;
			Road ahead = navigation[NavigationController.GetNextRoad(car.currentRoad.coordinates, car.movingDirection)];
			bool crossroad = car.currentRoad.isCrossRoad || (ahead != null && ahead.isCrossRoad);
			float x = !crossroad || navigation.shouldTurnRight == Triple.Unsure ? 540 : navigation.shouldTurnRight == Triple.Yes ? 800 : 280;
			// A cutscene turns the controls off; the finger is lifted and put down again after it.
			bool down = TouchController.Active;
			Player.SetTouch(down, down && !fingerDown ? new Vector2(540, 500) : new Vector2(x, 680));
			fingerDown = down;
			Player.Frame();
		}
		return false;
	}

	/// The road the navigation leads to: the one no step away.
	static RoadCoordinates Target()
	{
		int[,] steps = NavigationController.instance.currentMap;
		for (int x = 0; x < steps.GetLength(0); x++)
			for (int y = 0; y < steps.GetLength(1); y++)
				if (steps[x, y] == 0)
					return new RoadCoordinates(x, y);
		return default(RoadCoordinates);
	}

	[Fact]
	public void ATaxiRideInTheCityFromItsButtonToTheCompletePanel()
	{
		StartTaxi(0);
		var navigation = NavigationController.instance;
		var passenger = MissionsController.instance.taxiCharacter;
		RoadCoordinates stop = Target();
		Assert.True(passenger.gameObject.activeSelf);
		Assert.Equal(stop, NavigationController.GetCoordinatesForPosition(passenger.transform.position));
		Assert.True(navigation.navigationArrow.gameObject.activeSelf);

		// The arrow leads to the passenger, who gets in during the cutscene and names the destination.
		Assert.True(Drive(() => CameraController.instance.CameraMode == CameraMode.TaxiCutscene));
		Assert.Equal(stop, CarController.instance.currentRoad.coordinates);
		// The door opens once the walk to the car is over.
		Assert.True(Drive(() => passenger.skeletonAnimation.state.GetCurrent(0).animation.name == "TaxiOpenTheDoor", 30 * 3));
		Assert.InRange(Vector3.Distance(passenger.transform.position, CarController.instance.transform.position.SetY(passenger.transform.position.y)), 0, 0.5f);
		Assert.True(Drive(() => TouchController.Active && !passenger.gameObject.activeSelf, 30 * 20));
		Road destination = navigation[Target()];
		Assert.Equal(destination.roadDistricts, MissionsController.instance.currentDestinationDistrict);
		Assert.True(Drive(() => DistrictLines[destination.roadDistricts].Any(n => heard.Contains("kmv-" + n) || heard.Contains("kfv-" + n)), 30 * 3));

		// The drop-off: the passenger gets out, coins are thrown in front of the car, the complete panel shows.
		var panel = Program.Find("MissionCompletePanel");
		Assert.True(Drive(() => panel.activeSelf));
		Assert.Equal(destination, CarController.instance.currentRoad);
		Assert.True(passenger.gameObject.activeSelf);
		int coins = CoinsManager.instance.Coins;
		Player.Click(GameObject.Find("MissionCompleteCloseButton"));
		for (int i = 0; i < 30; i++)
		{
			AdSdk.StandInAds.CloseShown();
			Player.Frame();
		}
		Assert.Equal(1, PlayerPrefs.GetInt("TaxiMissionIsCompleted"));
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);

		// Driving on picks the group coins; the passenger walks away and goes back to its pool.
		Drive(() => false, 30 * 3);
		Assert.True(CoinsManager.instance.Coins >= coins + 80);
		Assert.True(Drive(() => !passenger.gameObject.activeSelf, 30 * 20));
	}

	[Fact]
	public void ARideToTheHighwayNamesNoDistrictAndEndsAtAPassengerZoneThere()
	{
		StartTaxi(0);
		var missions = MissionsController.instance;
		// As a ride in the city before this one leaves it.
		missions.currentDestinationDistrict = CityDistricts.Beach;
		missions.taxiHighwayChance = 1;
		var passenger = missions.taxiCharacter;
		var car = CarController.instance;
		Assert.True(Drive(() => TouchController.Active && !passenger.gameObject.activeSelf && car.state == CarController.State.MovingCity));
		Assert.Equal(MissionsController.HighwayEntrance, Target());
		Assert.True(Drive(() => heard.Overlaps(new[] { "kmv-17", "kmv-18", "kfv-17", "kfv-18" }), 30 * 3));
		Assert.DoesNotContain(heard, clip => clip.StartsWith("k") && clip.EndsWith("-11"));

		// On the highway the passenger gets out at a zone ahead, and the mission completes there.
		var panel = Program.Find("MissionCompletePanel");
		Assert.True(Drive(() => panel.activeSelf));
		Assert.Equal(CarController.DriveMode.Highway, car.CurrentDriveMode);
		Assert.True(passenger.gameObject.activeSelf);
		Assert.Contains(missions.highwayController.passengerSeatZones, zone => Mathf.Abs(zone.transform.position.z - car.transform.position.z) < 1);
	}

	[Fact]
	public void APassengerWithASuitcaseGetsInWithIt()
	{
		Game.Start();
		foreach (Mission mission in GameSettings.AllMissions)
			mission.IsCompleted = mission.MissionType != MissionType.Taxi;
		Game.LoadGameScene(true, 100);
		MissionsController.instance.taxiHighwayChance = 0;
		Player.RunSeconds(6);
		Player.Click(GameObject.Find("TaxiMissionButton"));
		Player.Frame();
		// a random state that places a Normal passenger, who waits with a suitcase
		UnityEngine.Random.InitState(3);
		Player.Click(GameObject.Find("StartMissionButton"));
		Player.Frame();
		var passenger = MissionsController.instance.taxiCharacter;
		System.Func<string> animation = () => passenger.skeletonAnimation.state.GetCurrent(0).animation.name;
		Assert.StartsWith("CallTheTaxiWithSuitCase", animation());
		Assert.True(Drive(() => CameraController.instance.CameraMode == CameraMode.TaxiCutscene));
		Assert.True(Drive(() => animation() == "GetInTheCarWithSuitCase", 30 * 3));
		Assert.True(Drive(() => TouchController.Active && !passenger.gameObject.activeSelf, 30 * 20));
	}
}
