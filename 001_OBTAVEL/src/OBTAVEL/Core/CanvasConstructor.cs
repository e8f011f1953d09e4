using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL
{
    /// <summary>
    /// Builds UI in code. Anchors come as a Vector4 (anchorMin.x, anchorMin.y, anchorMax.x,
    /// anchorMax.y), a Rect as (anchoredPosition.x, anchoredPosition.y, sizeDelta.x, sizeDelta.y),
    /// two floats as the pivot. Windows made in code derive from it.
    /// </summary>
    public class CanvasConstructor
    {
        /// <summary>
        /// A child that fills its parent.
        /// </summary>
        public static GameObject AddObject(string name, Transform parent, out RectTransform rectTransform)
        {
            return AddObject(name, parent, out rectTransform, new Vector4(0, 0, 1, 1));
        }

        public static GameObject AddObject(string name, Transform parent, out RectTransform rectTransform, Vector4 anchors)
        {
            return AddObject(name, parent, out rectTransform, anchors, Rect.zero, 0.5f, 0.5f);
        }

        public static GameObject AddObject(string name, Transform parent, Vector4 anchors)
        {
            RectTransform rectTransform;
            return AddObject(name, parent, out rectTransform, anchors);
        }

        public static GameObject AddObject(string name, Transform parent, Vector4 anchors, Rect rect, float pivotX, float pivotY)
        {
            RectTransform rectTransform;
            return AddObject(name, parent, out rectTransform, anchors, rect, pivotX, pivotY);
        }

        public static GameObject AddObject(string name, Transform parent, out RectTransform rectTransform, Vector4 anchors, Rect rect, float pivotX, float pivotY)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            rectTransform = (RectTransform)child.transform;
            rectTransform.SetParent(parent, false);
            rectTransform.anchorMin = new Vector2(anchors.x, anchors.y);
            rectTransform.anchorMax = new Vector2(anchors.z, anchors.w);
            rectTransform.pivot = new Vector2(pivotX, pivotY);
            rectTransform.anchoredPosition = new Vector2(rect.x, rect.y);
            rectTransform.sizeDelta = new Vector2(rect.width, rect.height);
            return child;
        }

        /// <summary>
        /// A centred white text between the anchors; a font size of 0 fits the text to its rect.
        /// </summary>
        public static Text AddText(RectTransform parent, Vector2 anchorMin, Vector2 anchorMax, int fontSize = 0)
        {
            Text text = AddText(parent, new Vector4(anchorMin.x, anchorMin.y, anchorMax.x, anchorMax.y), Rect.zero, 0.5f, 0.5f);
            if (fontSize > 0)
            {
                text.resizeTextForBestFit = false;
                text.fontSize = fontSize;
            }
            return text;
        }

        public static Text AddText(RectTransform parent, Vector4 anchors, Rect rect, float pivotX, float pivotY)
        {
            Text text = AddObject("Text", parent, anchors, rect, pivotX, pivotY).AddComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            text.color = Color.white;
            text.resizeTextForBestFit = true;
            return text;
        }
    }
}
