using UnityEngine;

/// A UI object placed under its parent, as the scene builders make them.
static class SceneUI
{
	public static GameObject UI(Transform parent, string name, Vector2 position, Vector2 size)
	{
		var go = new GameObject(name, typeof(RectTransform));
		var rect = (RectTransform)go.transform;
		rect.SetParent(parent, false);
		rect.anchoredPosition = position;
		rect.sizeDelta = size;
		return go;
	}

	public static GameObject UI(GameObject parent, string name, Vector2 position, Vector2 size) => UI(parent.transform, name, position, size);
}
