/*
 * Drives one card in the children-games box. The card starts face down, a first click flips it
 * with a two-stage rotation and reveals the game icon, and a later click opens the store link for
 * that game. The owner wires it up through Init, SetContent and the two delegates. OnOpenMarket
 * can refuse the store visit, and OnOpenCard hears each reveal.
 */
using OBTAVEL.NetworkRequest;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL.PopularNotify {
    [DisallowMultipleComponent]
    public class HomeAdsChildrenElem : MonoBehaviour {
        #region Events
        /// <summary>
        /// Returning false blocks the store visit; when unset, the visit is allowed.
        /// </summary>
        public Func<string, bool> OnOpenMarket;
        public Action OnOpenCard;
        #endregion

        #region Public fields
        public Image gameIcon;
        public Image panelIcon;
        public Image glassIcon;
        public CanvasGroup contentGroup;
        public Image marketIcon;
        public ParticleSystem lightParticle;
        public Button button;
        #endregion

        #region Private fields
        private string targetAlias = string.Empty;
        private Sprite openSprite;
        #endregion

        #region Settings
        public bool isOpen { get; set; }
        #endregion

        public void Init(
                Sprite marketIcon, Sprite closedSprite,
                Sprite openSprite, bool isReadyToOpen
            ) {

            // Each call adds another listener, so Init is meant to run once per card.
            button.onClick.AddListener(OnPointerClick);

            if (marketIcon) {
                this.marketIcon.sprite = marketIcon;
                this.marketIcon.color = Color.white;
            } else {
                // With no market sprite the badge is made fully transparent rather than hidden.
                this.marketIcon.color = Color.clear;
            }

            this.panelIcon.sprite = closedSprite;
            this.openSprite = openSprite;

            button.interactable = isReadyToOpen;
        }
        public void SetContent(string alias, Sprite icon) {
            if (icon) {
                gameIcon.sprite = icon;
                targetAlias = alias;
            } else {
                // A missing icon hides the whole card, and the alias stays empty, so a click never
                // opens a store link.
                this.gameObject.SetActive(false);
            }
        }

        public void OnPointerClick() {
            if (isOpen) {
                if (targetAlias.Length > 0 && (OnOpenMarket == null || OnOpenMarket(targetAlias))) {
                    // Disabled first so that repeated taps cannot open the store again.
                    button.interactable = false;
                    string referralKey;
                    // The referral key follows the actual launch intent, not the one-shot flag in
                    // HomeAdsBaseOffer, which may already be reset by the time of the click.
                    if (NativeNotifications.GetLaunchIntent() == HomeAdsBaseOffer.ACTION_OPEN_NOTIFY) {
                        referralKey = "ChildrenBoxPush";
                    } else {
                        referralKey = "ChildrenBox";
                    }

                    AnalyticsManager.Log(AnalyticsEvents.OBTAVEL_PROMOTION.ToString(), new Dictionary<string, object> {
                        { referralKey, targetAlias },
                        { "Platform", Application.platform.ToString() }
                    });

                    Application.OpenURL(ConstSettings.GetUTMLink(targetAlias, referralKey));
                }
            } else {
                // Locked until the flip finishes, when the coroutine enables it again.
                button.interactable = false;
                StartCoroutine(OpenContentAction());
            }
        }

        IEnumerator OpenContentAction() {
            yield return new WaitForSeconds(0.2f);

            RectTransform transform = this.GetComponent<RectTransform>();
            Vector3 currRotate = transform.localEulerAngles;
            // Turns at 720 degrees per second, about an eighth of a second to edge-on. At 60 fps
            // that is 12 degrees a frame, so the loop ends at 96 rather than exactly 90.
            while (currRotate.y < 90) {
                currRotate.y += Time.deltaTime * 720;
                transform.localEulerAngles = currRotate;
                yield return null;
            }

            // The face is swapped while the card is edge-on, so the change cannot be seen.
            if (targetAlias.Length > 0) {
                panelIcon.sprite = openSprite;
                contentGroup.alpha = 1;
                glassIcon.color = new Color32(255, 255, 255, 170);
            }

            while (currRotate.y > 0) {
                currRotate.y -= Time.deltaTime * 720;
                transform.localEulerAngles = currRotate;
                yield return null;
            }
            // Snaps to zero because the last step lands below it.
            transform.localEulerAngles = Vector3.zero;

            button.interactable = true;

            // A card with no alias flips back still closed, and a further click plays the flip
            // again.
            if (targetAlias.Length > 0) {
                lightParticle.gameObject.SetActive(true);
                isOpen = true;

                if (OnOpenCard != null) {
                    OnOpenCard();
                }
            }
        }
    }
}
