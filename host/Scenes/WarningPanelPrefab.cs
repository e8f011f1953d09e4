/*
 * Register builds the panel as a stretched root holding a SimpleWarningPanel, and it hands each
 * child to that panel through Inspector.Set by field name. Label and Button make the texts and
 * buttons, and Stretch sizes the root to its parent. The toggle, image, progress indicator, both
 * buttons, and the title and message labels start inactive. The labels inside the toggle and
 * buttons start active, so they show once their parent does.
 */
using OBTAVEL;
using UnityEngine;
using UnityEngine.UI;
using static SceneUI;

// The "WarningPanel" prefab under Resources: a full-screen fade that takes clicks, and the panel with
// title, message, toggle, image, progress indicator, Accept and Cancel, each hidden until used.
static class WarningPanelPrefab
{
	public static void Register()
	{
		var root = new GameObject("WarningPanel", typeof(RectTransform));
		Resources.Register("WarningPanel", root);
		Stretch(root);
		// The half-transparent Image covers the whole root, so it dims the screen and takes
		// raycasts meant for whatever lies below.
		root.AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
		var warning = root.AddComponent<SimpleWarningPanel>();
		Inspector.Set(warning, "animator", root.AddComponent<Animator>());

		var panel = UI(root, "Panel", Vector2.zero, new Vector2(800, 600));
		panel.AddComponent<Image>();
		Inspector.Set(warning, "panel", panel.transform);
		Inspector.Set(warning, "tigle_text", Label(panel, "Title", new Vector2(0, 220), false));
		Inspector.Set(warning, "warning_text", Label(panel, "Message", new Vector2(0, 80), false));

		var toggle = UI(panel, "Toggle", new Vector2(0, -60), new Vector2(500, 80));
		Inspector.Set(warning, "toggle", toggle.AddComponent<Toggle>());
		Inspector.Set(warning, "toggle_text", Label(toggle, "ToggleLabel", Vector2.zero, true));
		toggle.SetActive(false);

		// The image shares the message's spot, and the progress indicator below shares the
		// toggle's spot at (0, -60).
		var image = UI(panel, "Image", new Vector2(0, 80), new Vector2(300, 300));
		Inspector.Set(warning, "image", image.AddComponent<Image>());
		image.SetActive(false);
		var progress = UI(panel, "ProgressIndicator", new Vector2(0, -60), new Vector2(100, 100));
		var fill = progress.AddComponent<Image>();
		// A Filled image draws only the part of itself given by its fillAmount.
		fill.type = Image.Type.Filled;
		Inspector.Set(warning, "process_indicator", fill);
		progress.SetActive(false);

		Inspector.Set(warning, "accept_button", Button(panel, "AcceptButton", "OK", new Vector2(180, -220)));
		Inspector.Set(warning, "cancel_button", Button(panel, "CancelButton", "Cancel", new Vector2(-180, -220)));
	}

	static Button Button(GameObject parent, string name, string label, Vector2 position)
	{
		var button = UI(parent, name, position, new Vector2(300, 100));
		button.AddComponent<Image>();
		Label(button, name + "Label", Vector2.zero, true).text = label;
		button.SetActive(false);
		return button.AddComponent<Button>();
	}

	static Text Label(GameObject parent, string name, Vector2 position, bool active)
	{
		var text = UI(parent, name, position, new Vector2(700, 100));
		text.SetActive(active);
		return text.AddComponent<Text>();
	}

	static void Stretch(GameObject go)
	{
		var rect = (RectTransform)go.transform;
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		// With anchors at 0 and 1, a zero sizeDelta makes the rect exactly its parent's size.
		rect.sizeDelta = Vector2.zero;
	}
}
