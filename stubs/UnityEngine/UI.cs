// Stand-in for UnityEngine.UI: graphics, selectables (Button, Toggle, Slider, InputField, ScrollRect) and layout components as plain state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        Color col = Color.white;
        public virtual Color color { get => col; set => col = value; }
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        float fill = 1;
        public Sprite sprite;
        Sprite over;
        public Sprite overrideSprite { get => over != null ? over : sprite; set => over = value; }
        public Type type;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool preserveAspect;
        /// <summary>
        /// Copies the sprite's pixel size straight into sizeDelta, whatever the image type. Unity
        /// divides by pixels per unit and also sets anchorMax to anchorMin; this stub does neither.
        /// </summary>
        public override void SetNativeSize() { if (overrideSprite != null) rectTransform.sizeDelta = overrideSprite.rect.size; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height); }
    }

    public class Text : MaskableGraphic
    {
        string txt = "";
        public virtual string text { get => txt; set => txt = value ?? ""; }
        public int fontSize = 14;
        public TextAnchor alignment;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
    }

    public class Selectable : UIBehaviour
    {
        bool inter = true;
        public bool interactable { get => inter; set => inter = value; }
        public Graphic targetGraphic;
        /// <summary>Interactable, and every enclosing CanvasGroup (up to one that ignores its parents) lets it be.</summary>
        public virtual bool IsInteractable() => inter && CanvasGroup.AllAllow(transform, g => g.interactable);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        ToggleGroup grp;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group
        {
            get => grp;
            set { grp?.UnregisterToggle(this); grp = value; if (grp != null && IsActive()) { grp.RegisterToggle(this); if (on) grp.NotifyToggleOn(this); } }
        }
        public bool isOn { get => on; set => Set(value, true); }
        internal void Set(bool value, bool notify)
        {
            if (on == value) return;
            on = value;
            if (grp != null && IsActive() && (on || (!grp.AnyTogglesOn() && !grp.allowSwitchOff)))
            {
                on = true;
                grp.NotifyToggleOn(this, notify);
            }
            // Shows or hides the graphic at once through alpha. Unity fades it unless the toggle
            // transition is None.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(on ? 1 : 0);
            if (notify) onValueChanged.Invoke(on);
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
        protected override void OnEnable() { grp?.RegisterToggle(this); }
        protected override void OnDisable() { grp?.UnregisterToggle(this); }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff;
        internal void RegisterToggle(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        internal void UnregisterToggle(Toggle t) => toggles.Remove(t);
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Does not check that the toggle is registered in this group. Unity throws an
            // ArgumentException when it is not.
            foreach (var t in toggles.ToArray()) if (t != toggle) t.Set(false, sendCallback);
        }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn).ToArray();
        protected override void Start() => EnsureValidState();
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count > 0) toggles[0].isOn = true;
            foreach (var t in ActiveToggles().Skip(1).ToArray()) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float min, max = 1, val;
        bool whole;
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue { get => min; set { min = value; Set(val, true); } }
        public float maxValue { get => max; set { max = value; Set(val, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(val, true); } }
        public float value { get => whole ? Mathf.Round(val) : val; set => Set(value, true); }
        void Set(float input, bool notify)
        {
            // Clamps between the smaller and larger bound, so with min 1 and max 0 an input of 0.5
            // stays 0.5. Unity's clamp would give 1 there.
            float v = Mathf.Clamp(input, Math.Min(min, max), Math.Max(min, max));
            if (whole) v = Mathf.Round(v);
            if (val == v) return;
            val = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 norm = new Vector2(0, 1);
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Vector2 normalizedPosition
        {
            get => norm;
            // The setter clamps to 0..1, stores the value and raises onValueChanged at once,
            // without moving content. Unity derives the position from where content sits in the
            // viewport, moves content when it is set, and raises the event in its late update.
            set
            {
                var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == norm) return;
                norm = v;
                onValueChanged.Invoke(v);
            }
        }
        public float horizontalNormalizedPosition { get => norm.x; set => normalizedPosition = new Vector2(value, norm.y); }
        public float verticalNormalizedPosition { get => norm.y; set => normalizedPosition = new Vector2(norm.x, value); }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        string txt = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public ContentType contentType;
        public CharacterValidation characterValidation;
        public int characterLimit;
        public Text textComponent;
        public bool isFocused { get; private set; }
        public string text
        {
            get => txt;
            set
            {
                var v = value ?? "";
                // Only truncates to characterLimit. characterValidation and contentType are
                // ignored, and a password reaches the label unmasked. Unity runs set text through
                // validation and masks passwords.
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == txt) return;
                txt = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Focuses at once. Unity only marks the field here and activates it in its next late
        /// update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(txt);
        }
    }

    // ---- layout: plain settings ----
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childControlWidth = true;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
    }
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1;
    }

    /// <summary>Sets the root canvas's scale factor (and so its size in canvas units) from the screen size, as Unity does each frame.</summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight, scaleFactor = 1;
        protected override void OnEnable() => Handle();
        protected virtual void Update() => Handle();
        protected virtual void Handle()
        {
            var c = GetComponent<Canvas>();
            if (c == null || !c.isRootCanvas || c.renderMode == RenderMode.WorldSpace) return;
            float s = scaleFactor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
                s = screenMatchMode == ScreenMatchMode.Expand ? Math.Min(w, h) : screenMatchMode == ScreenMatchMode.Shrink ? Math.Max(w, h)
                    : Mathf.Pow(2, Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), matchWidthOrHeight));
            }
            else if (uiScaleMode == ScaleMode.ConstantPhysicalSize) s = Screen.dpi / 72f;
            // In constant physical size mode the stub divides Screen.dpi by 72 with no fallback,
            // so a dpi of 0 gives a scale of 0. Unity uses its fallback dpi in that case.
            c.scaleFactor = s;
            transform.localScale = new Vector3(s, s, s);
        }
    }
    public class GraphicRaycaster : BaseRaycaster { }
    public class Outline : UIBehaviour { }
    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
}
