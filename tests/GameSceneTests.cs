/*
 * Drives the Game scene in this process through the Game and Player helpers. Each test loads the
 * scene with a chosen tutorial flag and coin balance, then feeds touches and frames and checks the
 * car, coins, obstacles, navigation grid, pause flow, daytime and coin balance. The loaded flag
 * links LoadGame to Dispose, so only a test that loaded the scene is sent back to the menu. Play
 * instead runs the host as its own process on a fresh data folder seeded with saved prefs, and the
 * test reads the text it printed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameSceneTests : System.IDisposable
{
	public void Dispose()
	{
		// Only tests that went through LoadGame are sent back; Play runs in another process and
		// leaves this one's scene as it was.
		if(loaded)
			Game.BackToMenu();
	}

	bool loaded;

	void LoadGame(bool tutorialDone, int coins = 100)
	{
		// Set before loading, so Dispose still returns to the menu if the load or a later
		// assertion throws.
		loaded = true;
		Game.LoadGameScene(tutorialDone, coins);
	}

	static string Play(string prefs, params string[] commands)
	{
		// A new folder per call keeps each host run's saved prefs apart from the others and from
		// this process.
		string data = Game.NewDataFolder();
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), prefs);
		// Every script begins by clicking Play in the main menu and ends with quit, so the host
		// exits and its output can be returned.
		return Game.Host(data, new[] { "click PlayButton" }.Concat(commands).Concat(new[] { "quit" }).ToArray());
	}

	static void Finger(bool down, float x, float y, float seconds = 0)
	{
		// One frame after setting the touch lets the input be read, then the given seconds run.
		Player.SetTouch(down, new Vector2(x, y));
		Player.Frame();
		Player.RunSeconds(seconds);
	}

	[Fact]
	public void PlayStartsTheTutorialOrTheMissionOffers()
	{
		// Tutorial not completed and 70 coins saved: the host should show the tutorial panel and
		// the saved balance.
		string tutorial = Play("{\"ints\":{\"TutorialMissionIsCompleted\":0,\"CoinsAmount\":70}}", "wait 2", "show TutorialPanel", "show CoinsText");
		Assert.Contains("GameSceneLoaded", tutorial);
		Assert.Contains("Loop 11 song plays", tutorial);
		Assert.Contains("street_ambient plays", tutorial);
		Assert.Contains("Text \"70\"", tutorial);
		Assert.Contains("hp-32 plays", tutorial);
		Assert.Contains("TutorialPanel active", tutorial);

		// With the tutorial completed, six seconds later the mission indicators are up, hp-39
		// plays and hp-32 never does.
		string missions = Play("{\"ints\":{\"TutorialMissionIsCompleted\":1,\"CoinsAmount\":70}}", "wait 6", "show MissionsIndicatorsPanel");
		Assert.Contains("MissionsIndicatorsPanel active", missions);
		Assert.Contains("hp-39 plays", missions);
		Assert.DoesNotContain("hp-32", missions);
	}

	[Fact]
	public void TheCarDrivesTurnsAndStopsWithTheCameraBehind()
	{
		LoadGame(true);
		var car = CarController.instance;
		float startZ = car.transform.position.z;
		// Touch down, then drag 200 pixels up and hold for two seconds: the car drives forward
		// along +z by more than 20 units.
		Finger(true, 540, 500);
		Finger(true, 540, 700, 2);
		Assert.True(car.transform.position.z > startZ + 20);
		// Moving the finger right of the touch start asks for a turn; frames run until the car
		// heads east, at most 150 of them.
		Finger(true, 800, 600);
		for (int i = 0; i < 150 && car.movingDirection != Direction.E; i++)
			Player.Frame();
		Assert.Equal(Direction.E, car.movingDirection);
		// East is a yaw of 90 degrees, compared to one decimal place.
		Assert.Equal(90, car.transform.eulerAngles.y, 1);
		// Three seconds with the finger lifted let the car slow to a full stop.
		Finger(false, 800, 600, 3);
		Assert.Equal(0, car.movingCoef);
		var camera = Camera.main.transform.position;
		// The camera trails the car from the west: more than 10 units behind on x and within 3
		// units on z.
		Assert.True(camera.x < car.transform.position.x - 10 && Mathf.Abs(camera.z - car.transform.position.z) < 3);
	}

	[Fact]
	public void CoinsAndChestsOnTheRoadsAddToTheBalance()
	{
		LoadGame(true, 100);
		var car = CarController.instance;
		// A coin is worth 1 and a chest 10; the car is put on each at road height 0.36, and one
		// frame handles the pickup.
		foreach (var (item, gain) in new[] { (Object.FindObjectOfType<Coin>().transform, 1), (Object.FindObjectOfType<Chest>().transform, 10) })
		{
			int before = CoinsManager.instance.Coins;
			Vector3 place = item.position;
			car.transform.position = place.SetY(0.36f);
			Player.Frame();
			// Picked, and put on another road.
			Assert.Equal(before + gain, CoinsManager.instance.Coins);
			Assert.NotEqual(place, item.position);
		}
		// 100 + 1 + 10 = 111, already saved to prefs after the two frames.
		Assert.Equal(111, PlayerPrefs.GetInt("CoinsAmount"));
		// The picked chest was moved, not removed, so five chests remain.
		Assert.Equal(5, Object.FindObjectsOfType<Chest>().Length);
	}

	[Fact]
	public void ObstaclesOnTheRoadsStunTheCarButGoWhenHitJustAfterATurnOrOnATaxiStop()
	{
		LoadGame(true);
		// Two seconds let the obstacles be placed; with the seed set at load, three of them are
		// expected.
		Player.RunSeconds(2);
		var obstacles = Object.FindObjectsOfType<Obstacle>();
		Assert.Equal(3, obstacles.Length);
		CarController.instance.transform.position = obstacles[0].transform.position.SetY(0.36f);
		Player.Frame();
		Assert.True(obstacles[0].gameObject.activeSelf);
		// Driving straight onto an obstacle stuns the car and leaves the obstacle in place.
		Assert.True(CarController.instance.stunStarsRef.activeSelf);

		// Loading again starts the second case from a fresh car and city.
		LoadGame(true);
		var car = CarController.instance;
		Finger(true, 540, 500);
		Finger(true, 540, 700, 1);
		Finger(true, 800, 600);
		for (int i = 0; i < 150 && car.movingDirection != Direction.E; i++)
			Player.Frame();
		Assert.Equal(Direction.E, car.movingDirection);
		var obstacle = Object.FindObjectOfType<Obstacle>();
		car.transform.position = obstacle.transform.position.SetY(0.36f);
		Player.Frame();
		// Hit just after the turn east, the obstacle goes and no stun shows.
		Assert.False(obstacle.gameObject.activeSelf);
		Assert.False(car.stunStarsRef.activeSelf);
		Finger(false, 800, 600);

		// GenerateObstacle is called on each stop road in turn until one takes an obstacle;
		// placing the mission character there must clear it.
		Road stop = NavigationController.instance.roadsAllowedToStop.First(r => r.GenerateObstacle());
		MissionsController.instance.PlaceMissioncharacterAtCity(stop.coordinates);
		Assert.False(stop.HasItem);
	}

	[Fact]
	public void PauseResumeReloadAndMenu()
	{
		LoadGame(true);
		var pausePanel = UIManager.instance.pausePanel;
		Player.Click(GameObject.Find("PauseButton"));
		Assert.True(pausePanel.activeSelf);
		Player.Click(GameObject.Find("ResumeButton"));
		Player.RunSeconds(1);
		// Resume passes through an ad: a second, the shown ad closed, another second, and only
		// then is the panel hidden and touch control back.
		AdSdk.StandInAds.CloseShown();
		Player.RunSeconds(1);
		Assert.False(pausePanel.activeSelf);
		Assert.True(TouchController.Active);
		Finger(true, 540, 500);
		Finger(true, 540, 700, 1);
		Assert.True(CarController.instance.movingCoef > 0);
		Finger(false, 540, 700);

		var ui = UIManager.instance;
		Player.Click(GameObject.Find("PauseButton"));
		// Reload builds a new UIManager, so the old reference must differ and the new pause panel
		// starts hidden.
		Player.Click(GameObject.Find("ReloadButton"));
		Player.Frame();
		Assert.NotSame(ui, UIManager.instance);
		Assert.False(UIManager.instance.pausePanel.activeSelf);
		Player.Click(GameObject.Find("PauseButton"));
		Player.Click(GameObject.Find("MenuButton"));
		Player.RunSeconds(3);
		// Menu also passes through an ad; once it is closed the active scene is the main menu.
		AdSdk.StandInAds.CloseShown();
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void DaytimeMovesThroughThePresetsAndTheNightCanBeSet()
	{
		LoadGame(true);
		var daytime = DaytimeController.instance;
		Color noon = daytime.directionalLight.color;
		// Two minutes of play move the light away from its starting colour.
		Player.RunSeconds(120);
		Assert.NotEqual(noon, daytime.directionalLight.color);
		daytime.SetNightPreset();
		// SetNightPreset applies presets[0], which is the night preset.
		Assert.Equal(daytime.presets[0].lightColor, daytime.directionalLight.color);
		Assert.Equal("NightPreset", daytime.presets[0].name);
	}

	[Fact]
	public void TheRouteCountsRoadStepsToTheDestination()
	{
		LoadGame(true);
		var navigation = NavigationController.instance;
		// The destination fills currentMap with step counts from it: 0 at [17,5], 1 at the next
		// cell [17,6], 37 at [10,35] and -2 at [11,35].
		navigation.SetNewDestinationPoint(new RoadCoordinates(17, 5));
		Assert.Equal(0, navigation.currentMap[17, 5]);
		Assert.Equal(1, navigation.currentMap[17, 6]);
		Assert.Equal(37, navigation.currentMap[10, 35]);
		Assert.Equal(-2, navigation.currentMap[11, 35]);
		// Heading north from [10,35] lowers the second coordinate by one.
		Assert.Equal(new RoadCoordinates(10, 34), NavigationController.GetNextRoad(new RoadCoordinates(10, 35), Direction.N));
		Assert.Equal(new RoadCoordinates(10, 28), navigation[new RoadCoordinates(10, 29)].GetNextOnlyDirection(Direction.S, Direction.S));
	}

	[Fact]
	public void AStreetRunningOnOffTheNorthEdgeLetsTheRoadBelowItBeAStop()
	{
		LoadGame(true);
		var navigation = NavigationController.instance;
		// [10,1] made a straight street that runs on north, off the map (as [1,1] runs onto the highway); the map is read again.
		Road edge = navigation[new RoadCoordinates(10, 1)];
		edge.allowedDirections = Direction.N | Direction.S;
		edge.isStraight = true;
		edge.isCrossRoad = false;
		// The private inited flag is cleared by reflection before Init is called again, so the
		// edited edge road is read.
		typeof(NavigationController).GetField("inited", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(navigation, false);
		navigation.Init();
		Assert.True(navigation[new RoadCoordinates(10, 2)].IsAllowedToStop);
	}

	[Fact]
	public void ARoadIsFoundFromAPositionOnIt()
	{
		LoadGame(true);
		var road = NavigationController.instance[new RoadCoordinates(10, 29)].transform.position;
		// The border between two roads lies between 5.9 and 6.1 units from a road's centre: 5.9
		// off still gives [10,29], 6.1 east gives [11,29] and 6.1 along +z gives [10,28].
		Assert.Equal(new RoadCoordinates(10, 29), NavigationController.GetCoordinatesForPosition(road + new Vector3(5.9f, 0, -5.9f)));
		Assert.Equal(new RoadCoordinates(11, 29), NavigationController.GetCoordinatesForPosition(road + new Vector3(6.1f, 0, 0)));
		Assert.Equal(new RoadCoordinates(10, 28), NavigationController.GetCoordinatesForPosition(road + new Vector3(0, 0, 6.1f)));

		var car = CarController.instance;
		car.transform.position = road.SetY(0.36f);
		// Two frames let the car's current road follow it to the cell it was put on.
		Player.RunFrames(2);
		Assert.Equal(new RoadCoordinates(10, 29), car.currentRoad.coordinates);
	}

	[Fact]
	public void TheCoinBalanceNeverGoesBelowZero()
	{
		LoadGame(true, 5);
		// Removing 20 from a balance of 5 ends at 0, not -15, in memory and in prefs; a further
		// loss of 3 keeps it at 0.
		CoinsManager.instance.LoseSomeCoins(20);
		Player.RunSeconds(2);
		Assert.Equal(0, CoinsManager.instance.Coins);
		CoinsManager.instance.LoseSomeCoins(3);
		Player.RunSeconds(1);
		Assert.Equal(0, CoinsManager.instance.Coins);
		Assert.Equal(0, PlayerPrefs.GetInt("CoinsAmount"));
	}

	[Fact]
	public void AFewCoinsAddedWithTheCountUpAreCountedToTheEnd()
	{
		LoadGame(true, 100);
		// Ten coins over one second: after 1.5 seconds the count-up has reached 110 and the total
		// is saved.
		CoinsManager.instance.AddCoinsWithAnimation(10, 1);
		Player.RunSeconds(1.5f);
		Assert.Equal(110, CoinsManager.instance.Coins);
		Assert.Equal(110, PlayerPrefs.GetInt("CoinsAmount"));
	}

	[Fact]
	public void TheFpsLabelIsNotDrawnInAReleaseBuild()
	{
		LoadGame(true);
		Player.Frame();
		// GUIInput.Draw returns the drawn labels; none may mention fps.
		Assert.DoesNotContain(GUIInput.Draw(), text => text.Contains("fps"));
	}
}
