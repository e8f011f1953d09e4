/*
 * Builds the Game scene in code. It looks up layers, hides a Prefabs container, and makes the
 * animator controllers. Then it creates the scene's managers and runs the builder steps in a fixed
 * order. The steps share the static fields below: each step reads references that earlier steps
 * stored, so City must run before Car, and Car before Camera and Navigation. The road grid is a
 * dictionary keyed by (column, row), and later steps take roads from it by those keys.
 */
using System.Collections.Generic;
using System.Linq;
using Game.UI;
using UnityEngine;

// The Game scene, as the Inspector would wire it: a city of roads on the 12-unit grid (row 1 in the north, column 1 in
// the west; [1,1] leads onto the highway, the highway comes back at [1,36], (3,1) is the crossroad before the entrance),
// the car with its three models, the camera, day-time presets, every pool, the spawner, the missions and their objects
// (passenger, criminals car, burning houses, the highway with its loopers, traffic, monsters and UFO), and the canvas
// of GameSceneUI.cs.
static partial class GameScene
{
	public const int Columns = 17, Rows = 36;
	/// Columns with north-south streets and rows with east-west streets.
	public static readonly int[] Streets = { 1, 3, 10, 17 };
	public static readonly int[] Avenues = { 1, 8, 15, 22, 29, 36 };
	/// Where the car starts, heading north.
	public static readonly RoadCoordinates CarStart = new RoadCoordinates(10, 35);
	public const float HighwayX = -60, HighwayEnterZ = 1000, HighwayExitZ = -10;

	static readonly CityDistricts[] districts =
	{
		CityDistricts.Beach, CityDistricts.Building, CityDistricts.BusinessCenter,
		CityDistricts.Cottages, CityDistricts.Farm, CityDistricts.Industrial,
		CityDistricts.OldTown, CityDistricts.Park, CityDistricts.Port,
	};

	/// <summary>
	/// Layer indices are looked up once per Build. LayerMask.NameToLayer gives -1 for a name the
	/// project does not define.
	/// </summary>
	static int carsLayer, playerLayer, windowsLayer;
	/// <summary>
	/// Keyed by (column, row) and holding only road cells, so indexing a non-road or out-of-grid
	/// cell throws KeyNotFoundException.
	/// </summary>
	static Dictionary<(int, int), Road> roads;
	/// <summary>
	/// These references are filled step by step during Build and read by later steps. Moving a step
	/// ahead of the one that sets what it reads leaves it with a null or stale reference from an
	/// earlier Build.
	/// </summary>
	static CarController car;
	static CameraController cameraController;
	static CameraTarget cameraTarget;
	static NavigationController navigation;
	static MissionsController missions;
	static CoinsManager coinsManager;
	static SpawnController spawner;
	static TouchController touch;
	static CharactersController characters;
	static HighwayController highway;
	static FireMissionController fire;
	static TaxiCutsceneController taxiCutscene;
	static PoliceCutsceneController policeCutscene;
	static CriminalsAutopilot criminals;
	static TaxiCharacter passenger;
	static UIManager ui;
	static RuntimeAnimatorController cityCarController, highwayCarController;

	/// <summary>
	/// Each call replaces the static references. Every step runs once, in the order below.
	/// </summary>
	public static void Build()
	{
		carsLayer = LayerMask.NameToLayer("Cars");
		playerLayer = LayerMask.NameToLayer("PlayerCar");
		windowsLayer = LayerMask.NameToLayer("Windows");
		// The container is deactivated first. Anything parented under an inactive object stays
		// inactive in the hierarchy, so nothing under it runs until it is moved out.
		prefabs = Obj("Prefabs").transform;
		prefabs.gameObject.SetActive(false);
		cityCarController = Controller("CityCarController", ("backBump", 0.5f), ("forwardBump", 0.8f), ("enterHighway", 1.5f),
			("exitHighway", 1.5f), ("carChanged", 1f), ("onCriminalsHit", 0.8f));
		highwayCarController = Controller("HighwayCarController", ("backBump", 0.5f), ("forwardBump", 0.8f), ("exitHighway", 1.5f));

		// Objects first, then the wiring between them.
		Obj<Game.AudioHandler>("AudioHandler");
		Obj<EasyTouchBundle.EasyTouch>("EasyTouch");
		navigation = Obj<NavigationController>("NavigationController");
		missions = Obj<MissionsController>("MissionsController");
		coinsManager = Obj<CoinsManager>("CoinsManager");
		spawner = Obj<SpawnController>("SpawnController");
		characters = Obj<CharactersController>("CharactersController");
		// City fills roads, which Car needs for the start cell. Car sets car, which Camera,
		// Navigation and the later steps read.
		City();
		Car();
		Camera();
		Daytime();
		Canvas();
		Navigation();
		Pools();
		Missions();
		Highway();
		Managers();
	}

	// ---------------- city ----------------

	static bool IsRoad(int x, int y)
	{
		// A cell is a road when it lies in the 17×36 grid and its column is a street or its row is
		// an avenue. For example, (10, 35) is a road because of street 10, (2, 2) is not, and (18,
		// 1) is outside the grid.
		return x >= 1 && x <= Columns && y >= 1 && y <= Rows && (Streets.Contains(x) || Avenues.Contains(y));
	}

	static Vector3 CellPosition(int x, int y)
	{
		// Row 36 lies one cell north of z = 0: CarController.ProcessTurn reads a target at the origin as no target, and the
		// highway's exit leads to [1,36].
		return new Vector3((x - 1) * CarController.ROAD_WIDTH, 0, (Rows - y + 1) * CarController.ROAD_WIDTH);
	}

	static void City()
	{
		var container = Obj("Roads").transform;
		roads = new Dictionary<(int, int), Road>();
		// The loop yields 222 road cells: 4 streets × 36 rows plus 6 avenues × 17 columns, minus
		// the 24 cells where they cross.
		for (int y = 1; y <= Rows; y++)
			for (int x = 1; x <= Columns; x++)
			{
				if (!IsRoad(x, y))
					continue;
				Direction allowed = Direction.None;
				if (Streets.Contains(x))
				{
					// North is the neighbour at row y-1, because row 1 is the northernmost row.
					// Only street columns get N/S exits, and only avenue rows get E/W exits.
					if (IsRoad(x, y - 1)) allowed |= Direction.N;
					if (IsRoad(x, y + 1)) allowed |= Direction.S;
				}
				if (Avenues.Contains(y))
				{
					if (IsRoad(x + 1, y)) allowed |= Direction.E;
					if (IsRoad(x - 1, y)) allowed |= Direction.W;
				}
				// Each street ends on avenue row 1 or 36, and each avenue ends on street column 1
				// or 17. So every cell has at least two exits and is straight, a turn or a
				// crossroad. For example, [1,1] has S|E (a turn), [3,8] has all four exits (a
				// crossroad), and [10,35] has N|S (straight).
				int ways = new[] { Direction.N, Direction.E, Direction.S, Direction.W }.Count(d => (allowed & d) != 0);
				bool straight = allowed == (Direction.N | Direction.S) || allowed == (Direction.E | Direction.W);

				var road = Obj<Road>("Road_" + x + "_" + y, container, CellPosition(x, y));
				road.allowedDirections = allowed;
				road.isStraight = straight;
				road.isTurn = ways == 2 && !straight;
				road.isCrossRoad = ways > 2;
				road.isPathable = true;
				// This cuts the grid into a 3×3 block of districts. Rows 1–12, 13–24 and 25–36
				// give 0, 1 and 2, and columns 1–6, 7–12 and 13–17 give 0, 1 and 2. The index is
				// row band × 3 + column band. For example, CarStart (10, 35) gives 2 × 3 + 1 = 7,
				// which is Park.
				road.roadDistricts = districts[(y - 1) * 3 / Rows * 3 + (x - 1) * 3 / Columns];
				// There is one trigger object per side, 6 units out from the cell centre. Each
				// carries its road and its direction.
				road.northCollider = Edge(road, "North", Direction.N, new Vector3(0, 0, 6));
				road.eastCollider = Edge(road, "East", Direction.E, new Vector3(6, 0, 0));
				road.southCollider = Edge(road, "South", Direction.S, new Vector3(0, 0, -6));
				road.westCollider = Edge(road, "West", Direction.W, new Vector3(-6, 0, 0));
				roads[(x, y)] = road;
			}
		Set(navigation, "roadsContainer", container);
		// These are the grid's extremes, taken from the first street and the first avenue: [1,1]
		// for north, [1,36] for south, [1,1] again for west, and [17,1] for east. Each lookup
		// throws if its cell is not a road.
		navigation.mostNRoad = roads[(Streets[0], 1)].gameObject;
		navigation.mostSRoad = roads[(Streets[0], Rows)].gameObject;
		navigation.mostWRoad = roads[(1, Avenues[0])].gameObject;
		navigation.mostERoad = roads[(Columns, Avenues[0])].gameObject;
	}

	static GameObject Edge(Road road, string side, Direction direction, Vector3 localPosition)
	{
		var edge = Obj<RoadTrigger>(side, road.transform, localPosition);
		edge.roadReference = road;
		edge.directionOfTrigger = direction;
		return edge.gameObject;
	}

	// ---------------- the car ----------------

	static void Car()
	{
		// CarStart has to be a road cell, or this lookup throws.
		Road start = roads[(CarStart.x, CarStart.y)];
		var go = Obj("Car", null, start.transform.position.SetY(0.36f));
		go.tag = "Player";
		go.layer = playerLayer;
		var body = go.AddComponent<Rigidbody>();
		// Kinematic and without gravity, so the body moves only when code sets it, and physics
		// forces do not push it.
		body.isKinematic = true;
		body.useGravity = false;
		Box(go, new Vector3(1.8f, 1.2f, 3.6f), false, null, new Vector3(0, 0.6f, 0));
		var animator = go.AddComponent<Animator>();
		animator.runtimeAnimatorController = cityCarController;
		car = go.AddComponent<CarController>();
		car.currentRoad = start;
		car.animator = animator;
		car.cityCarAnimatorController = cityCarController;
		car.destination = Obj("Destination", go.transform, new Vector3(0, 0, 100)).transform;
		car.criminalsTarget = Obj("CriminalsTarget", go.transform, new Vector3(0, 0, -1)).transform;
		car.stunStarsRef = Obj("StunStars", go.transform, new Vector3(0, 2, 0));
		car.stunStarsRef.SetActive(false);
		// Three models share one spot, and only the taxi starts active.
		car.taxiMiddleModel = CarModel("TaxiModel", go.transform, true);
		car.policeMiddleModel = CarModel("PoliceModel", go.transform, false);
		car.fireFightMiddleModel = CarModel("FireTruckModel", go.transform, false);
		car.navigationArrowObject = Obj("NavigationArrow", go.transform, new Vector3(0, 3.54f, 0));
		Obj("ArrowModel", car.navigationArrowObject.transform);
		car.policeSireneObject = Obj("PoliceSiren", go.transform, new Vector3(0, 1.6f, 0));
		car.policeSireneObject.SetActive(false);
		var driver = Obj<Animator>("TaxiDriver", go.transform, new Vector3(-0.5f, 1, 0));
		driver.runtimeAnimatorController = Controller("TaxiDriverController", ("OpenWindow", 0.5f), ("T_idle_carglass_wink", 2f));
		driver.gameObject.SetActive(false);
		car._taxiDriverAnimation = driver;
		Set(car, "_carLights", new List<SpriteRenderer>());
		var speedEffect = Obj<ParticleSystem>("SpeedEffect", go.transform, new Vector3(0, 1, 2));
		Set(car, "_speedEffect", speedEffect);
		Set(car, "_maxSpeedEffectEmission", 40);

		var zone = Obj("CriminalsCaptureZone", go.transform, new Vector3(0, 0.6f, 4));
		var capture = zone.AddComponent<CriminalsCaptureZone>();
		capture.zoneCollider = Box(zone, new Vector3(6, 2, 8), true);
		car.criminalsCaptureZone = capture;
		car.navigationController = navigation;
		car.charactersController = characters;
		car.missionsController = missions;
		car.coinsManager = coinsManager;
	}

	static GameObject CarModel(string name, Transform car, bool active)
	{
		var model = Obj(name, car, new Vector3(0, -0.054f, 0));
		Mesh(model, new Vector3(1.8f, 1.5f, 3.6f), new Vector3(0, 0.75f, 0));
		model.SetActive(active);
		return model;
	}

	// ---------------- camera and day time ----------------

	static void Camera()
	{
		var offset = new Vector3(0, 14, -16);
		cameraTarget = Obj<CameraTarget>("CameraTarget");
		cameraTarget.carTransform = car.transform;
		Set(cameraTarget, "_offset", offset);
		// The camera starts at car plus offset and looks 8 units ahead of the car, which matches
		// cameraLookOffset. The offset is about 21.3 units long (√(14² + 16²)), so a near clip of
		// 13 still reaches the car.
		var go = Obj("MainCamera", null, car.transform.position + offset);
		go.tag = "MainCamera";
		var camera = go.AddComponent<UnityEngine.Camera>();
		camera.nearClipPlane = 13;
		camera.farClipPlane = 200;
		go.transform.LookAt(car.transform.position + new Vector3(0, 0, 8));
		cameraController = go.AddComponent<CameraController>();
		cameraController.cameraRef = camera;
		cameraController.carTransform = car.transform;
		cameraController.cameraTarget = cameraTarget;
		cameraController.cameraOffsetCity = offset;
		cameraController.cameraLookOffset = new Vector3(0, 0, 8);
		cameraController.cameraOffsetHighway = new Vector3(0, 10, -14);
		Set(cameraController, "_taxiLeftDoorCamPos", Obj("TaxiLeftDoorCamPos", car.transform, new Vector3(-6, 3, 2)).transform);
		Set(cameraController, "_taxiLeftDoorLookPos", Obj("TaxiLeftDoorLookPos", car.transform, new Vector3(-1, 1, 0)).transform);
		car.cameraController = cameraController;
		car.cameraTarget = cameraTarget;
		RenderSettings.fog = true;
		// Fog distances are read from the CameraController's own field values right after it is
		// added.
		RenderSettings.fogStartDistance = cameraController.fogStartCity;
		RenderSettings.fogEndDistance = cameraController.fogEndCity;
	}

	static void Daytime()
	{
		var light = Obj<Light>("DirectionalLight", null, new Vector3(0, 50, 0));
		light.type = LightType.Directional;
		light.transform.rotation = Quaternion.Euler(50, -30, 0);
		var daytime = Obj<DaytimeController>("DaytimeController");
		// Ten real seconds per game hour, starting at hour 12.
		daytime.realSecondsInHour = 10;
		daytime.startHour = 12;
		daytime.updatesDeltaInRealMinutes = 30;
		daytime.directionalLight = light;
		daytime.mainCamera = cameraController.cameraRef;
		daytime.windowsLights = Obj("WindowsLights");
		daytime.windowsLights.SetActive(false);
		// The night preset comes first: SetNightPreset takes the first one.
		daytime.presets = new List<HippoDaytimePreset>
		{
			Preset("NightPreset", 0.0, new Color(0.25f, 0.3f, 0.55f), new Color(0.05f, 0.07f, 0.2f), new Color(0.2f, 0.2f, 0.35f), new Color(0.1f, 0.1f, 0.25f)),
			Preset("MorningPreset", 0.3, new Color(1f, 0.8f, 0.6f), new Color(0.6f, 0.7f, 0.9f), new Color(0.6f, 0.55f, 0.5f), new Color(0.8f, 0.7f, 0.6f)),
			Preset("DayPreset", 0.5, new Color(1f, 0.97f, 0.9f), new Color(0.45f, 0.7f, 1f), new Color(0.8f, 0.8f, 0.8f), new Color(0.7f, 0.8f, 0.95f)),
			Preset("EveningPreset", 0.75, new Color(1f, 0.55f, 0.35f), new Color(0.85f, 0.45f, 0.35f), new Color(0.55f, 0.4f, 0.4f), new Color(0.75f, 0.5f, 0.4f)),
		};
	}

	static HippoDaytimePreset Preset(string name, double position, Color light, Color camera, Color ambient, Color fog)
	{
		// The preset is created in memory as a ScriptableObject instance, with no asset behind it.
		var preset = ScriptableObject.CreateInstance<HippoDaytimePreset>();
		preset.name = name;
		preset.timelinePosition = position;
		preset.lightColor = light;
		preset.cameraColor = camera;
		preset.ambientColor = ambient;
		preset.fogColor = fog;
		return preset;
	}

	// ---------------- navigation, pools, spawner ----------------

	static void Navigation()
	{
		// This reads car.navigationArrowObject, so it depends on Car having run.
		navigation.carController = car;
		navigation.missionsController = missions;
		navigation.useArrowAboveCar = true;
		navigation.roadsAllowedToStop = new List<Road>();
		navigation.navigationArrow = car.navigationArrowObject.transform;
		navigation.worldNavigationArrow = Obj("WorldNavigationArrow", null, new Vector3(0, 0.5f, 0)).transform;
		var arrowModel = Obj("WorldArrowModel", navigation.worldNavigationArrow);
		navigation.worldNavArrowMeshRenderer = Mesh(arrowModel, new Vector3(2, 0.2f, 3));
		navigation.parkingCarModel = Obj("ParkingCarModel");
		navigation.parkingCarModel.SetActive(false);
	}

	static void Pools()
	{
		// Each template is built, given its colliders and component, and then handed to MakePool
		// with the given count.
		var pools = Obj("Pools").transform;

		var coin = Template("Coin");
		Box(coin, new Vector3(1, 1, 1), true, "Item");
		coin.AddComponent<Coin>();
		MakePool(pools, "Coins", coin, 90);

		var chest = Template("Chest");
		Box(chest, new Vector3(1.2f, 1, 1.2f), true, "Item");
		chest.AddComponent<Chest>();
		MakePool(pools, "Chests", chest, 6);

		var obstacle = Template("Obstacle");
		obstacle.AddComponent<Obstacle>();
		Box(Obj("ObstacleBody", obstacle.transform), new Vector3(1.5f, 1, 1.5f), true, "Obstacle");
		MakePool(pools, "Obstacle", obstacle, 6);

		var barrel = Template("WaterBarrel");
		Box(barrel, new Vector3(1, 1.2f, 1), true, "Item");
		barrel.AddComponent<WaterBarrel>();
		MakePool(pools, "WaterBarrel", barrel, 20);

		var bag = Template("MoneyBag");
		Box(bag, new Vector3(1, 1, 1), true, "Item");
		bag.AddComponent<MoneyBag>();
		MakePool(pools, "MoneyBag", bag, 10);

		var destroyParticle = Template("DestroyParticle");
		// ParticleSystem.main is a struct that writes through to its particle system. Setting loop
		// on the local copy changes the system, so the particle plays once.
		var destroyMain = destroyParticle.AddComponent<ParticleSystem>().main;
		destroyMain.loop = false;
		MakePool(pools, "DestroyParticle", destroyParticle, 5);

		var fireParticle = Template("FireParticle");
		var fireParticles = fireParticle.AddComponent<FireParticleController>();
		fireParticles.fireParticle = Obj<ParticleSystem>("Fire", fireParticle.transform);
		fireParticles.sparklesParticle = Obj<ParticleSystem>("Sparkles", fireParticle.transform);
		fireParticles.glowParticle = Obj<ParticleSystem>("Glow", fireParticle.transform);
		fireParticles.smokeParticle = Obj<ParticleSystem>("Smoke", fireParticle.transform);
		fireParticles.fireParticleStartSize = 2;
		fireParticles.sparklesParticleStartSize = 0.3f;
		fireParticles.glowParticleStartSize = 3;
		fireParticles.smokeParticleStartSize = 2.5f;
		fireParticles.fireParticleStartColor = new Color(1, 0.5f, 0.1f);
		fireParticles.glowParticleStartColor = new Color(1, 0.8f, 0.3f);
		MakePool(pools, "FireParticle", fireParticle, 6);

		var animal = Template("FireMissionCharacter");
		animal.tag = "Character";
		animal.layer = windowsLayer;
		// The skeleton is built with the animation names that FireMissionCharacter plays, each
		// paired with a number.
		var animalSkeleton = SpineCharacter(animal, Skeleton("AnimalSkeleton", ("AskForHelpIdle_0", 1.2f), ("AskForHelpIdle_1", 1.4f),
			("AskForHelpIdle_2", 1.1f), ("Ladder", 1f), ("dirty_walk", 0.8f), ("Idle", 1.5f), ("Happy2", 1f), ("Happy", 1.2f), ("HappyFire", 1.2f)));
		var animalCharacter = animal.AddComponent<FireMissionCharacter>();
		animalCharacter.animationController = animalSkeleton;
		animalCharacter.colliderRef = Box(animal, new Vector3(1, 2, 1), true, null, new Vector3(0, 1, 0));
		MakePool(pools, "FireMissionCharacter", animal, 8);

		var stolen = Template("UFOStealStuff");
		var stuff = stolen.AddComponent<UFOStealStuff>();
		stuff.spriteRenderer = stolen.AddComponent<SpriteRenderer>();
		stuff.coinSprite = Blank("coinSprite");
		stuff.randomStuffSprites = new[] { Blank("stuff0"), Blank("stuff1") };
		var abducted = Obj("AbductedCharacter", stolen.transform);
		var abductedRandom = abducted.AddComponent<RandomSkeletonAnimation>();
		abductedRandom.skeletonAnimation = SpineCharacter(abducted, Skeleton("AbductedSkeleton", ("fear", 1f)));
		abductedRandom.skins = new[] { "Cat", "Dog" };
		abductedRandom.animations = new[] { "fear" };
		abducted.SetActive(false);
		stuff.characterObject = abductedRandom;
		MakePool(pools, "UFOStealStuff", stolen, 10);

		// The spawner gets whatever ui holds at this point, and this is the only place in this
		// code where ui is read. The 0.3 applies to the 222 road cells.
		spawner.roadsWithCoinsPersent = 0.3f;
		spawner.roadsWithBarrelsPersent = 0.05f;
		spawner.chestsAmount = 5;
		spawner.obstaclesAmount = 3;
		spawner.uiManager = ui;
		spawner.missionsController = missions;
		spawner.navigationController = navigation;
	}

	/// <summary>
	/// Builds one traffic car template and returns it without pooling it, leaving that to the
	/// caller. It is a kinematic body on the Cars layer with a trigger box, a bumper trigger 3
	/// units ahead, and a 6-unit-wide overtake zone. Each call makes a fresh animator controller.
	/// </summary>
	static GameObject TrafficCar(string name)
	{
		var go = Template(name);
		go.tag = "Car";
		go.layer = carsLayer;
		var body = go.AddComponent<Rigidbody>();
		body.isKinematic = true;
		Box(go, new Vector3(1.8f, 1.2f, 3.6f), true, null, new Vector3(0, 0.6f, 0));
		var animator = go.AddComponent<Animator>();
		animator.runtimeAnimatorController = Controller("TrafficCarController", ("frontalBump", 0.6f));
		var autopilot = go.AddComponent<CarAutopilot>();
		autopilot.animator = animator;
		autopilot.movingSpeed = 10;
		// Brakes hard enough to stop behind the player when its bumper meets the player's car.
		autopilot.acceleration = 40;
		autopilot.speedRandomless = 0.2f;
		// The bumper trigger and the autopilot reference each other.
		var bumper = Obj("BumperTrigger", go.transform, new Vector3(0, 0.6f, 3));
		Box(bumper, new Vector3(1.2f, 1, 2), true, "CarBumper");
		var bumperTrigger = bumper.AddComponent<CarBumperTrigger>();
		bumperTrigger.carReference = autopilot;
		autopilot.bumperTriggerRef = bumperTrigger;
		Box(Obj("OvertakeZone", go.transform, new Vector3(0, 0.6f, 0)), new Vector3(6, 1, 1), true, "CarOvertakeColl");
		autopilot.stateRenderer = Mesh(Obj("Body", go.transform), new Vector3(1.8f, 1.5f, 3.6f), new Vector3(0, 0.75f, 0));
		return go;
	}
}
