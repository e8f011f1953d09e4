// Stand-in for UnityEngine.UI: graphics, selectables (Button, Toggle, Slider, InputField, ScrollRect) and layout components as plain state.
using System;
using System.Collections;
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
        public virtual Material material { get; set; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetNativeSize() { }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => Fade(canvasRenderer.GetColor(), targetColor, duration, ignoreTimeScale);
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var from = canvasRenderer.GetColor();
            Fade(from, new Color(from.r, from.g, from.b, alpha), duration, ignoreTimeScale);
        }
        Coroutine fade;
        void Fade(Color from, Color to, float duration, bool unscaled)
        {
            if (fade != null) StopCoroutine(fade);
            if (duration <= 0 || !isActiveAndEnabled) { canvasRenderer.SetColor(to); return; }
            fade = StartCoroutine(FadeRoutine(from, to, duration, unscaled));
        }
        IEnumerator FadeRoutine(Color from, Color to, float duration, bool unscaled)
        {
            for (float t = 0; t < duration; t += unscaled ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                canvasRenderer.SetColor(Color.Lerp(from, to, t / duration));
                yield return null;
            }
            canvasRenderer.SetColor(to);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        float fill = 1;
        public Sprite sprite;
        Sprite over;
        public Sprite overrideSprite { get => over != null ? over : sprite; set => over = value; }
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public int fillOrigin;
        public bool fillClockwise = true, fillCenter = true, preserveAspect;
        public float alphaHitTestMinimumThreshold, pixelsPerUnitMultiplier = 1;
        public override Texture mainTexture => overrideSprite?.texture;
        public override void SetNativeSize() { if (overrideSprite != null) rectTransform.sizeDelta = overrideSprite.rect.size; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
        public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height); }
    }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public class Text : MaskableGraphic
    {
        string txt = "";
        public virtual string text { get => txt; set => txt = value ?? ""; }
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool alignByGeometry, supportRichText = true, resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public float lineSpacing = 1;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        /// <summary>Rough text size: half an em per character, one line per text line.</summary>
        public float preferredWidth => (txt.Split('\n').Max(l => l.Length)) * fontSize * 0.5f;
        public float preferredHeight => txt.Split('\n').Length * fontSize * lineSpacing * 1.15f;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        bool inter = true;
        public bool interactable { get => inter; set => inter = value; }
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public Animator animator => GetComponent<Animator>();
        protected bool pressed { get; private set; }
        /// <summary>Interactable, and every enclosing CanvasGroup (up to one that ignores its parents) lets it be.</summary>
        public virtual bool IsInteractable()
        {
            if (!inter) return false;
            for (var t = transform; t != null; t = t.parentT)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsActive() && IsInteractable()) pressed = true; }
        public virtual void OnPointerUp(PointerEventData eventData) => pressed = false;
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
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        ToggleGroup grp;
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group
        {
            get => grp;
            set { grp?.UnregisterToggle(this); grp = value; if (grp != null && IsActive()) { grp.RegisterToggle(this); if (on) grp.NotifyToggleOn(this); } }
        }
        public bool isOn { get => on; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        internal void Set(bool value, bool notify)
        {
            if (on == value) return;
            on = value;
            if (grp != null && IsActive() && (on || (!grp.AnyTogglesOn() && !grp.allowSwitchOff)))
            {
                on = true;
                grp.NotifyToggleOn(this, notify);
            }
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
            foreach (var t in toggles.ToArray()) if (t != toggle) t.Set(false, sendCallback);
        }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn).ToArray();
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool keep = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in toggles.ToArray()) t.Set(false, sendCallback);
            allowSwitchOff = keep;
        }
        protected override void Start() => EnsureValidState();
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count > 0) toggles[0].isOn = true;
            foreach (var t in ActiveToggles().Skip(1).ToArray()) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float min, max = 1, val;
        bool whole;
        public SliderEvent onValueChanged = new SliderEvent();
        public Direction direction;
        public RectTransform fillRect, handleRect;
        public float minValue { get => min; set { min = value; Set(val, true); } }
        public float maxValue { get => max; set { max = value; Set(val, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(val, true); } }
        public float value { get => whole ? Mathf.Round(val) : val; set => Set(value, true); }
        public float normalizedValue { get => Mathf.Approximately(min, max) ? 0 : Mathf.InverseLerp(min, max, value); set => value = Mathf.Lerp(min, max, value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(min, max), Math.Max(min, max));
            if (whole) v = Mathf.Round(v);
            if (val == v) return;
            val = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        Vector2 norm = new Vector2(0, 1);
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f, scrollSensitivity = 1;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Vector2 normalizedPosition
        {
            get => norm;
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
        public void StopMovement() => velocity = Vector2.zero;
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        string txt = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public ContentType contentType;
        public InputType inputType;
        public CharacterValidation characterValidation;
        public LineType lineType;
        public TouchScreenKeyboardType keyboardType;
        public int characterLimit;
        public bool readOnly;
        public Text textComponent;
        public Graphic placeholder;
        public bool isFocused { get; private set; }
        public int caretPosition;
        public string text
        {
            get => txt;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == txt) return;
                txt = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        public void SetTextWithoutNotify(string value) { txt = value ?? ""; if (textComponent != null) textComponent.text = txt; }
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(txt);
        }
    }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    // ---- layout: plain settings ----
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void SetLayoutHorizontal() { }
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth = true, childControlHeight = true, childScaleWidth;
        public bool childScaleHeight, reverseArrangement;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount = 2;
    }
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
        public int layoutPriority = 1;
    }
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode;
        public float aspectRatio = 1;
    }
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    /// <summary>Sets the root canvas's scale factor (and so its size in canvas units) from the screen size, as Unity does each frame.</summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight, scaleFactor = 1, referencePixelsPerUnit = 100;
        public Unit physicalUnit = Unit.Points;
        public float fallbackScreenDPI = 96, defaultSpriteDPI = 96;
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
            c.scaleFactor = s;
            transform.localScale = new Vector3(s, s, s);
        }
    }
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics = true;
        public BlockingObjects blockingObjects;
    }
    public abstract class BaseMeshEffect : UIBehaviour { public Graphic graphic => GetComponent<Graphic>(); }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new Vector2(1, -1);
        public bool useGraphicAlpha = true;
    }
    public class Outline : Shadow { }
    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
}
