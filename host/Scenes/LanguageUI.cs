/*
 * Lists every language except unknown and makes one blank flag sprite for each. The same flags, in
 * the same order, go to LangButton and to the toggles. The button opens a SlidingPanel, which
 * turns the arrow and scrolls a vertical list of language toggles, one of which can be on at a
 * time.
 */
using System;
using System.Linq;
using OBTAVEL.Localization;
using UnityEngine;
using UnityEngine.UI;
using static SceneUI;

// The main menu's language choice: the flag button with its arrow, and under it, behind a mask, the
// sliding panel that scrolls one flag toggle per language. Flags are blank sprites named after the
// Languages.Language values, as LangButton reads them.
static class LanguageUI
{
	public static void Add(GameObject canvas, Vector2 position)
	{
		// Leaving out unknown means it gets neither a flag nor a toggle.
		var languages = ((Languages.Language[])Enum.GetValues(typeof(Languages.Language))).Where(l => l != Languages.Language.unknown).ToArray();
		var flags = languages.Select(Flag).ToArray();

		var buttonObject = UI(canvas, "LanguageButton", position, new Vector2(120, 120));
		buttonObject.AddComponent<Image>();
		var langButton = buttonObject.AddComponent<LangButton>();
		// Flag i belongs to language i, in the same order as the toggles built below.
		langButton.lang_array = flags;
		var arrow = UI(buttonObject, "Arrow", new Vector2(0, -75), new Vector2(40, 30));
		arrow.AddComponent<Image>();

		// Hidden, the panel sits above the mask's top edge; shown, it has slid down one panel height into it.
		var mask = UI(canvas, "LanguageMask", position - new Vector2(0, 70), new Vector2(120, 600));
		((RectTransform)mask.transform).pivot = new Vector2(0.5f, 1);
		mask.AddComponent<Image>();
		// The mask clips the panel, but its own image is not drawn.
		mask.AddComponent<Mask>().showMaskGraphic = false;
		var panelObject = UI(mask, "LanguagePanel", Vector2.zero, new Vector2(120, 600));
		((RectTransform)panelObject.transform).pivot = new Vector2(0.5f, 0);
		panelObject.AddComponent<Image>();
		var panel = panelObject.AddComponent<SlidingPanel>();
		panel.slide_direction = new Vector2(0, -1);
		panel.Rotator = (RectTransform)arrow.transform;

		var scroll = UI(panelObject, "LanguageScroll", Vector2.zero, Vector2.zero);
		Stretch(scroll, Vector2.zero, Vector2.one);
		// The list is 110 units tall per language; 5 languages make it 550.
		var content = UI(scroll, "LanguageToggles", Vector2.zero, new Vector2(0, 110 * languages.Length));
		// The list is stretched across the top edge with its pivot at the top, so its height
		// extends downward.
		Stretch(content, new Vector2(0, 1), Vector2.one).pivot = new Vector2(0.5f, 1);
		var group = content.AddComponent<ToggleGroup>();
		panel.scroller = scroll.AddComponent<ScrollRect>();
		// The list scrolls only vertically.
		panel.scroller.horizontal = false;
		panel.scroller.viewport = (RectTransform)scroll.transform;
		panel.scroller.content = (RectTransform)content.transform;
		langButton.toggles_parrent = content.transform;

		for(int i = 0; i < languages.Length; i++)
		{
			// Toggles are placed from the top at 110-unit steps with their centres 55 below each
			// slot's top. For example, i = 0 sits at -55 and i = 2 at -275, which leaves 10 units
			// between the 100-unit flags.
			var toggleObject = UI(content, languages[i].ToString(), new Vector2(0, -55 - 110 * i), new Vector2(100, 100));
			((RectTransform)toggleObject.transform).anchorMin = ((RectTransform)toggleObject.transform).anchorMax = new Vector2(0.5f, 1);
			var flag = toggleObject.AddComponent<Image>();
			flag.sprite = flags[i];
			var toggle = toggleObject.AddComponent<Toggle>();
			toggle.targetGraphic = flag;
			// In the shared ToggleGroup, turning one flag on turns the others off.
			toggle.group = group;
			toggleObject.AddComponent<LangToggle>().lang = languages[i];
		}

		buttonObject.AddComponent<Button>().onClick.AddListener(panel.ShowMenu);
	}

	static Sprite Flag(Languages.Language lang)
	{
		// A 1×1 blank texture with a centred pivot. Only the sprite's name tells the languages
		// apart.
		var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
		sprite.name = lang.ToString();
		return sprite;
	}

	/// <summary>
	/// Sets only the anchors. It returns the RectTransform so the caller can keep adjusting it, as
	/// with the pivot above.
	/// </summary>
	static RectTransform Stretch(GameObject go, Vector2 anchorMin, Vector2 anchorMax)
	{
		var rect = (RectTransform)go.transform;
		rect.anchorMin = anchorMin;
		rect.anchorMax = anchorMax;
		return rect;
	}
}
