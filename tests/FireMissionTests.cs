/*
 * Drives the fire mission frame by frame through the simulated player. Each test loads the Game
 * scene and then either starts the mission from its panel and car or calls the
 * FireMissionController steps directly. StartAndReachTheHouse and SaveTheAnimals are the shared
 * path into the hose phase. Aim then turns a world point into the touch that points the hose at
 * it. RunUntil caps each wait at 30 frames a second, so a slow step ends in the test's assertion,
 * not a hang.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// The fire rescue in the Game scene: the mission started from its panel, the burning house reached, the animals tapped
/// down the crane's ladder, then a finger aiming the hose at the windows until the fires are out or the water is gone.
public class FireMissionTests : IDisposable
{
	/// <summary>
	/// xUnit builds one instance per test and disposes it afterwards, so every test ends with
	/// Game.BackToMenu, passed or failed.
	/// </summary>
	public void Dispose() => Game.BackToMenu();

	/// <summary>
	/// A property, so each use reads the instance of the scene loaded by the current test.
	/// </summary>
	static FireMissionController Fire => FireMissionController.instance;

	/// The fire mission started from its start panel; the navigation leads to the burning house, where the car arrives.
	static HouseWithFire StartAndReachTheHouse()
	{
		Game.LoadGameScene();
		UIManager.instance.SelectMissionHolder(MissionType.FireFight, 0);
		Player.Click(GameObject.Find("StartMissionButton"));
		// One frame lets the start take effect before CurrentHouseWithFire is read.
		Player.Frame();
		HouseWithFire house = Fire.CurrentHouseWithFire;
		RoadCoordinates road = house.houseRoad.coordinates;
		Assert.Equal(0, NavigationController.instance.currentMap[road.x, road.y]);
		Transform car = CarController.instance.transform;
		// a barrel met on the way fills the water panel a fifth
		UnityEngine.Object.FindObjectOfType<WaterBarrel>().transform.position = car.position;
		Player.Frame();
		// Compared to 3 decimal places, so 0.2f, which is 0.2000000030 as a double, rounds to 0.2
		// and passes.
		Assert.Equal(0.2f, UIManager.instance.waterGatheringSlider.value, 3);
		car.position = house.houseRoad.transform.position.SetY(0.36f);
		// Two seconds let the arrival switch the camera and turn TouchController off before the
		// checks.
		Player.RunSeconds(2);
		Assert.Equal(CameraMode.FireFight, CameraController.instance.CameraMode);
		Assert.False(TouchController.Active);
		return house;
	}

	/// Every window tapped in turn; an animal's window brings the crane, and the animal walks down to the car.
	static void SaveTheAnimals(HouseWithFire house)
	{
		foreach(FireWindow window in house.windowsList)
		{
			window.SendMessage("OnMouseDown");
			// Waits at most 10 s (300 frames), so the next window is tapped only once the
			// controller waits for a tap again or no animal is left.
			RunUntil(() => Fire.waitingForTap || house.AnimalsAmount == 0, 10);
		}
		Assert.Equal(0, house.AnimalsAmount);
		Assert.True(Fire.hose.IsEnabled);
	}

	/// The finger where the hose, 3 units above it at the hose's depth, lines the camera up with the point.
	static void Aim(Vector3 point)
	{
		Transform camera = Camera.main.transform;
		Vector3 toPoint = point - camera.position;
		// The hose sits 3 units above the finger's point at depth hoseOffset. Scaling toPoint puts
		// the hose on the camera's ray to the point. For example, with the camera level and the
		// point 20 ahead, the hose lands at hoseOffset/20 along that ray, and the finger goes 3
		// below it.
		float scale = (Fire.hoseOffset + 3 * Vector3.Dot(Vector3.up, camera.forward)) / Vector3.Dot(toPoint, camera.forward);
		Player.SetTouch(true, Camera.main.WorldToScreenPoint(camera.position + toPoint * scale + Vector3.down * 3));
		Player.Frame();
	}

	/// <summary>
	/// Uses AllObjects because GameObject.Find skips inactive objects, and this panel is read while
	/// still hidden.
	/// </summary>
	static GameObject FailedWindow() => Player.AllObjects().First(o => o.name == "MissionFailedPanel");

	static void RunUntil(Func<bool> done, float seconds)
	{
		// 10 seconds gives 300 frames. A timeout returns silently, so callers assert afterwards.
		for(int i = 0; i < seconds * 30 && !done(); i++)
			Player.Frame();
	}

	[Fact]
	public void TheAnimalsAreSavedAndTheHosePutsOutEveryFire()
	{
		HouseWithFire house = StartAndReachTheHouse();
		SaveTheAnimals(house);

		var text = Fire.floatingText.text;
		// Re-evaluated on each call. The saved animal is the character whose collider has been
		// enabled.
		Func<FireMissionCharacter> saved = () => UnityEngine.Object.FindObjectsOfType<FireMissionCharacter>().FirstOrDefault(c => c.colliderRef.enabled);
		RunUntil(() => saved() != null, 3);
		Aim(saved().colliderRef.bounds.center);
		RunUntil(() => text.text == "washed!", 1);
		Assert.Equal("washed!", text.text);

		foreach(FireParticleController fire in UnityEngine.Object.FindObjectsOfType<FireParticleController>())
		{
			int fires = house.FiresAmount;
			// Aims at the window nearest each fire and waits up to 7 s (210 frames) for the count
			// to drop.
			Aim(house.windowsList.OrderBy(w => Vector3.Distance(w.transform.position, fire.transform.position)).First().transform.position);
			RunUntil(() => house.FiresAmount < fires, 7);
			Assert.False(fire.gameObject.activeSelf);
		}
		Assert.Equal(0, house.FiresAmount);
		Player.SetTouch(false, Vector2.zero);
		RunUntil(() => UIManager.instance.MissionCompletePanel.gameObject.activeSelf, 20);
		Assert.True(UIManager.instance.MissionCompletePanel.gameObject.activeSelf);
		Assert.True(TouchController.Active);
		Assert.Equal(CameraMode.City, CameraController.instance.CameraMode);
	}

	[Fact]
	public void SprayingPastTheWindowsEmptiesTheTankAndFailsTheMission()
	{
		HouseWithFire house = StartAndReachTheHouse();
		SaveTheAnimals(house);
		int fires = house.FiresAmount;
		GameObject failed = FailedWindow(), warning = UIManager.instance.outOfWaterObject;
		bool warned = false;

		// The touch is held up to 40 s (1200 frames). The warning is sampled every frame, because
		// it may show only briefly before the failed panel.
		Player.SetTouch(true, new Vector2(540, 1800));
		for(int i = 0; i < 30 * 40 && !failed.activeSelf; i++)
		{
			Player.Frame();
			warned |= warning.activeSelf;
		}
		Assert.True(warned);
		Assert.True(failed.activeSelf);
		Assert.Equal(fires, house.FiresAmount);
		Assert.False(Fire.hose.IsEnabled);
		Assert.Equal(CameraMode.City, CameraController.instance.CameraMode);

		Player.SetTouch(false, Vector2.zero);
		Player.Frame();
		Player.Click(GameObject.Find("ConfirmMissionFailedButton"));
		Assert.True(TouchController.Active);
		Assert.Equal(MissionType.None, MissionsController.CurrentMission);
	}

	[Fact]
	public void TheHoseFollowsTheFingerAndStaysOnScreenOnEitherSideOfTheHouse()
	{
		Game.LoadGameScene();
		var sides = new HashSet<bool>();
		// One round per house, skipping the drive and the animals. The sides set must end up with
		// both values, so the camera has to stand on each side of some house.
		for(int i = 0; i < Fire.housesWithFire.Count; i++)
		{
			Fire.InitHouseWithFire();
			Fire.StartFireExtinguishing();
			Fire.OnAllAnimalsSavedHandler();
			Transform hose = Fire.hose.transform;
			sides.Add(Camera.main.transform.position.x > Fire.CurrentHouseWithFire.transform.position.x);

			Player.SetTouch(true, new Vector2(540, 960));
			Player.RunFrames(2);
			Vector3 finger = Camera.main.ScreenToWorldPoint(new Vector3(540, 960, Fire.hoseOffset));
			Assert.True(Vector3.Distance(finger + Vector3.up * 3, hose.position) < 0.01f, "hose at " + hose.position + ", finger at " + finger);
			// A touch far up at y 1920 must still keep the hose inside the viewport.
			Player.SetTouch(true, new Vector2(540, 1920));
			Player.Frame();
			Vector3 top = Camera.main.WorldToViewportPoint(hose.position);
			Assert.InRange(top.y, 0.8f, 0.95f);
			Assert.InRange(top.z, 9f, 11f);

			Player.SetTouch(false, Vector2.zero);
			// Running out of water ends the round, so its failed panel can be confirmed before the
			// next house.
			Fire.OnWaterEnd();
			RunUntil(() => FailedWindow().activeSelf, 3);
			Player.Click(GameObject.Find("ConfirmMissionFailedButton"));
		}
		Assert.Equal(2, sides.Count);
	}

	[Fact]
	public void AnEmptyWindowHoldsNoAnimal()
	{
		Game.LoadGameScene();
		Fire.InitHouseWithFire();
		int animals = UnityEngine.Object.FindObjectsOfType<FireMissionCharacter>().Length;
		// An unchanged character count shows that an Empty window creates no animal.
		Fire.CurrentHouseWithFire.windowsList[0].Init(FireWindow.WindowType.Empty);
		Assert.Equal(animals, UnityEngine.Object.FindObjectsOfType<FireMissionCharacter>().Length);
	}
}
