using RateMePlugin;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static SceneUI;

// The RateMeScene: the rate-me dialogue (RateMeDialogue) over the whole screen, loaded over the game or in place of the
// next scene, with its question and the Rate, Later and Never buttons.
public static class RateMeScene
{
	public static void Build()
	{
		var canvas = new GameObject("RateMeCanvas", typeof(RectTransform), typeof(Canvas));
		canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		// Built inactive so the dialogue gets its fields before Awake, as a scene is loaded.
		canvas.SetActive(false);

		var dialogueObject = UI(canvas.transform, "RateMeDialogue", Vector2.zero, new Vector2(1080, 1920));
		dialogueObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.6f);
		var dialogue = dialogueObject.AddComponent<RateMeDialogue>();
		var window = UI(dialogueObject.transform, "RateMeWindow", Vector2.zero, new Vector2(900, 900));
		window.AddComponent<Image>();
		UI(window.transform, "RateMeText", new Vector2(0, 250), new Vector2(800, 200)).AddComponent<Text>().text = "Do you like the game? Rate it!";
		dialogue.rateButton = Button(window.transform, "RateButton", new Vector2(0, 0), dialogue.Rate, "Rate");
		dialogue.laterButton = Button(window.transform, "LaterButton", new Vector2(0, -150), dialogue.Later, "Later");
		dialogue.neverButton = Button(window.transform, "NeverButton", new Vector2(0, -300), dialogue.Never, "Never");

		canvas.SetActive(true);
	}

	static GameObject Button(Transform parent, string name, Vector2 position, UnityAction onClick, string label)
	{
		var button = UI(parent, name, position, new Vector2(400, 120));
		button.AddComponent<Button>().targetGraphic = button.AddComponent<Image>();
		button.GetComponent<Button>().onClick.AddListener(onClick);
		UI(button.transform, name + "Label", Vector2.zero, new Vector2(400, 120)).AddComponent<Text>().text = label;
		return button;
	}
}
