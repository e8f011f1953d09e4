using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// The highway visit: entering from a mission's route, the looping road, traffic, crossroad monsters, the UFO and the
/// way back to the city.
public class HighwayTests : IDisposable
{
	static CarController Car => CarController.instance;
	static HighwayController Highway => HighwayController.instance;
	static int Coins => CoinsManager.instance.Coins;

	public void Dispose() => Game.BackToMenu();

	/// The car on [2,1], heading west to the highway's entrance [1,1].
	static void BeforeTheEntrance()
	{
		Road road = NavigationController.instance[new RoadCoordinates(2, 1)];
		Car.transform.position = road.transform.position.SetY(0.36f);
		Car.transform.eulerAngles = new Vector3(0, 270, 0);
		Car.currentRoad = road;
		Car.movingDirection = Car.nextDirection = Direction.W;
		Car.UpdateRoadConstantValue();
	}

	/// The finger put down again and pushed forward, dx to the side (as after a cutscene, which wants a new touch).
	static void Drive(float dx = 0)
	{
		Player.SetTouch(false, new Vector2(540, 500));
		Player.Frame();
		Player.SetTouch(true, new Vector2(540, 500));
		Player.Frame();
		Player.SetTouch(true, new Vector2(540 + dx, 700));
		Player.Frame();
	}

	/// Frames until done, or false after the seconds given; an interstitial that comes meanwhile is closed.
	static bool WaitFor(Func<bool> done, float seconds)
	{
		for(int i = 0; i < seconds * 30 && !done(); i++)
		{
			AdSdk.StandInAds.CloseShown();
			Player.Frame();
		}
		return done();
	}

	/// On the highway through its own entrance, with no mission and (unless wanted) no traffic.
	static void OnTheHighway(bool traffic = false)
	{
		Game.LoadGameScene(true, 100);
		BeforeTheEntrance();
		Highway.OnHighwayReached();
		Assert.True(WaitFor(() => Car.CurrentDriveMode == CarController.DriveMode.Highway, 5));
		if(!traffic)
			HighwayTraficControler.instance.SetTraficEnableState(false, true);
		Drive();
	}

	static CarAutopilot TrafficCar(Line line, float x, float ahead)
	{
		var car = PoolManager.GetPoolByName("Car0").GetPooledObject(Car.transform.position.SetX(x).AddToZ(ahead)).GetComponent<CarAutopilot>();
		car.Init(line);
		return car;
	}

	[Fact]
	public void ATaxiToTheHighwayEntersItAndTheExitLeadsBackToTheCityOnEachVisit()
	{
		Game.LoadGameScene(true, 100);
		var missions = MissionsController.instance;
		missions.taxiHighwayChance = 1;
		Highway.ufoAppearChance = Highway.monsterAppearChance = 0;
		for(int visit = 0; visit < 2; visit++)
		{
			UIManager.instance.SelectMissionHolder(MissionType.Taxi, 0);
			UIManager.instance.StartMissionButton();
			Assert.Equal(0, NavigationController.instance.currentMap[1, 1]);
			BeforeTheEntrance();
			Drive();
			Assert.True(WaitFor(() => Car.CurrentDriveMode == CarController.DriveMode.Highway, 10));
			Assert.Equal(Highway.highwayPlayerStartPositionTransform.position.z, Car.transform.position.z, 0);
			Assert.True(HighwayTraficControler.active);
			Assert.Equal(Highway.highwayEnterPositionTransform.position.z, Highway.firstHighwayLooper.transform.position.z);

			// The passenger picked up on the highway starts the leaving delay; the exit then takes the car to [1,36].
			Assert.True(WaitFor(() =>
			{
				if(Car.state == CarController.State.Parking && TouchController.Active && HighwayTraficControler.active)
					Drive();
				return Car.CurrentDriveMode == CarController.DriveMode.City;
			}, 90));
			Assert.Equal(new RoadCoordinates(1, 36), Car.currentRoad.coordinates);
			Assert.Equal(Direction.E, Car.movingDirection);
			Assert.False(HighwayTraficControler.active);
			// Ready for the next visit: the exits and the looping are on again.
			Assert.True(Highway.highwayExitTrigger0.activeSelf && Highway.highwayExitTrigger1.activeSelf && Highway.thirdHighwayLooper.active);
			missions.FinishMission();
		}
	}

	[Fact]
	public void TheRoadLoopsAheadAndABorderPutsTheCarBackAtTheStart()
	{
		OnTheHighway();
		Looper first = Highway.firstHighwayLooper, second = Highway.secondHighwayLooper, rear = Highway.thirdHighwayLooper;
		Assert.True(rear.transform.position.z < first.transform.position.z);
		Assert.True(WaitFor(() => Car.transform.position.z > first.MaxZBound + 2, 20));
		Player.Frame();
		// The rear part, left behind, went on ahead of the second one.
		Assert.Equal(second.MaxZBound + rear.DistanceZToFirstRoadPart, rear.transform.position.z, 1);
		Assert.Equal(Highway.highwayEnterPositionTransform.position.z, first.transform.position.z);

		Car.transform.position = Car.transform.position.SetX(HighwayController.HighwayCenter - 8);
		Player.Frame();
		Assert.InRange(Car.transform.position.z - Highway.highwayPlayerStartPositionTransform.position.z, 0, 2);
		Assert.Equal(HighwayController.HighwayCenter, Car.transform.position.x, 1);
		Assert.True(Car.IsInvulnerable);
	}

	[Fact]
	public void TrafficMovesOvertakingPaysACoinAndAnOncomingCarCostsTen()
	{
		OnTheHighway(true);
		Assert.True(WaitFor(() => UnityEngine.Object.FindObjectsOfType<CarAutopilot>().Length > 2, 5));
		CarAutopilot moving = UnityEngine.Object.FindObjectsOfType<CarAutopilot>()[0];
		float z = moving.transform.position.z;
		Player.Frame();
		Assert.NotEqual(z, moving.transform.position.z);
		HighwayTraficControler.instance.SetTraficEnableState(false, true);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<CarAutopilot>());

		// A slower car in the centre lane, passed on the right lane.
		Drive(400);
		CarAutopilot slow = TrafficCar(Line.Central, HighwayTraficControler.instance.CentralLineX, 30);
		int before = Coins;
		Assert.True(WaitFor(() => slow.transform.position.z < Car.transform.position.z - 3, 15));
		Player.Frame();
		Assert.Equal(before + 1, Coins);

		// An oncoming car in the car's lane: a stun and ten coins.
		TrafficCar(Line.Left, Car.transform.position.x, 40);
		Assert.True(WaitFor(() => Car.stunStarsRef.activeSelf, 5));
		Player.RunSeconds(1.5f);
		Assert.Equal(before + 1 - 10, Coins);
	}

	[Fact]
	public void AMonsterAppearsInSlowMotionPassingItPaysFiftyAndHittingItKillsIt()
	{
		OnTheHighway();
		var monsters = Highway.crossroadMonster;
		Drive(400);
		Highway.LaunchCrossroadMonster(0);
		CrossroadMonster monster = monsters.currentMonster;
		Assert.True(WaitFor(() => Time.timeScale < 1, 30));
		Assert.True(Car.transform.position.z > monsters.transform.position.z - 62);
		int before = Coins;
		Assert.True(WaitFor(() => !monsters.gameObject.activeSelf, 10));
		Assert.Equal(before + 50, Coins);
		// The slow motion is over: normal time again.
		Assert.True(WaitFor(() => Time.timeScale == 1, 3));

		// Straight on in the centre lane, into the monster: it dies and the car is stunned, with no reward.
		Drive();
		Highway.LaunchCrossroadMonster(0);
		Assert.True(WaitFor(() => Car.stunStarsRef.activeSelf, 20));
		Assert.StartsWith("Collision", ((CookieMonster)monster).skeletonAnimation.state.GetCurrent(0).animation.name);
		Assert.True(monsters.gameObject.activeSelf);
		Assert.True(WaitFor(() => !monsters.gameObject.activeSelf, 5));
		Assert.Equal(before + 50 - 20, Coins);
	}

	[Fact]
	public void TheUFOTakesACoinForEachBeamCheckOverTheCar()
	{
		OnTheHighway();
		UFO ufo = Highway.ufoReference;
		var stolen = PoolManager.GetPoolByName("UFOStealStuff").pooledObjects;
		Highway.LaunchUFO();
		int before = Coins, taken = 0;
		bool[] flying = new bool[0];
		// The car keeps under the UFO, whatever lane it moves to; each coin the beam takes flies up.
		Assert.True(WaitFor(() =>
		{
			Car.transform.position = Car.transform.position.SetX(ufo.transform.position.x);
			taken += stolen.Where((o, i) => o.activeSelf && (i >= flying.Length || !flying[i])).Count();
			flying = stolen.Select(o => o.activeSelf).ToArray();
			return !ufo.gameObject.activeSelf;
		}, 40));
		Assert.True(taken > 3);
		Assert.Equal(before - taken, Coins);
		Assert.DoesNotContain(stolen, o => o.activeSelf);
	}

	[Fact]
	public void ALeavingPutOffForTheUFODoesNotCutTheNextVisitShort()
	{
		OnTheHighway();
		Highway.ufoAppearChance = Highway.monsterAppearChance = 0;
		Highway.averageHighwayStayTime = 1;
		// The leaving delay ends while the UFO is there: the car leaves once it has gone.
		Highway.LaunchUFO();
		Highway.DelayedLeavingOfHighway();
		Assert.True(WaitFor(() => Car.CurrentDriveMode == CarController.DriveMode.City, 90));

		// The next visit: a monster passed there does not start the leaving, whose delay has not begun.
		BeforeTheEntrance();
		Highway.OnHighwayReached();
		Assert.True(WaitFor(() => Car.CurrentDriveMode == CarController.DriveMode.Highway, 5));
		HighwayTraficControler.instance.SetTraficEnableState(false, true);
		Drive(400);
		Highway.LaunchCrossroadMonster(0);
		Assert.True(WaitFor(() => !Highway.crossroadMonster.gameObject.activeSelf, 30));
		Assert.True(Highway.thirdHighwayLooper.active);
	}

	[Fact]
	public void ABoostedCarStoppedByThePlayerStaysStoppedAfterTheBoost()
	{
		OnTheHighway();
		// The finger lifted: the player's car halts, and the traffic car stays in sight.
		Player.SetTouch(false, Vector2.zero);
		CarAutopilot car = TrafficCar(Line.Right, HighwayTraficControler.instance.RightLineX, 10);
		// A fast zone at its bumper boosts it for seven seconds; the player's car there then stops it.
		car.OnCarInFront(new GameObject("HighwayFastZone") { tag = "HighwayFastZone" });
		Player.Frame();
		car.OnCarInFront(Car.gameObject);
		Player.RunSeconds(7.5f);
		Assert.True(car.gameObject.activeSelf);
		Assert.Equal(CarAutopilot.State.Stoped, car.currentState);
		Assert.Equal(0, car.currentMoveSpeed);
	}

	[Fact]
	public void ABoostWhileAStoppedCarStartsAgainTakesOverFromTheStartRamp()
	{
		OnTheHighway();
		Player.SetTouch(false, Vector2.zero);
		CarAutopilot car = TrafficCar(Line.Right, HighwayTraficControler.instance.RightLineX, 10);
		car.OnCarInFront(Car.gameObject);
		Player.RunSeconds(0.5f);
		Assert.Equal(CarAutopilot.State.Stoped, car.currentState);
		// The way clear again, the car ramps up; a fast zone met meanwhile boosts it past the ramp's target and holds.
		car.StartMoving();
		Player.Frame();
		car.OnCarInFront(new GameObject("HighwayFastZone") { tag = "HighwayFastZone" });
		Player.RunSeconds(1);
		Assert.Equal(CarAutopilot.State.Accelerating, car.currentState);
		Assert.True(car.currentMoveSpeed >= car.movingSpeed * 6);
	}
}
