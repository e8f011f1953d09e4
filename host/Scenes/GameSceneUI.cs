/*
 * Builds the canvas and every on-screen element: it creates UIManager and wires it and the other
 * UI controllers to their images, texts, buttons and blank sprites. Canvas is the entry point. It
 * needs car and coinsManager, builds the coins panel, then calls the section builders in a fixed
 * order before making the UI pools. MissionButtons must come before Tutorial, which parents a
 * helper under the indicators panel, and Panels must come before the pools, whose water and bag
 * items aim at targets it creates. Panels also creates policeCutscene and floatingText, which the
 * mission code uses.
 */
using System.Collections.Generic;
using Game.UI;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static SceneUI;

// The Game scene's canvas (1080x1920 pixels, positions from its centre): coins panel, mission buttons, speedometer,
// joystick, pause, start-mission, purchase, complete and failed panels, timer, water and money-bag panels, fader,
// tutorial panel, police cutscene, floating text, the UI pools and the developer's sound-test panel.
static partial class GameScene
{
	/// <summary>
	/// Root of all UI, set by Canvas and used as the parent by the builders here and by Managers.
	/// </summary>
	static Transform canvas;
	/// <summary>
	/// Kept so that Managers can hand it to the coins manager.
	/// </summary>
	static CoinsPanel coinsPanel;

	static void Canvas()
	{
		// Made with RectTransform and Canvas together; overlay mode draws it over the camera's
		// view.
		var root = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
		root.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		canvas = root.transform;
		// Needs car and coinsManager to exist already.
		ui = Obj<UIManager>("UIManager");
		ui.coinsManager = coinsManager;
		ui.carControllerTransform = car.transform;

		// coins
		coinsPanel = UI(canvas, "CoinsPanel", new Vector2(380, 880), new Vector2(280, 100)).AddComponent<CoinsPanel>();
		// Icon on the left and count on the right, in a panel near the top-right corner; the count
		// starts at 0.
		coinsPanel.CoinsImage = ImageUI(coinsPanel.transform, "CoinsImage", new Vector2(-90, 0), new Vector2(80, 80));
		coinsPanel.coinsText = TextUI(coinsPanel.transform, "CoinsText", new Vector2(40, 0), new Vector2(180, 80), "0");
		Set(ui, "_coinsPanel", coinsPanel);

		// Order matters: Tutorial uses the panel MissionButtons makes, and the pools below use
		// targets Panels creates.
		MissionButtons();
		Speedometer();
		Joystick();
		Panels();
		Tutorial();

		// UI pools
		var coinsHolder = UI(canvas, "CoinsHolder", new Vector2(0, 200), new Vector2(800, 800));
		// The coin item is a hidden template; the RectTransform added to it replaces its
		// Transform, which the cast below depends on.
		var coinUI = Template("CoinUI");
		coinUI.AddComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
		var coinScript = coinUI.AddComponent<CoinUI>();
		coinScript.coinImageRef = coinUI.AddComponent<Image>();
		coinScript.coinImageRef.sprite = Blank("CoinUI");
		coinScript.buttonRef = coinUI.AddComponent<Button>();
		// Tapping any pooled coin calls the static CoinsManager.OnScreenCoinTaped.
		coinScript.buttonRef.onClick.AddListener(CoinsManager.OnScreenCoinTaped);
		coinScript.rectTransform = (RectTransform)coinUI.transform;
		var coinsUIPool = coinsHolder.AddComponent<Pool>();
		coinsUIPool.poolName = "CoinsUI";
		coinsUIPool.prefab = coinUI;
		// Thirty coins are pooled under CoinsHolder, 200 above the centre.
		coinsUIPool.amount = 30;
		coinsManager.coinsHolderTransform = (RectTransform)coinsHolder.transform;

		var waterDrop = Template("WaterDropUI");
		waterDrop.AddComponent<RectTransform>();
		waterDrop.AddComponent<Image>().sprite = Blank("WaterDropUI");
		// Drops fly to the water panel and bags to the picked-bags icon, both created in Panels.
		waterDrop.AddComponent<UIPickedItem>().target = (RectTransform)ui.waterGatheringPanel.transform;
		// The pool objects also get a RectTransform, as they sit under the canvas.
		MakePool(canvas, "WaterDropUI", waterDrop, 5).gameObject.AddComponent<RectTransform>();
		var bagUI = Template("MoneyBagUI");
		bagUI.AddComponent<RectTransform>();
		bagUI.AddComponent<Image>().sprite = Blank("MoneyBagUI");
		bagUI.AddComponent<UIPickedItem>().target = ui.pickedBagsTarget;
		MakePool(canvas, "MoneyBagUI", bagUI, 5).gameObject.AddComponent<RectTransform>();
	}

	static void MissionButtons()
	{
		// The indicators panel sits on the left near the top, its timer text above the buttons
		// panel.
		ui.missionsIndicatorsPanel = UI(canvas, "MissionsIndicatorsPanel", new Vector2(-380, 500), new Vector2(300, 800));
		ui.missionsIndicatorsTimerText = TextUI(ui.missionsIndicatorsPanel.transform, "MissionsIndicatorsTimerText", new Vector2(0, 380), new Vector2(300, 60));
		ui.missionsButtonsPanel = (RectTransform)UI(ui.missionsIndicatorsPanel.transform, "MissionsButtonsPanel", Vector2.zero, new Vector2(300, 700)).transform;
		// Buttons 220 tall placed 240 apart leave 20 between them, with police on top and fire at
		// the bottom; the list keeps that order.
		var panels = new List<CarPanel>
		{
			MissionButton("PoliceMissionButton", MissionType.Police, 240),
			MissionButton("TaxiMissionButton", MissionType.Taxi, 0),
			MissionButton("FireMissionButton", MissionType.FireFight, -240),
		};
		Set(ui, "_missionsPanelsList", panels);
	}

	static CarPanel MissionButton(string name, MissionType type, float y)
	{
		// Background sprites add "Background" to the button's name, e.g.
		// TaxiMissionButtonBackground.
		var background = ImageUI(ui.missionsButtonsPanel, name, new Vector2(0, y), new Vector2(220, 220), name + "Background");
		var panel = background.gameObject.AddComponent<CarPanel>();
		Set(panel, "_missionType", type);
		Set(panel, "_panelBackground", background);
		var priceImage = ImageUI(background.transform, "PriceImage", new Vector2(0, -80), new Vector2(160, 60));
		Set(panel, "_missionPriceImage", priceImage);
		Set(panel, "_priceText", TextUI(priceImage.transform, "PriceText", Vector2.zero, new Vector2(160, 60)));
		Set(panel, "_missionAvaliableTimerText", TextUI(background.transform, "Timer", new Vector2(0, 80), new Vector2(160, 50)));
		// Sprites take the mission type's name, so MissionType.Taxi gives TaxiDefault and
		// TaxiAvailable.
		Set(panel, "_defaultMissionImage", ImageUI(background.transform, "DefaultImage", Vector2.zero, new Vector2(160, 160), type + "Default").gameObject);
		Set(panel, "_avaliableMissionImage", ImageUI(background.transform, "AvailableImage", Vector2.zero, new Vector2(160, 160), type + "Available").gameObject);
		Set(panel, "_disabledCover", ImageUI(background.transform, "DisabledCover", Vector2.zero, new Vector2(220, 220)).gameObject);
		Set(panel, "_avaliableMissionPanelSprite", Blank("AvailablePanel"));
		Set(panel, "_enoughMoneyPanelSprite", Blank("EnoughMoneyPanel"));
		Set(panel, "_notEnoughMoneyPanelSprite", Blank("NotEnoughMoneyPanel"));
		Set(panel, "_enoughMoneyPriceSprite", Blank("EnoughMoneyPrice"));
		Set(panel, "_notEnoughMoneyPriceSprite", Blank("NotEnoughMoneyPrice"));
		// Every mission costs 200.
		Set(panel, "price", 200);
		var button = background.gameObject.AddComponent<Button>();
		button.targetGraphic = background;
		// The background is both the button and its highlight graphic.
		button.onClick.AddListener(panel.OnPressed);
		return panel;
	}

	static void Speedometer()
	{
		// Bottom right; the sprite named TaxiSpeedometer becomes the taxi backdrop below.
		ui.speedometerBackImage = ImageUI(canvas, "Speedometer", new Vector2(380, -780), new Vector2(260, 260), "TaxiSpeedometer");
		var back = ui.speedometerBackImage.transform;
		ui.arrow1Object = ImageUI(back, "Arrow1", Vector2.zero, new Vector2(20, 110));
		ui.arrow2Object = ImageUI(back, "Arrow2", Vector2.zero, new Vector2(20, 110));
		ui.arrow3Object = ImageUI(back, "Arrow3", Vector2.zero, new Vector2(20, 110));
		ui.glass1Object = ImageUI(back, "Glass1", Vector2.zero, new Vector2(260, 260));
		ui.glass2Object = ImageUI(back, "Glass2", Vector2.zero, new Vector2(260, 260));
		ui.glass3Object = ImageUI(back, "Glass3", Vector2.zero, new Vector2(260, 260));
		// Only the first arrow and glass show at the start, and speedometerArrow is the first
		// arrow's rect.
		ui.arrow2Object.gameObject.SetActive(false);
		ui.arrow3Object.gameObject.SetActive(false);
		ui.glass2Object.gameObject.SetActive(false);
		ui.glass3Object.gameObject.SetActive(false);
		ui.speedometerArrow = ui.arrow1Object.rectTransform;
		ui.taxiSpeedometerBackSprite = ui.speedometerBackImage.sprite;
		ui.policeSpeedometerBackSprite = Blank("PoliceSpeedometer");
		ui.firefightSpeedometerBackSprite = Blank("FireSpeedometer");
	}

	static void Joystick()
	{
		touch = Obj<TouchController>("TouchController");
		touch.carController = car;
		touch.uiManager = ui;
		touch.canvasRef = canvas.GetComponent<Canvas>();
		// Border 500 below the centre with the handle inside it, hidden at the start.
		touch.joystickBorder = ImageUI(canvas, "JoystickBorder", new Vector2(0, -500), new Vector2(300, 300));
		touch.joystickHandle = ImageUI(touch.joystickBorder.transform, "JoystickHandle", Vector2.zero, new Vector2(120, 120));
		touch.joystickBorder.gameObject.SetActive(false);
		// The car keeps a reference back to the same controller.
		car.touchController = touch;
	}

	static void Panels()
	{
		// pause: the PausePanel shows UIManager's panel while the game is paused (Esc, PauseButton); its blocker resumes
		ButtonUI(canvas, "PauseButton", new Vector2(440, 700), ui.PauseButton);
		// The pause menu covers the whole canvas; its panel is also UIManager's pause panel, which
		// must exist before Settings adds to it.
		var pauseMenu = UI(canvas, "PauseMenu", Vector2.zero, new Vector2(1080, 1920)).AddComponent<OBTAVEL.PausePanel>();
		pauseMenu.blocker = ImageUI(pauseMenu.transform, "PauseBlocker", Vector2.zero, new Vector2(1080, 1920)).gameObject;
		ui.pausePanel = UI(pauseMenu.transform, "PausePanel", Vector2.zero, new Vector2(1080, 1920));
		pauseMenu.pannel = (RectTransform)ui.pausePanel.transform;
		ImageUI(ui.pausePanel.transform, "PauseBackground", Vector2.zero, new Vector2(1080, 1920));
		// Resume, Menu and Reload step down 200 apart from 200 above the centre, and Settings adds
		// a fourth at -400.
		ButtonUI(ui.pausePanel.transform, "ResumeButton", new Vector2(0, 200), ui.ResumeButton, "Resume");
		ButtonUI(ui.pausePanel.transform, "MenuButton", new Vector2(0, 0), ui.MenuButton, "Menu");
		ButtonUI(ui.pausePanel.transform, "ReloadButton", new Vector2(0, -200), ui.ReloadButton, "Reload");
		Settings();

		// start mission
		ui.startMissionPanel = UI(canvas, "StartMissionPanel", Vector2.zero, new Vector2(900, 1100));
		ImageUI(ui.startMissionPanel.transform, "StartMissionBackground", Vector2.zero, new Vector2(900, 1100));
		ui.startMissionImage = ImageUI(ui.startMissionPanel.transform, "StartMissionImage", new Vector2(0, 200), new Vector2(500, 400));
		// The free and paid start buttons share the spot (0, -250); the paid one shows a price
		// text instead of a label.
		ui.startButton = ButtonUI(ui.startMissionPanel.transform, "StartMissionButton", new Vector2(0, -250), ui.StartMissionButton, "Start").gameObject;
		ui.startByCoinsButton = ButtonUI(ui.startMissionPanel.transform, "StartMissionByCoinsButton", new Vector2(0, -250), ui.StartMissionByCoinsButton).gameObject;
		ui.startByCoinsPriceText = TextUI(ui.startByCoinsButton.transform, "StartByCoinsPriceText", Vector2.zero, new Vector2(200, 80));
		// Top-right close button: in a 900 by 1100 panel, 380 and 480 are 70 in from the edges.
		ButtonUI(ui.startMissionPanel.transform, "CloseStartMissionPanelButton", new Vector2(380, 480), ui.CloseStartMissionPanelButton, "X");
		ui.startMissionPanel.SetActive(false);
		ui.taxiMissionSprite = Blank("TaxiMission");
		ui.policeMissionSprite = Blank("PoliceMission");
		ui.fireFightMissionSprite = Blank("FireFightMission");

		var purchase = UI(canvas, "PurchasePanel", Vector2.zero, new Vector2(900, 1100)).AddComponent<PurchasePanel>();
		ImageUI(purchase.transform, "PurchaseBackground", Vector2.zero, new Vector2(900, 1100));
		ButtonUI(purchase.transform, "PurchaseCloseButton", new Vector2(380, 480), purchase.CloseButton, "X");
		// This panel sells the coins product.
		Set(purchase, "_product", OBTAVEL.IAP.Products.SKU_COINS);
		Set(purchase, "_productText", TextUI(purchase.transform, "PurchaseProductText", new Vector2(0, 200), new Vector2(600, 120)));
		ButtonUI(purchase.transform, "PurchaseBuyButton", new Vector2(0, -250), purchase.BuyButton, "Buy");
		purchase.gameObject.SetActive(false);
		Set(ui, "_purchsePanel", purchase);

		// mission complete
		var complete = UI(canvas, "MissionCompletePanel", Vector2.zero, new Vector2(1080, 1920)).AddComponent<MissionCompletePanel>();
		var completePanel = UI(complete.transform, "CompletePanel", Vector2.zero, new Vector2(900, 1100));
		Set(complete, "_panel", (RectTransform)completePanel.transform);
		Set(complete, "_mainShining", ImageUI(completePanel.transform, "MainShining", new Vector2(0, 200), new Vector2(700, 700)).rectTransform);
		Set(complete, "_missionCompleteImage", ImageUI(completePanel.transform, "MissionCompleteImage", new Vector2(0, 200), new Vector2(500, 400)));
		Set(complete, "_missionText", ImageUI(completePanel.transform, "MissionText", new Vector2(0, -150), new Vector2(600, 120)));
		// Two sprite sets, Picture and Text, one sprite per mission kind.
		Set(complete, "_missionsImages", ImagesSet("Picture"));
		Set(complete, "_missionsText", ImagesSet("Text"));
		ButtonUI(completePanel.transform, "MissionCompleteCloseButton", new Vector2(0, -400), complete.HidePanel, "OK");
		complete.gameObject.SetActive(false);
		Set(ui, "_missionCompletePanel", complete);

		// mission failed
		var failed = UI(canvas, "MissionFailedPanel", Vector2.zero, new Vector2(1080, 1920));
		Set(ui, "missionFailedPanel", failed);
		// The fader is a full-screen button, and the confirm button below gets no listener here.
		var fader = ImageUI(failed.transform, "FailedMissionFader", Vector2.zero, new Vector2(1080, 1920)).gameObject.AddComponent<Button>();
		Set(ui, "failedMissionPanelFader", fader);
		Set(ui, "failedMissionImage", ImageUI(failed.transform, "FailedMissionImage", new Vector2(0, 200), new Vector2(600, 500)));
		Set(ui, "policeMissionFailedSprite", Blank("PoliceMissionFailed"));
		Set(ui, "taxiMissionFailedSprite", Blank("TaxiMissionFailed"));
		Set(ui, "firerscueMissionFailedSprite", Blank("FireMissionFailed"));
		Set(ui, "confirmMissionFailedButton", ButtonUI(failed.transform, "ConfirmMissionFailedButton", new Vector2(0, -300), null, "OK"));

		// timer, water, money bags
		var timer = ImageUI(canvas, "TimerPanel", new Vector2(-187, -390), new Vector2(300, 120));
		// Left of centre in the lower half, hidden at the start, with sprites for the criminals'
		// car and the taxi.
		Set(ui, "timerPanel", timer.gameObject);
		Set(ui, "timerPanelImage", timer);
		Set(ui, "timerText", TextUI(timer.transform, "TimerText", Vector2.zero, new Vector2(200, 100)));
		Set(ui, "criminalCarTimerSprite", Blank("CriminalCarTimer"));
		Set(ui, "taxiMissionTimerSprite", Blank("TaxiMissionTimer"));
		timer.gameObject.SetActive(false);

		// The water and money-bag panels share the spot 780 above the centre.
		ui.waterGatheringPanel = UI(canvas, "WaterGatheringPanel", new Vector2(0, 780), new Vector2(500, 100));
		ui.waterDropImage = ImageUI(ui.waterGatheringPanel.transform, "WaterDropImage", new Vector2(-220, 0), new Vector2(80, 80));
		ui.waterGatheringSlider = UI(ui.waterGatheringPanel.transform, "WaterGatheringSlider", new Vector2(40, 0), new Vector2(400, 50)).AddComponent<Slider>();
		ui.outOfWaterObject = ImageUI(ui.waterGatheringPanel.transform, "OutOfWater", new Vector2(0, -100), new Vector2(400, 80)).gameObject;
		ui.outOfWaterObject.SetActive(false);

		ui.moneyBagsGatheringPanel = UI(canvas, "MoneyBagsGatheringPanel", new Vector2(0, 780), new Vector2(400, 100));
		ui.pickedBagsTarget = ImageUI(ui.moneyBagsGatheringPanel.transform, "PickedBagsTarget", new Vector2(-140, 0), new Vector2(80, 80)).rectTransform;
		ui.moneyGatheringText = TextUI(ui.moneyBagsGatheringPanel.transform, "MoneyGatheringText", new Vector2(60, 0), new Vector2(240, 80));

		ui.missionsAmountText = TextUI(canvas, "MissionsAmountText", new Vector2(-380, 880), new Vector2(200, 80));
		ui.notificationImageTransform = ImageUI(canvas, "NotificationImage", new Vector2(0, 600), new Vector2(500, 150)).transform;
		ui.notificationImageTransform.gameObject.SetActive(false);

		var screenFader = ImageUI(canvas, "Fader", Vector2.zero, new Vector2(1080, 1920));
		// The fader starts as fully transparent black and hidden.
		screenFader.color = new Color(0, 0, 0, 0);
		screenFader.gameObject.SetActive(false);
		Set(ui, "_fader", screenFader);

		// police cutscene pictures
		policeCutscene = Obj<PoliceCutsceneController>("PoliceCutsceneController");
		// Each police case has a start sprite and a caught sprite.
		policeCutscene.cutscenePanel = UI(canvas, "PoliceCutscenePanel", Vector2.zero, new Vector2(1080, 1920));
		policeCutscene.cutsceneImage = ImageUI(policeCutscene.cutscenePanel.transform, "PoliceCutsceneImage", Vector2.zero, new Vector2(900, 700));
		policeCutscene.cutscenePanel.SetActive(false);
		policeCutscene.carStealingSprite = Blank("CarStealing");
		policeCutscene.criminalsCatchSprite = Blank("CriminalsCatch");
		policeCutscene.moneyGatheringSprite = Blank("MoneyGathering");
		policeCutscene.carStealingFinishSprite = Blank("CarStealingCaught");
		policeCutscene.criminalsCatchFinishSprite = Blank("CriminalsCaught");
		policeCutscene.moneyGatheringFinishSprite = Blank("MoneyGatheringCaught");

		var floating = TextUI(canvas, "FloatingText", Vector2.zero, new Vector2(400, 100)).gameObject.AddComponent<FloatingText>();
		// FloatingText drives the Text on its own object.
		floating.text = floating.GetComponent<Text>();
		floating.gameObject.SetActive(false);
		floatingText = floating;
	}

	/// <summary>
	/// Set by Panels and read by Fire.
	/// </summary>
	static FloatingText floatingText;

	/// In the pause panel: the SettingsButton opens the SettingsPanel holding the QualitySettingsMenu (its blocker closes it).
	static void Settings()
	{
		var settings = UI(ui.pausePanel.transform, "SettingsPanel", Vector2.zero, new Vector2(1080, 1920)).AddComponent<OBTAVEL.SettingsPanel>();
		ButtonUI(ui.pausePanel.transform, "SettingsButton", new Vector2(0, -400), settings.TogglePannel, "Settings");
		settings.blocker = ImageUI(settings.transform, "SettingsBlocker", Vector2.zero, new Vector2(1080, 1920)).gameObject;
		settings.pannel = ImageUI(settings.transform, "SettingsPannel", Vector2.zero, new Vector2(800, 500)).rectTransform;
		// The quality menu holds a level name, a progress bar and minus and plus buttons 280 to
		// either side.
		var quality = UI(settings.pannel, "QualitySettingsMenu", Vector2.zero, new Vector2(700, 300)).AddComponent<OBTAVEL.QualitySettingsMenu>();
		quality.levelName = TextUI(quality.transform, "LevelName", new Vector2(0, 80), new Vector2(400, 80));
		var progress = ImageUI(quality.transform, "LevelProgress", new Vector2(0, -40), new Vector2(400, 40));
		// With zero size the fill's extent comes from its anchors alone, and anchorMin is pinned
		// to the bar's lower-left corner.
		quality.fillProgress = ImageUI(progress.transform, "FillProgress", Vector2.zero, Vector2.zero).rectTransform;
		quality.fillProgress.anchorMin = Vector2.zero;
		quality.decreaseLevel = ImageUI(quality.transform, "DecreaseLevel", new Vector2(-280, -40), new Vector2(100, 100)).gameObject.AddComponent<OBTAVEL.PointerClickHandler>();
		TextUI(quality.decreaseLevel.transform, "DecreaseLevelLabel", Vector2.zero, new Vector2(100, 100), "-");
		quality.increaseLevel = ImageUI(quality.transform, "IncreaseLevel", new Vector2(280, -40), new Vector2(100, 100)).gameObject.AddComponent<OBTAVEL.PointerClickHandler>();
		TextUI(quality.increaseLevel.transform, "IncreaseLevelLabel", Vector2.zero, new Vector2(100, 100), "+");
		// The blocker and the inner panel both start hidden.
		settings.blocker.SetActive(false);
		settings.pannel.gameObject.SetActive(false);
	}

	static MissionsImagesSet ImagesSet(string kind)
	{
		// Sprite names join mission and kind, so ImagesSet("Text") gives TutorialText, TaxiText,
		// PoliceText and FireRescueText.
		var set = new MissionsImagesSet();
		Set(set, "_tutorialMission", Blank("Tutorial" + kind));
		Set(set, "_taxiMission", Blank("Taxi" + kind));
		Set(set, "_policeMission", Blank("Police" + kind));
		Set(set, "_firerescueMission", Blank("FireRescue" + kind));
		return set;
	}

	static void Tutorial()
	{
		var tutorial = Obj<TutorialController>("TutorialController");
		tutorial.tutorialPanel = UI(canvas, "TutorialPanel", Vector2.zero, new Vector2(1080, 1920));
		var panel = tutorial.tutorialPanel.transform;
		tutorial.stateSlider = UI(panel, "TutorialStateSlider", new Vector2(0, 650), new Vector2(600, 60)).AddComponent<Slider>();
		tutorial.tipText = TextUI(panel, "TutorialTipText", new Vector2(0, 560), new Vector2(800, 80));
		tutorial.joystickObject = ImageUI(panel, "TutorialJoystick", new Vector2(0, -500), new Vector2(300, 300)).gameObject;
		// The finger is a UI Spine graphic with a tap and a tap-idle animation.
		var finger = UI(panel, "TutorialFinger", new Vector2(25, 25), new Vector2(150, 200)).AddComponent<SkeletonGraphic>();
		finger.skeletonDataAsset = Skeleton("FingerSkeleton", ("Tap_Down", 0.8f), ("Tap_Down_Idle", 1f));
		tutorial.fingerSkeleton = finger;
		// Needs the indicators panel from MissionButtons.
		var helperPosition = UI(ui.missionsIndicatorsPanel.transform, "ChosingMissionHelperPosition", new Vector2(100, 240), new Vector2(50, 50));
		Set(tutorial, "chosingMissionHelperPosition", (RectTransform)helperPosition.transform);
		tutorial.turnHelperCar = Obj("TurnHelperCar");
		// Helper car bounds are 1.8 wide, 1.5 tall and 3.6 long and rest on its origin.
		Mesh(tutorial.turnHelperCar, new Vector3(1.8f, 1.5f, 3.6f), new Vector3(0, 0.75f, 0));
		tutorial.turnHelperCar.SetActive(false);
		Set(tutorial, "tapTutorialSpeed", 1f);
		Set(tutorial, "axcelerationSpeed", 1f);
		// Two tutorial turns and three tutorial coins.
		Set(tutorial, "countOfTutorialTurns", 2);
		Set(tutorial, "countOfTutorialCoins", 3);
		tutorial.tutorialPanel.SetActive(false);
	}
}
