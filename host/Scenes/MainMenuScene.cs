/*
 * Build assembles the menu in one pass. It makes an overlay canvas and a MainMenuController, then
 * builds each part under the canvas with SceneUI.UI. The controller receives the parts it needs
 * through Inspector.Set by field name, or by direct assignment. Speaker, Button and SpherePrefab
 * build the pieces, and SpherePrefab keeps its one sphere in a static field. The notification
 * builder and the hidden corner come last.
 */
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.Localization;
using OBTAVEL.SceneManagement;
using Platformer.UI;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static SceneUI;

// The MainMenu scene: the menu canvas with its three speakers, drifting clouds, quality slider, Play
// button, developer toggle with the two reset buttons, the quit dialogue on Esc, the
// update button, and the "Sphere" pool.
static class MainMenuScene
{
	/// <summary>
	/// Set on the first SpherePrefab call and kept for the rest of the program's run.
	/// </summary>
	static GameObject spherePrefab;

	public static void Build()
	{
		var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
		canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		var menu = new GameObject("MainMenuController").AddComponent<MainMenuController>();

		var persons = new List<MenuSpeakerPerson>
		{
			Speaker(canvas, "TaxiDriver", MenuSpeakerPerson.MenuPersonType.TaxiDriver, new Vector2(-300, -500)),
			Speaker(canvas, "Policeman", MenuSpeakerPerson.MenuPersonType.Policeman, new Vector2(0, -500)),
			Speaker(canvas, "Fireman", MenuSpeakerPerson.MenuPersonType.Fireman, new Vector2(300, -500)),
		};
		Inspector.Set(menu, "_menuPersons", persons);

		// Each pass places a cloud at (-400 + 400i, 700 - 120i): Cloud1 at (-400, 700) with speed
		// 15, Cloud2 at (0, 580) with 25, Cloud3 at (400, 460) with 40, all moving between -700
		// and 700.
		var clouds = new List<RepeatableMove>();
		float[] speeds = { 15, 25, 40 };
		for (int i = 0; i < speeds.Length; i++)
		{
			var cloud = UI(canvas, "Cloud" + (i + 1), new Vector2(-400 + 400 * i, 700 - 120 * i), new Vector2(300, 150));
			cloud.AddComponent<Image>();
			var move = cloud.AddComponent<RepeatableMove>();
			move.speed = speeds[i];
			move.leftBound = -700;
			move.rightBound = 700;
			clouds.Add(move);
		}
		Inspector.Set(menu, "_clouds", clouds);

		var sliderObject = UI(canvas, "GraphicsQualitySlider", new Vector2(0, 200), new Vector2(400, 60));
		var slider = sliderObject.AddComponent<Slider>();
		slider.minValue = 0;
		slider.maxValue = 2;
		slider.wholeNumbers = true;
		Inspector.Set(menu, "_graphicsQualitySlider", sliderObject.AddComponent<UISettingsSlider>());

		var play = Button(canvas, "PlayButton", "Play", new Vector2(0, 0), "play");
		// The change to Scenes.Game comes from GoToSceneButton on the same object, not from a
		// listener added here.
		play.gameObject.AddComponent<GoToSceneButton>().target = Scenes.Game;
		Inspector.Set(menu, "_playButton", play);

		var toggle = UI(canvas, "TestModeToggle", new Vector2(-400, 850), new Vector2(80, 80));
		toggle.AddComponent<Image>();
		// These two fields are assigned directly, the rest through Inspector.Set.
		menu._testModeToogle = toggle.AddComponent<Toggle>();
		menu.devText = UI(canvas, "DevText", new Vector2(0, 850), new Vector2(600, 80)).AddComponent<Text>();

		var resetCoins = Button(canvas, "ResetCoinsButton", "Reset coins", new Vector2(-200, 750), "reset_coins");
		resetCoins.onClick.AddListener(menu.ResetCoinsButton);
		// Both reset buttons start inactive, and the controller is handed their GameObjects, not
		// the Button components.
		resetCoins.gameObject.SetActive(false);
		Inspector.Set(menu, "_resetCoinsButton", resetCoins.gameObject);
		var resetTutorial = Button(canvas, "ResetTutorialButton", "Reset tutorial", new Vector2(200, 750), "reset_tutorial");
		resetTutorial.onClick.AddListener(menu.ResetTutorialButton);
		resetTutorial.gameObject.SetActive(false);
		Inspector.Set(menu, "_resetTutorialButton", resetTutorial.gameObject);

		LanguageUI.Add(canvas, new Vector2(440, 850));
		new GameObject("QuitMenu").AddComponent<QuitMenu>();
		var update = UI(canvas, "UpdateAppButton", new Vector2(400, 850), new Vector2(120, 120));
		update.AddComponent<Image>();
		update.AddComponent<UpdateAppButton>();

		var pool = new GameObject("SpherePool").AddComponent<Pool>();
		pool.poolName = "Sphere";
		pool.prefab = SpherePrefab();
		pool.amount = 3;
		pool.canGrow = true;

		AddNotificationBuilder();
		// Added last, so the hidden corner is the canvas's final child, drawn above the rest and
		// first to catch a tap in its area.
		AddHiddenInformation(canvas);
	}

	/// <summary>
	/// The hidden information window's corner (top right): 8 taps within 8 s ask for its password.
	/// </summary>
	static void AddHiddenInformation(GameObject canvas)
	{
		// With both anchors at the top right (1, 1), the default centre pivot and a 100 by 100
		// size, the position (-50, -50) puts the square's edges exactly on the canvas's top and
		// right edges.
		var corner = UI(canvas, "HiddenInformation", new Vector2(-50, -50), new Vector2(100, 100));
		((RectTransform)corner.transform).anchorMin = ((RectTransform)corner.transform).anchorMax = Vector2.one;
		// A fully transparent Image still takes raycasts, so the corner catches taps while staying
		// invisible.
		corner.AddComponent<Image>().color = Color.clear;
		corner.AddComponent<HiddenInformation>();
	}

	/// <summary>
	/// The daily reminder: scheduled once per install, at 10:00 from the next midnight on.
	/// </summary>
	static void AddNotificationBuilder()
	{
		var builder = new GameObject("NotificationBuilder").AddComponent<NotificationBuilder>();
		builder.prefsIndicatorName = "DailyNotificationScheduled";
		// RepeatDays(1) makes the reminder repeat every day, and targetTime is set by field name
		// on that builder before it is stored in info.
		builder.info = Inspector.Set(new NativeNotifications.Builder("", "").RepeatDays(1), "targetTime", 600L);
		builder.localizedText = new[]
		{
			new NotificationBuilder.LocalizedNotify { lang = Languages.Language.en, title = "Time to drive!", message = "Taxi, police and fire trucks are waiting for you!" },
			new NotificationBuilder.LocalizedNotify { lang = Languages.Language.Russian, title = "Городские машины", message = "Такси, полиция и пожарные ждут тебя!" },
		};
	}

	static MenuSpeakerPerson Speaker(GameObject canvas, string name, MenuSpeakerPerson.MenuPersonType type, Vector2 position)
	{
		var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		data.name = name + "_SkeletonData";
		// The four animations are added straight to the skeleton data's animation list, with their
		// durations in seconds.
		var animations = data.GetSkeletonData(true).animations;
		animations.Add(new Spine.Animation("idle_1", 2.0f));
		animations.Add(new Spine.Animation("idle_2", 3.5f));
		animations.Add(new Spine.Animation("idle_3", 1.5f));
		animations.Add(new Spine.Animation("talk", 0.8f));

		var person = UI(canvas, name, position, new Vector2(250, 400));
		var skeleton = person.AddComponent<SkeletonGraphic>();
		skeleton.skeletonDataAsset = data;
		var speaker = person.AddComponent<MenuSpeakerPerson>();
		Inspector.Set(speaker, "_personType", type);
		Inspector.Set(speaker, "_skeletonGraphic", skeleton);
		// These names must match the animations added above. Renaming one side without the other
		// leaves the speaker naming an animation the data lacks.
		Inspector.Set(speaker, "_idleAnimations", new[] { "idle_1", "idle_2", "idle_3" });
		Inspector.Set(speaker, "_talkAnimation", "talk");
		return speaker;
	}

	static Button Button(GameObject canvas, string name, string label, Vector2 position, string key)
	{
		var button = UI(canvas, name, position, new Vector2(300, 100));
		button.AddComponent<Image>();
		var text = UI(button, name + "Label", Vector2.zero, new Vector2(300, 100)).AddComponent<Text>();
		text.text = label;
		// label is the text set here, and key is stored beside it on LanguageTextKey.
		text.gameObject.AddComponent<LanguageTextKey>().text_key = key;
		return button.AddComponent<Button>();
	}

	/// <summary>
	/// The sphere prefab, made once and registered as a resource.
	/// </summary>
	static GameObject SpherePrefab()
	{
		// The null check makes the prefab and its "Prefabs/Sphere" registration happen once,
		// however many times Build runs.
		if (spherePrefab == null)
		{
			spherePrefab = new GameObject("Sphere");
			Resources.Register("Prefabs/Sphere", spherePrefab);
		}
		return spherePrefab;
	}
}
