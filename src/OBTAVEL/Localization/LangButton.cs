/*
 * Shows the current language's flag on this object's Image, builds one toggle per language from
 * sprites named after languages, and slides a panel of those toggles open or shut. LangButton maps
 * each sprite name to a Language and an index, refreshes its Image on every
 * LocalizationManager.OnLanguageLoaded, and fills spawned toggles' graphics from that map. A
 * LangToggle hides itself when its language is unavailable and calls Languages.SetLanguage when
 * switched on after Start. On opening, SlidingPanel scrolls its ScrollRect to the current
 * language's toggle.
 */
using OBTAVEL;

using UnityEngine;
using UnityEngine.UI;
using Language = Languages.Language;

using System;
using System.Collections.Generic;

namespace OBTAVEL.Localization{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(UnityEngine.UI.Image))]
	[AddComponentMenu("UI/OBTAVEL/Lang Button",100)]
	
	public class LangButton : MonoBehaviour {
		/// <summary>
		/// Sprites whose names parse to a Language; lang_icons stores indices into this array.
		/// </summary>
		public Sprite[] lang_array;
		Dictionary<Language, int> lang_icons;
		Image img;
		
		public Transform toggles_parrent;
		public GameObject toggle_prefab;
		
		[ContextMenu("SpawnAllToggles")]
		void SpawnToggles(){
			if(toggles_parrent!=null && toggle_prefab !=null){
				// Awake does not run when this is invoked from the context menu in edit mode, so
				// the map may still be null.
				if(lang_icons==null){
					ParseIcons();
				}
				// Runs from the last child down so each GetChild(i) stays valid while
				// DestroyImmediate removes children at once in the editor.
				for (int i = toggles_parrent.childCount - 1; i >= 0; i--) {
					if(Application.isEditor){DestroyImmediate(toggles_parrent.GetChild(i).gameObject);}
					else{Destroy(toggles_parrent.GetChild(i).gameObject);}
				}
				var group = toggles_parrent.GetComponent<ToggleGroup>();
				foreach(var lang in lang_icons){
					GameObject toggle_gameObject = Instantiate<GameObject>(toggle_prefab);
					toggle_gameObject.name = lang.Key.ToString();
					toggle_gameObject.transform.SetParent(toggles_parrent);
					// Reset after parenting, because SetParent keeps the world transform by
					// default, which can leave a scale other than one under a scaled canvas.
					toggle_gameObject.transform.localScale = Vector3.one;

					var toggle= toggle_gameObject.GetComponent<Toggle>();
					if(toggle!=null){
						var graphic = toggle.targetGraphic as Image;
						if(graphic!=null){graphic.sprite = GetLangSprite( lang.Key );}

						var lang_toggle = toggle_gameObject.GetComponent<LangToggle>();
						if(lang_toggle!=null){lang_toggle.lang = lang.Key;}

						if(group!=null){toggle.group = group;}
					}

				}
			}
		}
		// Use this for initialization
		protected void Awake () {
			img = GetComponent<Image>();
			ParseIcons();
		}
		/// <summary>
		/// Update all lang icons to new array of Sprite
		/// </summary>
		void ParseIcons(){
			// Empty slots are skipped, and with two sprites for one language the later index wins.
			lang_icons = new Dictionary<Language, int>(lang_array.Length);
			for(int i = 0; i < lang_array.Length; ++i){
				if(lang_array[i]){
					// Names that give Language.unknown are logged and left out.
					var lang =lang_array[i].name.ToEnum<Language>();
					if( lang == Language.unknown ){
						Debug.Log("LangButton: Key are not language "+lang_array[i].name);
					}else{
						lang_icons[lang]=i;
					}
				}
			}
		}

		/// <summary>
		/// Shows the current language at once, then follows every later language load until
		/// disabled.
		/// </summary>
		protected void OnEnable(){
			var lang = Languages.GetLanguage();
			SetSprite(lang);
			//subscribe to another lang event
			OBTAVEL.LocalizationManager.OnLanguageLoaded += SetSprite;
		}
		protected void OnDisable(){
			//unsubscribe
			OBTAVEL.LocalizationManager.OnLanguageLoaded -= SetSprite;
		}

		private void SetSprite(Language lang){
			// A language with no icon leaves the previous sprite in place.
			if(lang_icons.ContainsKey( lang )) {
				img.sprite = GetLangSprite( lang );
			}
		}
		/// <summary>
		/// Returns the mapped sprite, or null with a log line when the language has none.
		/// </summary>
		public Sprite GetLangSprite(Language lang){
			Sprite ret = null;
			if(lang_icons.ContainsKey( lang )) {
				ret = lang_array[lang_icons[lang]];
			}
			if(ret == null){
				Debug.Log("No language icon for " + lang);
			}
			return ret;
		}

		public Image GetButtonImage(){ return img; }
	}

	[DisallowMultipleComponent]
	[AddComponentMenu("UI/OBTAVEL/Lang Toggle",200)]
	public class LangToggle : ToggleButton {
		
		public Language lang;
		
		bool initialized=false;
		
		protected override void OnValueChanged(bool param) {
			// Only a switch to on after Start changes language, so a toggle turned off by its
			// group does nothing.
			if(initialized && param ){
				Languages.SetLanguage(lang);
			}
		}
		protected new void Awake () {
			// An unavailable language deactivates its object and skips the base Awake.
			if(!Languages.IsAvailable(lang)){
				this.gameObject.SetActive(false);
				return;
			}
			base.Awake();
		}
		
		protected void Start (){
			// initialized is set only afterwards, so a value change raised here does not call
			// SetLanguage.
			if(Languages.GetLanguage() == lang) {
				SetToggle(true);
			}
			initialized=true;
		}
	}

	[DisallowMultipleComponent]
    [AddComponentMenu("UI/OBTAVEL/Sliding Language Panel")]
	public class SlidingPanel : MonoBehaviour {
		public bool default_hidden = true;
        protected bool sliderShown = false;
        protected bool isMoving = false;

        public float sliderDeuration = 0.5f;

        protected RectTransform Slider; // your sliding panel to expand shrink
        public RectTransform Rotator; // arrow, bdg etc to rotate
        public ScrollRect scroller;
		[Tooltip("Set y = 1 to slide up or y = -1 to slide down")]
		public Vector2 slide_direction;

        #region Start and Awake
        protected void Awake(){
            Slider = GetComponent<RectTransform>();

            if(!scroller) { scroller = GetComponentInChildren<ScrollRect>(); }
        }

		private LangToggle[] children;

		public virtual void Init(){
			// Inactive toggles are skipped; because this runs from Start, toggles that
			// LangToggle.Awake has already hidden are usually left out.
			if(scroller) { children = scroller.content.GetComponentsInChildren<LangToggle>(false); }
			else{ Debug.Log("Scroller is null, not language panel"); }
            if (Rotator){
                Rotator.localRotation = Quaternion.identity;
            }
            isMoving = false;
            // The hidden position is the origin, so only a default-hidden panel needs moving.
            sliderShown = !default_hidden;
            if (Slider && default_hidden){
                Slider.localPosition = GetSlidingTarget(sliderShown, Slider);
            }	
		}
        protected void Start(){
			Init();
        }

		#endregion

        public void ShowMenu() {
            // Stops both animations; the new ones start from the current position and angle, so a
            // click mid-slide reverses smoothly.
            if (isMoving) { StopAllCoroutines(); }
            sliderShown = !sliderShown;
			if(sliderShown && scroller != null && (children != null && children.Length !=0) ){
				var active = Languages.GetLanguage();
				int active_button = -1;
				for(int i=0;i<children.Length;i++){
					if(children[i].lang==active){
						active_button = i;
						break;
					}
				}
				// The scroll position is computed from the toggle's index and applied on the next
				// frame through NextFrameCall.
				if(active_button >= 0) { NextFrameCall.Add( ()=> { ScrollToActive(GetScrollPos(active_button)); }); }
			}
            isMoving = true;
            // Arrow, Flags etc rotate animation, can assign any element from canvas, because these type of animation works in screen (canvas) space
            if (Rotator != null) {
                StartCoroutine(
                    new DoSmoothInstruction(Rotator.localEulerAngles.z , sliderShown?180:0,sliderDeuration,
						(float zAngle) => { Rotator.localEulerAngles = new Vector3 (0, 0, zAngle);}
					)
                    .OnComplete(OnStopMove)
                );
            }
            // Sliding panel move animation
            if (Slider != null) {
                StartCoroutine(
                    new DoSmoothInstruction(Slider.localPosition, GetSlidingTarget(sliderShown, Slider),sliderDeuration,
						(Vector3 pos) => { Slider.localPosition = pos; }
					)
                    .OnComplete(OnStopMove)
                );
            }
        }
		

        private void OnStopMove() { isMoving = false; }

        #region Calculation methods
        /// <summary>
        /// A 200×300 rect with direction (0,1) is shown at (0,300); hidden is always (0,0).
        /// </summary>
        private Vector2 GetSlidingTarget(bool show, RectTransform t) {
		
			return new Vector2(
				show?t.rect.width  *slide_direction.x : 0,
				show?t.rect.height *slide_direction.y : 0
			);
		}

        /// <summary>
        /// Item 2 of 5 gives 2/4 = 0.5; a single item gives 1.
        /// </summary>
        private float GetScrollPos(int active_item) {
            float pos;
            if (children.Length <= 1) { pos = 1; }
            else { pos = (float)active_item / (children.Length - 1); }
            return pos;
        }

        /// <summary>
        /// Sets the scroll bar position(position - 0 means upper left corner) so that the indicated item got visible
        /// </summary>
        /// <param name="pos">Position 0 is first item, 1 is the last item and 0.5 is the middle.</param>
        private void ScrollToActive(float pos) {
            // Vertical position 1 is the top, so it is inverted to make pos 0 show the first item.
            if (scroller.vertical) { scroller.verticalNormalizedPosition = 1 - pos; }
            if (scroller.horizontal) { scroller.horizontalNormalizedPosition = pos; }
        }

        #endregion
	}
}
