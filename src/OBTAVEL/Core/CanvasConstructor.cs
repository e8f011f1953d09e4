using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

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
            return AddObject(name, parent, out _, anchors);
        }

        public static GameObject AddObject(string name, Transform parent, Vector4 anchors, Rect rect, float pivotX, float pivotY)
        {
            return AddObject(name, parent, out _, anchors, rect, pivotX, pivotY);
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

        /// <summary>
        /// The toggle's label, handed to its change callback.
        /// </summary>
        public class ChangeToggle
        {
            public Text label;
        }

        /// <summary>
        /// The window's root: the object under the canvas that its content goes into.
        /// </summary>
        public readonly GameObject baseObject;
        public readonly RectTransform baseTran;

        /// <summary>
        /// A window in the scene sceneName, built under baseTran (made by CreateCanvas).
        /// </summary>
        public CanvasConstructor(string sceneName, RectTransform baseTran)
        {
            this.baseTran = baseTran;
            baseObject = baseTran.gameObject;
            SceneManager.MoveGameObjectToScene(baseTran.root.gameObject, SceneManager.GetSceneByName(sceneName));
        }

        /// <summary>
        /// A canvas named name, with baseTran a child that fills it.
        /// </summary>
        public static Canvas CreateCanvas(string name, RenderMode renderMode, out RectTransform baseTran)
        {
            GameObject canvasObject = new GameObject(name, typeof(RectTransform));
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = renderMode;
            canvasObject.AddComponent<GraphicRaycaster>();
            AddObject("Base", canvasObject.transform, out baseTran);
            return canvas;
        }

        public static InputField AddInputField(RectTransform parent)
        {
            RectTransform inputTran;
            GameObject inputObject = AddObject("InputField", parent, out inputTran);
            inputObject.AddComponent<Image>();
            InputField input = inputObject.AddComponent<InputField>();
            input.textComponent = AddText(inputTran, Vector2.zero, Vector2.one);
            input.textComponent.color = Color.black;
            return input;
        }

        /// <summary>
        /// A button named and labelled label.
        /// </summary>
        public static Button AddButton(RectTransform parent, string label, Action onClick)
        {
            RectTransform buttonTran;
            GameObject buttonObject = AddObject(label, parent, out buttonTran);
            buttonObject.AddComponent<Image>();
            Button button = buttonObject.AddComponent<Button>();
            button.onClick.AddListener(() => onClick());
            AddText(buttonTran, Vector2.zero, Vector2.one).text = label;
            return button;
        }

        /// <summary>
        /// A toggle named and labelled label; onChange gets the label and the new value.
        /// </summary>
        public static Toggle AddToggle(RectTransform parent, string label, bool isOn, Action<ChangeToggle, bool> onChange = null)
        {
            RectTransform toggleTran;
            GameObject toggleObject = AddObject(label, parent, out toggleTran);
            Toggle toggle = toggleObject.AddComponent<Toggle>();
            toggle.graphic = AddObject("Checkmark", toggleTran, new Vector4(0, 0, 0.2f, 1)).AddComponent<Image>();
            toggle.isOn = isOn;
            ChangeToggle change = new ChangeToggle { label = AddText(toggleTran, new Vector2(0.2f, 0), Vector2.one) };
            change.label.text = label;
            if (onChange != null)
            {
                toggle.onValueChanged.AddListener(value => onChange(change, value));
            }
            return toggle;
        }

        /// <summary>
        /// A vertical scroll view filling parent (viewRect) and its content, height high, at the top.
        /// </summary>
        public static RectTransform AddRectView(RectTransform parent, float height, out RectTransform viewRect)
        {
            RectTransform content;
            ScrollRect scroll = AddObject("View", parent, out viewRect).AddComponent<ScrollRect>();
            AddObject("Content", viewRect, out content, new Vector4(0, 1, 1, 1), new Rect(0, 0, 0, height), 0.5f, 1);
            scroll.viewport = viewRect;
            scroll.content = content;
            scroll.horizontal = false;
            return content;
        }

        public static RectTransform AddVertical(RectTransform parent)
        {
            RectTransform verticalTran;
            AddObject("Vertical", parent, out verticalTran).AddComponent<VerticalLayoutGroup>();
            return verticalTran;
        }

        public static RectTransform AddHorizontal(RectTransform parent)
        {
            RectTransform horizontalTran;
            AddObject("Horizontal", parent, out horizontalTran).AddComponent<HorizontalLayoutGroup>();
            return horizontalTran;
        }

        protected static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }
    }
}
