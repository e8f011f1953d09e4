/*
 * Builds and links the mission objects: Missions sets up the taxi passenger and the criminals'
 * car, calls Fire for the fire-fighting pieces, then hands everything to the missions controller.
 * Highway makes three identical highway parts that fill shared lists of passenger zones, monster
 * spots and police raid points, and adds exits, traffic pools, crossroad monsters and the UFO.
 * Managers connects the coins manager and builds the missions and sound-test panels. These methods
 * read GameScene fields set in the canvas code, among them policeCutscene, floatingText and
 * coinsPanel, so the canvas must be built first.
 */
using System.Collections.Generic;
using Game.UI;
using Spine.Unity;
using UnityEngine;
using static SceneUI;

// The Game scene's mission objects (passenger, criminals car, burning houses with the fire truck's crane and hose),
// the highway west of the city (three looping parts, exits, passenger zones, monster spots, traffic, monsters, UFO)
// and the managers that hold them together.
static partial class GameScene
{
	static void Missions()
	{
		// Expects car to be built already; the cutscene gets the same car the missions controller
		// receives at the end.
		taxiCutscene = Obj<TaxiCutsceneController>("TaxiCutsceneController");
		Set(taxiCutscene, "_carController", car);

		// the passenger
		var passengerObject = Obj("TaxiCharacter");
		// Twelve named animations with their lengths in seconds; this one SkeletonAnimation is
		// shared by RandomSkeletonAnimation, TaxiCharacter and SpineChecker.
		var skeleton = SpineCharacter(passengerObject, Skeleton("PassengerSkeleton",
			("CallTheTaxiWithCatFamily_CatDaughter_bag1", 1.4f), ("CallTheTaxiWithCatFamily_CatDaughter_bag2", 3.04f),
			("CallTheTaxiWithCatFamily_CatDaughter_bagIdle2", 2f), ("CallTheTaxiWithSuitCase", 1.4f), ("CallTheTaxiWithSuitCaseIdle", 5.16f),
			("GetInTheCarWithSuitCase", 1.6f), ("GetInTheCarWithCatFamily_CatDaughter_bag", 1.2f), ("walkWithSuitCase", 1f),
			("walkWithCatFamily_CatDaughter_bag", 1f), ("TaxiOpenTheDoor", 1.4f), ("TaxiOpenTheDoorFalling", 1.5f), ("talk_3", 2f)));
		var lookAtCamera = passengerObject.AddComponent<LookAtCamera>();
		var randomSkin = passengerObject.AddComponent<RandomSkeletonAnimation>();
		randomSkin.skeletonAnimation = skeleton;
		randomSkin.skins = new[] { "Businessman", "CatDaughter", "CatMama", "Traveler" };
		// Four skins to pick from and an empty animation list.
		randomSkin.animations = new string[0];
		passenger = passengerObject.AddComponent<TaxiCharacter>();
		Set(passenger, "_lookAtCameraComponent", lookAtCamera);
		passenger.randomSkeletonAnimation = randomSkin;
		passenger.skeletonAnimation = skeleton;
		// The arrow hangs 3 units above the passenger's origin and moves with it.
		passenger.indicatorArrow = Obj("IndicatorArrow", passengerObject.transform, new Vector3(0, 3, 0));
		Set(passengerObject.AddComponent<SpineChecker>(), "skAnimation", skeleton);
		// The passenger starts switched off.
		passengerObject.SetActive(false);

		// the criminals' car
		var criminalsObject = Obj("CriminalsCar");
		criminalsObject.tag = "Car";
		// The car sits on the cars layer, and carsLayerMask below is the single bit for that
		// layer: layer n gives 1 << n, e.g. 8 gives 256.
		criminalsObject.layer = carsLayer;
		var body = criminalsObject.AddComponent<Rigidbody>();
		// A kinematic body lets the trigger box report contacts without physics pushing the car.
		body.isKinematic = true;
		// 1.8 wide, 1.2 tall and 3.6 long, centred 0.6 up so its bottom rests on the car's origin.
		Box(criminalsObject, new Vector3(1.8f, 1.2f, 3.6f), true, null, new Vector3(0, 0.6f, 0));
		var criminalsAnimator = criminalsObject.AddComponent<Animator>();
		criminals = criminalsObject.AddComponent<CriminalsAutopilot>();
		criminals.animator = criminalsAnimator;
		// These clip names and lengths match the enter and exit clips the highway controller is
		// given.
		criminals.animatorController = Controller("CriminalsCarController", ("enterHighway", 1.5f), ("exitHighway", 1.5f));
		criminalsAnimator.runtimeAnimatorController = criminals.animatorController;
		criminals.redCarModelTransform = CarModel("CriminalsRedModel", criminalsObject.transform, true).transform;
		criminals.blueCarModelTransform = CarModel("CriminalsBlueModel", criminalsObject.transform, false).transform;
		// The destination lies 100 units ahead along the car's local z and moves with it.
		criminals.destinationTransform = Obj("CriminalsDestination", criminalsObject.transform, new Vector3(0, 0, 100)).transform;
		criminals.carsLayerMask = 1 << carsLayer;
		criminals.sideSpeed = 1;
		criminals.maxSideOffset = 2;
		criminalsObject.SetActive(false);

		// Fire has to run before fire is passed to the missions controller below.
		Fire();

		// The missions controller is wired last, once every mission piece exists.
		missions.uiManager = ui;
		missions.carController = car;
		missions.navigationController = navigation;
		missions.coinsManager = coinsManager;
		missions.spawnController = spawner;
		missions.fireMissionController = fire;
		missions.taxiCutsceneController = taxiCutscene;
		missions.policeCutsceneController = policeCutscene;
		missions.criminalsAutopilot = criminals;
		missions.taxiCharacter = passenger;
	}

	// ---------------- fire ----------------

	static void Fire()
	{
		// Needs cameraController, car and floatingText to exist already.
		fire = Obj<FireMissionController>("FireMissionController");
		fire.housesWithFire = new List<HouseWithFire>();
		fire.cameraController = cameraController;
		fire.carController = car;
		fire.floatingText = floatingText;
		fire.starsParticleObject = Obj("StarsParticle");
		fire.starsParticleObject.SetActive(false);

		// the fire truck's crane, on its model
		var crane = Obj<FireCarCrane>("CraneBase", car.fireFightMiddleModel.transform, new Vector3(0, 1.6f, -0.5f));
		// Each ladder section is a child of the one before, so moving or turning an inner section
		// carries the outer ones; the top marker sits 3 units along the third section.
		crane.firstLadder = Obj("FirstLadder", crane.transform).transform;
		crane.secondLadder = Obj("SecondLadder", crane.firstLadder).transform;
		crane.thirdLadder = Obj("ThirdLadder", crane.secondLadder).transform;
		crane.ladderTop = Obj("LadderTop", crane.thirdLadder, new Vector3(0, 0, 3)).transform;
		fire.fireCarCrane = crane;

		var hose = Obj<FireHose>("FireHose");
		hose.cameraTransform = cameraController.transform;
		hose.waterParticleObject = Obj("WaterParticle", hose.transform);
		hose.outOfwaterParticleObject = Obj("OutOfWaterParticle", hose.transform);
		// A mask with only the windows layer, the layer House gives every window.
		hose.widowLayer = 1 << windowsLayer;
		var steam = Obj<SteamParticleController>("SteamParticle");
		// The steam controller drives a particle system on its own object.
		steam.particleRef = steam.gameObject.AddComponent<ParticleSystem>();
		hose.steamParticleController = steam;
		fire.hose = hose;

		var hippo = Obj("Hippo");
		// The hippo gets a walk and an idle animation and starts hidden.
		fire.hippoSkeletonAnimation = SpineCharacter(hippo, Skeleton("HippoSkeleton", ("walk_2_main", 1f), ("Idle", 1.5f)));
		hippo.SetActive(false);

		// Save paths, hippo path and character spots are children of the car, so they travel with
		// it; the right path steps down from 5 up at x 2.5 to 0.35 up at x 2, and the left one
		// mirrors it in x.
		var paths = car.transform;
		Set(fire, "charactersSavePathRightTransforms", Points(paths, "SavePathRight", new Vector3(2.5f, 5, 0), new Vector3(2.5f, 2, 0), new Vector3(2, 0.35f, 0)));
		Set(fire, "charactersSavePathLeftTransforms", Points(paths, "SavePathLeft", new Vector3(-2.5f, 5, 0), new Vector3(-2.5f, 2, 0), new Vector3(-2, 0.35f, 0)));
		Set(fire, "hippoPathTransforms", Points(paths, "HippoPath", new Vector3(-4, 0.35f, -8), new Vector3(-4, 0.35f, -3), new Vector3(-4, 0.35f, 0)));
		// Four spots 1 apart at x 3, two ahead and two behind, with none at z 0.
		Set(fire, "charactersSpotsTransforms", Points(paths, "CharacterSpot", new Vector3(3, 0.35f, 2), new Vector3(3, 0.35f, 1),
			new Vector3(3, 0.35f, -1), new Vector3(3, 0.35f, -2)));

		// burning houses beside straight roads (east, or west when side is -1), each with windows facing the road
		House("HouseWithFire0", roads[(10, 12)]);
		House("HouseWithFire1", roads[(3, 25)]);
		House("HouseWithFire2", roads[(17, 18)]);
		// roads is keyed by a pair of numbers; this last house takes side -1 and stands west of
		// its road.
		House("HouseWithFire3", roads[(10, 3)], -1);
	}

	static void House(string name, Road road, int side = 1)
	{
		// The house stands 9 units from the road's position along x: a road at x 50 puts it at 59
		// for side 1 or at 41 for side -1.
		var house = Obj<HouseWithFire>(name, null, road.transform.position + new Vector3(9 * side, 0, 0));
		// Turning a west house by 180 degrees keeps its local -x facing the road, so the windows
		// at local x -3 and the car and camera spots on that side face the road either way.
		house.transform.rotation = Quaternion.Euler(0, side < 0 ? 180 : 0, 0);
		house.persentsOfFire = 0.3f;
		house.persentsOfAnimals = 0.3f;
		house.houseRoad = road;
		house.windowsList = new List<FireWindow>();
		// Two floors of three windows: index floor * 3 + i names them Window0 to Window5, at
		// heights 3 and 6, spaced 3 apart along z at -3, 0 and 3.
		for (int floor = 0; floor < 2; floor++)
			for (int i = 0; i < 3; i++)
			{
				var window = Obj("Window" + (floor * 3 + i), house.transform, new Vector3(-3, 3 + floor * 3, -3 + i * 3));
				window.layer = windowsLayer;
				// Solid boxes, not triggers, tagged Window on the windows layer that the hose's
				// mask selects.
				Box(window, new Vector3(0.5f, 2, 2), false, "Window");
				house.windowsList.Add(window.AddComponent<FireWindow>());
			}
		// The camera spot is 22 units out on the road side and 6 up, aimed at a point 4 above the
		// house's base.
		house.cameraPosition = Obj("CameraPosition", house.transform, new Vector3(-22, 6, 0)).transform;
		house.cameraPosition.LookAt(house.transform.position + new Vector3(0, 4, 0));
		// The car spot is 7 units out, 2 short of the road's centre on the house side.
		house.carPosition = Obj("CarPosition", house.transform, new Vector3(-7, 0.36f, 0)).transform;
		house.smokeParticlesObjects = Obj("Smoke", house.transform, new Vector3(0, 8, 0));
		house.smokeParticlesObjects.SetActive(false);
	}

	// ---------------- highway ----------------

	static void Highway()
	{
		// Needs missions, car, cameraController, cameraTarget, ui and the two car animator
		// controllers to exist already.
		highway = Obj<HighwayController>("HighwayController");
		highway.ufoAppearChance = 0.5f;
		highway.monsterAppearChance = 0.5f;
		var zones = new List<PassengerSeatZone>();
		var monsterSpots = new List<Transform>();
		var raidPoints = new List<Transform>();
		// The parts share one set of lists and each adds two passenger zones, two raid points and
		// one monster spot, giving six, six and three in all.
		var parts = new Looper[3];
		for (int i = 0; i < 3; i++)
			parts[i] = HighwayPart("HighwayPart" + i, zones, monsterSpots, raidPoints);
		highway.fitrsHighwayObject = parts[0].gameObject;
		highway.secondHighwayObject = parts[1].gameObject;
		highway.thirdHighwayObject = parts[2].gameObject;
		highway.firstHighwayLooper = parts[0];
		highway.secondHighwayLooper = parts[1];
		highway.thirdHighwayLooper = parts[2];
		highway.passengerSeatZones = zones.ToArray();
		highway.crossroadMonsterPositions = monsterSpots.ToArray();
		Set(highway, "_policeRaidPoints", raidPoints);
		highway.highwayExitTrigger0 = ExitTrigger("HighwayExitTrigger0", -2.5f);
		highway.highwayExitTrigger1 = ExitTrigger("HighwayExitTrigger1", 2.5f);
		highway.highwayEnterPositionTransform = Obj("HighwayEnterPosition", null, new Vector3(HighwayX, 0, HighwayEnterZ)).transform;
		highway.highwayExitPositionTransform = Obj("HighwayExitPosition", null, new Vector3(HighwayX, 0, HighwayExitZ)).transform;
		// Parts are centred on HighwayEnterZ, so this puts the player's start 20 units inside a
		// part's near end, 0.4 up.
		float start = HighwayEnterZ - HighwayController.HIGHWAY_LENGTH / 2 + 20;
		highway.highwayPlayerStartPositionTransform = Obj("HighwayPlayerStartPosition", null, new Vector3(HighwayX, 0.4f, start)).transform;
		highway.highwayPlayerFinishPositionTransform = Obj("HighwayPlayerFinishPosition", null, new Vector3(HighwayX, 0.4f, HighwayExitZ)).transform;
		highway.playerCarTransform = car.transform;
		highway.playerCarModelTransform = car.taxiMiddleModel.transform;
		highway.cityCarAnimatorController = cityCarController;
		highway.highwayCarAnimatorController = highwayCarController;
		// These names and lengths match the clips in the criminals' car controller.
		highway.carEnterHighwayAnimation = new AnimationClip { name = "enterHighway", length = 1.5f };
		highway.carExitHighwayAnimation = new AnimationClip { name = "exitHighway", length = 1.5f };
		highway.cameraController = cameraController;
		highway.cameraTarget = cameraTarget;
		highway.uiManager = ui;
		highway.averageHighwayStayTime = 20;
		missions.highwayController = highway;

		// traffic
		var traffic = Obj<HighwayTraficControler>("HighwayTraficControler");
		traffic.traficHardness = 1;
		traffic.averageCreationTime = 3;
		traffic.persentsOfCounterCars = 0.5f;
		traffic.randomless = 0.3f;
		// Three lanes 3 apart across the highway's centre line.
		traffic.leftLineTransform = Obj("LeftLine", traffic.transform, new Vector3(HighwayX - 3, 0.36f, 0)).transform;
		traffic.centralLineTransform = Obj("CentralLine", traffic.transform, new Vector3(HighwayX, 0.36f, 0)).transform;
		traffic.rightLineTransform = Obj("RightLine", traffic.transform, new Vector3(HighwayX + 3, 0.36f, 0)).transform;
		// Spawn and removal edges are children of the player car, 40 behind it and 150 ahead, so
		// they move with it.
		traffic.backEdgePosition = Obj("TrafficBackEdge", car.transform, new Vector3(0, 0, -40)).transform;
		traffic.frontEdgePosition = Obj("TrafficFrontEdge", car.transform, new Vector3(0, 0, 150)).transform;
		traffic.carsObjectsTransform = Obj("TrafficCars").transform;
		// The cars' pools "Car0".."Car16" sit on TrafficCars itself, so that their cars are its children: the controller
		// shifts them and switches them off there.
		for (int i = 0; i < 17; i++)
		{
			var pool = traffic.carsObjectsTransform.gameObject.AddComponent<Pool>();
			pool.poolName = "Car" + i;
			pool.prefab = TrafficCar("TrafficCar" + i);
			// Seventeen pools of two cars start with 34 cars, named Car0 to Car16 after the loop
			// index.
			pool.amount = 2;
		}

		// crossroad monsters
		var monsters = Obj<CrossroadMonstersController>("CrossroadMonsters");
		monsters.playerCarTransform = car.transform;
		monsters.cameraController = cameraController;
		// The destroy particle holds a Blast child.
		monsters.destroyParticle = Obj("MonsterDestroyParticle", monsters.transform);
		Obj("Blast", monsters.destroyParticle.transform);
		// Monster adds events to Jump and Idle1, so every animation list here must contain both.
		monsters.monstersList = new CrossroadMonster[]
		{
			Monster<CookieMonster>("CookieMonster", monsters.transform, CrossroadMonstersController.Monster.Cookie,
				("Idle1", 1.2f), ("Idle2", 1.2f), ("Idle3", 1.2f), ("Idle4", 1.2f), ("Jump", 1.5f), ("CollisionLeft", 0.8f),
				("CollisionRight", 0.8f), ("DeathLeft", 1.2f), ("DeathRight", 1.2f)),
			Monster<GodzillaMonster>("GodzillaMonster", monsters.transform, CrossroadMonstersController.Monster.Godzilla,
				("Idle1", 1.4f), ("Idle2", 1.4f), ("Jump", 1.5f), ("Death", 1.5f)),
			Monster<RobotMonster>("RobotMonster", monsters.transform, CrossroadMonstersController.Monster.Robot,
				("Idle1", 1.3f), ("Idle2", 1.3f), ("Jump", 1.5f), ("Death", 1.4f)),
		};
		// Lanes at -3, 0 and 3 keep the traffic lines' spacing; each is a trigger tagged Monster
		// and starts switched off.
		monsters.leftCollider = MonsterLane("MonsterLeftLane", monsters.transform, -3);
		monsters.centralCollider = MonsterLane("MonsterCentralLane", monsters.transform, 0);
		monsters.rightCollider = MonsterLane("MonsterRightLane", monsters.transform, 3);
		// The whole monsters group starts switched off as well.
		monsters.gameObject.SetActive(false);
		highway.crossroadMonster = monsters;

		// the UFO
		var ufo = Obj<UFO>("UFO", null, new Vector3(HighwayX, 8, 0));
		ufo.apperingAnimationTime = 1;
		ufo.appearedTime = 12;
		ufo.rayCastTime = 2;
		ufo.rayActiveTime = 2;
		ufo.lineChangeTime = 1;
		// A little ahead of the car: following it, the UFO lags about that much behind, so its beam comes down on the car.
		ufo.offsetFromPlayerCar = new Vector3(0, 7, 3);
		ufo.carController = car;
		ufo.cameraControllerTransform = cameraController.transform;
		ufo.coinsManager = coinsManager;
		ufo.glowLineObject = Obj("GlowLine", ufo.transform);
		ufo.sparksObject = Obj("Sparks", ufo.transform);
		ufo.rayLingtObject = Obj("RayLight", ufo.transform);
		ufo.rayLingtObject.SetActive(false);
		ufo.glowLineMaterial = new Material((Shader)null) { name = "GlowLine" };
		ufo.animatorRef = Obj<Animator>("UFOModel", ufo.transform);
		// One idle clip and two disappearing clips.
		ufo.animatorRef.runtimeAnimatorController = Controller("UFOController", ("Idle", 1f), ("Disappear", 1.2f), ("DisappearNew", 1.2f));
		// The shadow sits 7 below a UFO placed 8 up, so 1 above the ground.
		var shadow = Obj<UFOShadow>("UFOShadow", ufo.transform, new Vector3(0, -7, 0));
		Set(shadow, "_ufoTransform", ufo.transform);
		Set(shadow, "_spRenderer", shadow.gameObject.AddComponent<SpriteRenderer>());
		Set(ufo, "_shadow", shadow);
		// A mask with only the player's layer.
		ufo.playerCarLayer = 1 << playerLayer;
		highway.ufoReference = ufo;
		// Switched off last, after the highway controller holds a reference to it.
		ufo.gameObject.SetActive(false);
	}

	static Looper HighwayPart(string name, List<PassengerSeatZone> zones, List<Transform> monsterSpots, List<Transform> raidPoints)
	{
		// Each part is centred on HighwayEnterZ at HighwayX, so all three are built in the same
		// place.
		float length = HighwayController.HIGHWAY_LENGTH;
		var part = Obj(name, null, new Vector3(HighwayX, 0, HighwayEnterZ));
		// A slab at the road: it holds the car's underside, and leaves clear the traffic's spawn checks 1 above the road.
		Box(part, new Vector3(30, 0.9f, length), true, null, new Vector3(0, 0.2f, 0));
		var looper = part.AddComponent<Looper>();
		// Road pieces 12 wide and 10 long sit flush with each end: their centres are 5 in from
		// -length / 2 and from length / 2.
		Set(looper, "firstRoadPart", Mesh(Obj("FirstRoadPart", part.transform), new Vector3(12, 0.2f, 10), new Vector3(0, 0, -length / 2 + 5)));
		Set(looper, "lastRoadPart", Mesh(Obj("LastRoadPart", part.transform), new Vector3(12, 0.2f, 10), new Vector3(0, 0, length / 2 - 5)));
		// The right border leaves a gap in the middle, where the exit leads off to the city (the part that ends the visit is
		// centred on the exit position).
		foreach (var (side, from, to) in new[] { (-8f, -length / 2, length / 2), (8f, -length / 2, -10f), (8f, 40f, length / 2) })
		{
			// Each border is centred between from and to and as long as that span: the left one
			// covers the whole part at x -8, and the right pair stops at z -10 and resumes at 40,
			// leaving a 50-unit opening.
			var border = Obj("EmergencyBorder", part.transform, new Vector3(side, 1, (from + to) / 2));
			Box(border, new Vector3(1, 3, to - from), true);
			border.AddComponent<HighwayEmergencyBorder>();
		}
		foreach (float z in new[] { -length / 4, length / 4 })
		{
			// Zones sit a quarter of the length either side of the centre and 4 to the right, with
			// their boxes disabled at the start.
			var zone = Obj("PassengerSeatZone", part.transform, new Vector3(4, 1, z));
			var seat = zone.AddComponent<PassengerSeatZone>();
			seat.boxColliderRef = Box(zone, new Vector3(8, 3, 6), true);
			seat.boxColliderRef.enabled = false;
			zones.Add(seat);
			// Each zone's raid point lies 40 further along the centre line.
			raidPoints.Add(Obj("PoliceRaidPoint", part.transform, new Vector3(0, 0, z + 40)).transform);
		}
		// One monster spot per part, at the part's centre, inside a MonsterSpots holder.
		monsterSpots.Add(Obj("MonsterSpot", Obj("MonsterSpots", part.transform).transform).transform);
		return looper;
	}

	static GameObject ExitTrigger(string name, float side)
	{
		// A 5 wide, 3 tall and 2 deep trigger, 1 above the ground.
		var trigger = Obj(name, null, new Vector3(HighwayX + side, 1, HighwayExitZ + 5));
		Box(trigger, new Vector3(5, 3, 2), true);
		trigger.AddComponent<HighwayExitTrigger>();
		return trigger;
	}

	/// <summary>
	/// Builds one crossroad monster with component type T, its skeleton named after the monster
	/// plus "Skeleton", and returns it inactive.
	/// </summary>
	static T Monster<T>(string name, Transform parent, CrossroadMonstersController.Monster type, params (string, float)[] animations) where T : CrossroadMonster
	{
		var go = Obj(name, parent);
		var data = Skeleton(name + "Skeleton", animations);
		// Events on Jump at 0.3 and 1.1 seconds and on Idle1 at 0.6; they have to follow Skeleton,
		// which adds the animations they look up.
		AddSpineEvents(data, "Jump", ("StartJump", 0.3f), ("EndJump", 1.1f));
		AddSpineEvents(data, "Idle1", ("IdleStomp", 0.6f));
		var skeleton = SpineCharacter(go, data);
		var monster = go.AddComponent<T>();
		Set(monster, "skeletonAnimation", skeleton);
		monster.type = type;
		go.SetActive(false);
		return monster;
	}

	static GameObject MonsterLane(string name, Transform parent, float x)
	{
		// A 3 by 3 by 2 trigger, 1 above the ground.
		var lane = Obj(name, parent, new Vector3(x, 1, 0));
		Box(lane, new Vector3(3, 3, 2), true, "Monster");
		lane.SetActive(false);
		return lane;
	}

	// ---------------- managers ----------------

	static void Managers()
	{
		// Uses coinsPanel from Canvas and needs missions and navigation, so it runs after both.
		Set(coinsManager, "_coinsPanel", coinsPanel);
		coinsManager.uiManager = ui;
		coinsManager.missionsController = missions;
		coinsManager.navigationController = navigation;
		// The characters container is a new object at the scene root.
		characters.charactesContainer = Obj("Characters").transform;
		Obj<GameManager>("GameManager").coinsManager = coinsManager;
		Obj<FPSDisplay>("FPSDisplay");
		// the serializer gives a component's serialized lists empty values
		var sceneChanger = Obj<SceneChanger>("SceneChanger");
		sceneChanger.donorsObjects = new List<Transform>();
		sceneChanger.nameOfObjectToFind = new List<string>();
		sceneChanger.roadParts = new List<MeshRenderer>();
		sceneChanger.listToSet = new List<Transform>();

		var missionsUI = Obj<MissionsControllerUI>("MissionsControllerUI");
		// The missions panel gets a Close button 400 below its centre and starts hidden; the
		// canvas's Missions button opens it.
		missionsUI.missionsPanel = UI(canvas, "MissionsPanel", Vector2.zero, new Vector2(800, 1000));
		ButtonUI(missionsUI.missionsPanel.transform, "CloseMissionsPanelButton", new Vector2(0, -400), missionsUI.CloseMissionsPanel, "Close");
		missionsUI.missionsPanel.SetActive(false);
		missionsUI.missionsButton = ButtonUI(canvas, "MissionsButton", new Vector2(-440, -760), missionsUI.OpenMissionsPanel, "Missions").gameObject;

		var soundTest = Obj<SoundTestController>("SoundTestController");
		soundTest.policeCutscene = policeCutscene;
		soundTest.panel = UI(canvas, "SoundTestPanel", Vector2.zero, new Vector2(900, 1200));
		ButtonUI(canvas, "SoundTestButton", new Vector2(-440, -880), soundTest.TestButton, "Test");
		// Each pair gives a button's name, also used as its label, and the sound-test method it
		// calls.
		var buttons = new (string, UnityEngine.Events.UnityAction)[]
		{
			("BackButton", soundTest.BackButton), ("TaxiStart1", soundTest.TaxiStart1), ("TaxiFinish3", soundTest.TaxiFinish3),
			("PoliceStart1", soundTest.PoliceStart1), ("PoliceStart2", soundTest.PoliceStart2), ("PoliceStart3", soundTest.PoliceStart3),
			("PoliceFinish1", soundTest.PoliceFinish1), ("PoliceFinish2", soundTest.PoliceFinish2), ("PoliceFinish3", soundTest.PoliceFinish3),
		};
		// Two columns at x -200 and 200 and rows 150 apart down from y 450, so i = 3 lands at
		// (200, 300), i = 8 at (-200, -150), and the nine buttons fill five rows.
		for (int i = 0; i < buttons.Length; i++)
			ButtonUI(soundTest.panel.transform, buttons[i].Item1, new Vector2(i % 2 == 0 ? -200 : 200, 450 - i / 2 * 150), buttons[i].Item2, buttons[i].Item1);
		soundTest.panel.SetActive(false);
	}
}
