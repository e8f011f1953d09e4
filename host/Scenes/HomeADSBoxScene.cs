/*
 * The scene is built with its root canvas inactive, and each component gets its fields and
 * sprites, sounds and child objects. The canvas is switched on only at the end, so every Awake
 * sees a fully wired scene. The chest and the children box hold references to each other. The game
 * card is made once as a prefab, registered as "Prefabs/HomeChildrenCard" and handed to the
 * children box, which makes the cards inside GamesContainer.
 */
using OBTAVEL.PopularNotify;
using UnityEngine;
using UnityEngine.UI;
using static SceneUI;

// The HomeADSBox scene: the chest (HomeAdsBox, tapped to open) and the children box with its
// blocker and the container that the game cards (the "HomeChildrenCard" prefab) are put in.
static class HomeADSBoxScene
{
	/// <summary>
	/// Cached card prefab, so a later Build reuses the first one and does not register a second
	/// object under the same resource path.
	/// </summary>
	static HomeAdsChildrenElem cardPrefab;

	public static void Build()
	{
		var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
		canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		// Built inactive so the components get their fields before Awake, as a scene is loaded.
		canvas.SetActive(false);

		var boxObject = UI(canvas, "HomeAdsBox", Vector2.zero, new Vector2(1080, 1920));
		boxObject.AddComponent<Image>().sprite = Resources.Load<Sprite>("HomeAds/chest");
		// The chest's animator, confetti and clips are set here, before any Awake runs.
		var box = boxObject.AddComponent<HomeAdsBox>();
		box.animator = boxObject.AddComponent<Animator>();
		box.confettiClickBox = UI(boxObject, "ConfettiClickBox", Vector2.zero, Vector2.zero).AddComponent<ParticleSystem>();
		box.confettiOpenBox = UI(boxObject, "ConfettiOpenBox", Vector2.zero, Vector2.zero).AddComponent<ParticleSystem>();
		box.musicClip = Resources.Load<AudioClip>("HomeAds/home_ads_music");
		box.openBoxClip = Resources.Load<AudioClip>("HomeAds/open_box");
		box.fireworksClip = Resources.Load<AudioClip>("HomeAds/fireworks");

		var childrenObject = UI(canvas, "HomeChildrenBox", Vector2.zero, new Vector2(1080, 1920));
		var children = childrenObject.AddComponent<HomeChildrenBox>();
		children.adsBox = box;
		// The link goes both ways: the children box reaches the chest through adsBox, and the
		// chest reaches the children box through homeChildrenBox.
		box.homeChildrenBox = children;
		children.blocker = UI(childrenObject, "Blocker", Vector2.zero, new Vector2(1080, 1920));
		children.blocker.AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
		// The half-transparent blocker starts hidden and the children box shows it when needed.
		children.blocker.SetActive(false);
		var container = UI(childrenObject, "GamesContainer", Vector2.zero, new Vector2(1000, 500));
		container.AddComponent<HorizontalLayoutGroup>();
		// The cards' container starts hidden. It is 1000 by 500 and lays out its cards in a row.
		container.SetActive(false);
		children.gamesContainer = (RectTransform)container.transform;
		children.gamePanelElemPrefab = CardPrefab();
		children.hippoLogo = Resources.Load<Sprite>("HomeAds/hippoLogo");
		children.otherLogo = Resources.Load<Sprite>("HomeAds/otherLogo");
		children.openSprite = Resources.Load<Sprite>("HomeAds/openCard");
		children.soundsOnShowIcons = new[]
		{
			new HomeChildrenBox.LocalizationAudio { lang = Languages.Language.en, clip = Resources.Load<AudioClip>("HomeAds/children_games_en") },
			new HomeChildrenBox.LocalizationAudio { lang = Languages.Language.Russian, clip = Resources.Load<AudioClip>("HomeAds/children_games_ru") },
		};

		// Switching the canvas on runs Awake on every component, now that all fields are set.
		canvas.SetActive(true);
	}

	/// <summary>
	/// A game card: closed panel image and button, the glass, and the content (game icon and store
	/// icon) that shows when it opens, with its light.
	/// </summary>
	static HomeAdsChildrenElem CardPrefab()
	{
		// The card is built only on the first call; each later call returns the same prefab.
		if (cardPrefab != null)
			return cardPrefab;
		// The card is left outside the canvas, as a prefab template rather than a visible object.
		var card = new GameObject("HomeChildrenCard", typeof(RectTransform));
		Resources.Register("Prefabs/HomeChildrenCard", card);
		((RectTransform)card.transform).sizeDelta = new Vector2(300, 400);
		cardPrefab = card.AddComponent<HomeAdsChildrenElem>();
		cardPrefab.panelIcon = card.AddComponent<Image>();
		cardPrefab.button = card.AddComponent<Button>();
		// A new card cannot be clicked until the game enables its button.
		cardPrefab.button.interactable = false;
		var content = UI(card, "Content", Vector2.zero, new Vector2(300, 400));
		cardPrefab.contentGroup = content.AddComponent<CanvasGroup>();
		// Alpha 0 hides the game and store icons until the card opens.
		cardPrefab.contentGroup.alpha = 0;
		cardPrefab.gameIcon = UI(content, "GameIcon", new Vector2(0, 40), new Vector2(240, 240)).AddComponent<Image>();
		cardPrefab.marketIcon = UI(content, "MarketIcon", new Vector2(0, -150), new Vector2(200, 60)).AddComponent<Image>();
		cardPrefab.glassIcon = UI(card, "Glass", Vector2.zero, new Vector2(300, 400)).AddComponent<Image>();
		var light = UI(card, "Light", Vector2.zero, Vector2.zero);
		cardPrefab.lightParticle = light.AddComponent<ParticleSystem>();
		// The light stays off until the card's opening turns it on.
		light.SetActive(false);
		return cardPrefab;
	}
}
