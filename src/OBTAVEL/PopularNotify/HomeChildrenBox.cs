/*
 * Shows the children-games box. InitAds loads the stored ad list, InitContent makes one card per
 * chosen game, and Show scales the cards in, plays a voice line and unlocks them when the
 * animation ends. Show may be called before the data arrives; it then sets openAutomatic and
 * waits. InitContent calls Show once cards exist, and SkipShow moves on if they never come. The
 * box hands control back through adsBox.SwitchToNextScene when there is nothing to show, when the
 * app resumes after a store visit, or on a blocker tap once every card is open.
 */
using OBTAVEL.Audio;
using OBTAVEL.BasementService;
using OBTAVEL.Tools;
using OBTAVEL.Utilities;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OBTAVEL.PopularNotify {
    [RequireComponent(typeof(AudioSource))]
    [DisallowMultipleComponent]
    public class HomeChildrenBox : MonoBehaviour {
        #region Public fields
        public HomeAdsBox adsBox;
        public HomeAdsChildrenElem gamePanelElemPrefab;
        public GameObject blocker;
        public RectTransform gamesContainer;
        public Sprite hippoLogo;
        public Sprite otherLogo;
        public Sprite openSprite;
        public LocalizationAudio[] soundsOnShowIcons;
        #endregion

        #region Private fields
        private Sprite marketIcon;
        private HomeChildrenAdsData contentAds = null;
        private bool isMarketOpen = false;
        private AudioSource audioSource;
        private bool isReadyToOpen;
        private bool openAutomatic;
        /// <summary>
        /// Starts empty rather than null, so Show can tell that the data has not arrived yet.
        /// </summary>
        private HomeAdsChildrenElem[] elements = new HomeAdsChildrenElem[0];
        #endregion

        protected void Awake() {
            string path = HomeChildrenAdsData.GetMarketIconResourcesPath();
            if (!string.IsNullOrEmpty(path)) {
                this.marketIcon = Resources.Load<Sprite>(path);
            }
        }

        public void InitAds() {
            // Must run before Show, since PlayShowSound plays through this source.
            this.audioSource = GetComponent<AudioSource>();
            // With a cached list InitContent runs at once; otherwise it waits for the next data
            // rebuild.
            HomeChildrenAdsData.LoadAsync(InitContent);
        }

        public void InitContent(HomeChildrenAdsData data) {
            if (data == null || data.countShow == 0) { // countShow == 0, это признак того, что нет установленных приложений

                adsBox.SwitchToNextScene();

                return;
            }

            this.contentAds = data;

            ScreenOrientation orientation = Screen.orientation;
            // Portrait screens and launches from the ads push get a single random card. Landscape
            // gets countShow distinct cards taken from a shuffled index list, and countShow is
            // capped at the list length when the list is built.
            if (HomeAdsBaseOffer.nextShowByOpenNotify ||
                orientation == ScreenOrientation.Portrait ||
                orientation == ScreenOrientation.PortraitUpsideDown) {
                this.elements = new HomeAdsChildrenElem[1];
                this.elements[0] = this.InstantiateElement(UnityEngine.Random.Range(0, this.contentAds.alias.Length));
            } else {
                int[] randomSelection = new int[this.contentAds.alias.Length];
                for (int i = 0; i < randomSelection.Length; i++) {
                    randomSelection[i] = i;
                }
                randomSelection = Utils.Shuffle(randomSelection, true);

                this.elements = new HomeAdsChildrenElem[this.contentAds.countShow];
                for (int i = 0; i < this.contentAds.countShow; i++) {
                    this.elements[i] = this.InstantiateElement(randomSelection[i]);
                }
            }

            // Show was called earlier without data, so it runs now.
            if (openAutomatic) {
                Show();
            }
        }

        public void Show() {
            // Show was called before any cards exist. The first such call arms a skip after a
            // delay of 2, and InitContent can still show the box before that fires.
            if (elements == null || elements.Length == 0) {
                // Информация о рекламе детских игр не подгружена 

                if (!openAutomatic) {
                    openAutomatic = true;
                    DelayedCallHandler.Invoke(this, SkipShow, 2);
                }

                return;
            }

            openAutomatic = false;

            bool anyElemIsActive = false;
            for (int i = 0; i < elements.Length; i++) {
                // Cards hide themselves when their icon is missing, so a box whose cards are all
                // hidden moves on.
                if (elements[i].gameObject.activeSelf) {
                    anyElemIsActive = true;
                    break;
                }
            }

            if (anyElemIsActive) {
                this.gamesContainer.gameObject.SetActive(true);
                this.blocker.SetActive(true);
                this.PlayShowSound(Languages.GetLanguage());

                // Scales from 0 to the container's current x scale over 1.5 using unscaled time,
                // and unlocks the cards on completion.
                StartCoroutine(new DoSmoothInstruction(
                    0, gamesContainer.localScale.x, 1.5f,
                    (scale) => gamesContainer.localScale = new Vector3(scale, scale, scale)
                ).OnComplete(UnlockItems).SetUnscaleTime());

                // Сбрасываем флаг показа по нотификации
                HomeAdsBaseOffer.nextShowByOpenNotify = false;
                return;
            }

            // Если нет ни одной установленной игры
            adsBox.SwitchToNextScene();
        }

        public void UnlockItems() {
            this.isReadyToOpen = true;
            if (elements != null) {
                for (int i = 0; i < elements.Length; i++) {
                    // Cards made after this point get isReadyToOpen when they are created instead.
                    elements[i].button.interactable = true;
                }
            }
        }


        private void SkipShow() {
            // A successful Show clears openAutomatic, so this only moves on when the data never
            // came.
            if (openAutomatic) {
                adsBox.SwitchToNextScene();
            }
        }

        private void PlayShowSound(Languages.Language lang) {
            AudioStreamContainer fxGroup = AudioControllerBase.GetGroup(Groups.Fx);

            if (fxGroup.IsMuted()) { return; }

            // Plays the first clip for the language. When none is found it tries English once, and
            // it stops if English has none either.
            for (int i = 0; i < soundsOnShowIcons.Length; i++) {
                if (soundsOnShowIcons[i].lang == lang) {
                    audioSource.volume = fxGroup.Volume;
                    audioSource.clip = soundsOnShowIcons[i].clip;
                    audioSource.loop = false;
                    audioSource.Play();
                    return;
                }
            }

            if (lang != Languages.Language.en) {
                PlayShowSound(Languages.Language.en);
            }
        }


        private HomeAdsChildrenElem InstantiateElement(int contentIndex) {
            HomeAdsChildrenElem element = UnityEngine.Object.Instantiate(
                this.gamePanelElemPrefab, this.gamesContainer, false);
            {
                // The face-down logo depends on whether an ads target group is set.
                Sprite logo = string.IsNullOrEmpty(OBTAVELSettings.settings.ads_target_group) ? hippoLogo : otherLogo;
                element.Init(this.marketIcon, logo, this.openSprite, this.isReadyToOpen);
            }
            {
                element.OnOpenMarket = OnOpenMarket;
                element.OnOpenCard = OnOpenCard;
                // SetContent may be called twice, first from the icon cache and then from the
                // download.
                contentAds.LoadContent(contentIndex, element.SetContent);
            }

            return element;
        }

        private void OnApplicationPause(bool pause) {
            // The first resume after a store visit hides the box and moves on.
            if (this.isMarketOpen && !pause) {
                this.gameObject.SetActive(false);
                adsBox.SwitchToNextScene();
            }
        }
        public bool OnOpenMarket(string alias) {
            // Only the first store visit is allowed; later cards are refused.
            if (this.isMarketOpen) {
                return false;
            }
            this.isMarketOpen = true;
            return true;
        }
        private void OnOpenCard() {
            // Waits until every card is open. The last card to open turns the blocker into a tap
            // target that leaves the box.
            for (int i = 0; i < elements.Length; i++) {
                if (!elements[i].isOpen) {
                    return;
                }
            }

            this.blocker.AddComponent<PointerClickHandler>()
                .OnClick(OnBlockerclick);
        }


        private void OnBlockerclick(PointerEventData eventData) {
            adsBox.SwitchToNextScene();
        }


        /// <summary>
        /// Звуки на разных языках которые подгружаются по умолчанию.
        /// </summary>
        [Serializable]
        public class LocalizationAudio {
            public Languages.Language lang;
            public AudioClip clip;
        }
    }
}
