namespace OBTAVEL.ADS.TargetAd {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Acts as its own coroutine, running one MoveNext per frame at end of frame while the banner
    /// is visible.
    /// </summary>
    public class BannerView : IDisposable, IEnumerator {

        /// <summary>
        /// The wait frame.
        /// </summary>
        private readonly WaitForEndOfFrame waitFrame = new WaitForEndOfFrame();

        /// <summary>
        /// The canvas object.
        /// </summary>
        private readonly GameObject canvasObj;

        /// <summary>
        /// The canvas.
        /// </summary>
        private readonly Canvas canvas;

        /// <summary>
        /// The install image.
        /// </summary>
        private readonly Image installImage;

        /// <summary>
        /// The icon image.
        /// </summary>
        private readonly Image iconImage;

        /// <summary>
        /// The background image.
        /// </summary>
        private readonly RawImage bgImage;

        /// <summary>
        /// The background image aspect.
        /// </summary>
        private readonly AspectRatioFitter bgAspectFitter;

        /// <summary>
        /// The name text.
        /// </summary>
        private readonly Text nameText;

        /// <summary>
        /// The banner transform.
        /// </summary>
        private readonly RectTransform bannerTran;

        /// <summary>
        /// The background transform.
        /// </summary>
        private readonly RectTransform bgTran;

        /// <summary>
        /// The install transform.
        /// </summary>
        private readonly RectTransform installTran;

        /// <summary>
        /// Occurs when on click.
        /// </summary>
        private Action OnClick;

        /// <summary>
        /// Occurs when on done.
        /// </summary>
        private Action OnDone;


        /// <summary>
        /// The update action.
        /// </summary>
        private Coroutine updateAction;

        /// <summary>
        /// The height of the background.
        /// </summary>
        private float bgHeight;

        /// <summary>
        /// The height of the banner.
        /// </summary>
        private float bannerHeight;

        /// <summary>
        /// The height of the current banner.
        /// </summary>
        private float currBannerHeight;

        /// <summary>
        /// The time in banner.
        /// </summary>
        private float time;

        /// <summary>
        /// The display duration.
        /// </summary>
        private float duration;

        /// <summary>
        /// The disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="OBTAVEL.ADS.TargetAd.BannerView"/> class.
        /// </summary>
        public BannerView() {
            canvasObj = CanvasConstructor.AddObject("BannerCanvas", OBTAVEL.ServiceContainer.gameObject.transform, out RectTransform canvasTrans);
            canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A very high sorting order keeps the banner above the game's own overlay canvases.
            canvas.sortingOrder = 32762;
            CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
            // Constant pixel size is used because SetSize already converts DP to pixels, so a
            // scaler must not scale again.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            canvasObj.AddComponent<GraphicRaycaster>();
            //add view
            GameObject viewGO = CanvasConstructor.AddObject("BannerView", canvasTrans, out bannerTran, new Vector4(0.5f, 0, 0.5f, 0.5f), Rect.zero, 0.5f, 0);
            viewGO.AddComponent<RawImage>().color = Color.gray;
            viewGO.AddComponent<PointerClickHandler>().OnClick(OnBannerClick);
            // The mask clips the taller, scrolling background and the growing banner height to the
            // banner rect.
            viewGO.AddComponent<Mask>();
            //Add bg and buttons
            CanvasConstructor.AddObject("Background", bannerTran, out bgTran, new Vector4(0, 0, 1, 0), new Rect(0, 0, 0, 10), 0.5f, 0);
            GameObject bgGO = CanvasConstructor.AddObject("bg", bgTran, new Vector4(0, 0, 1, 1), Rect.zero, 0.5f, 0);
            bgImage = bgGO.AddComponent<RawImage>();
            bgImage.color = new Color(0.67f, 0.67f, 0.67f);
            bgAspectFitter = bgGO.AddComponent<AspectRatioFitter>();
            //Icon
            GameObject iconGo = CanvasConstructor.AddObject("Icon", bannerTran, new Vector4(0.02f, 0.01f, 0.19f, 0.98f), Rect.zero, 0.5f, 0.5f);
            iconImage = iconGo.AddComponent<Image>();
            iconImage.preserveAspect = true;
            //Install
            GameObject installGO = CanvasConstructor.AddObject("Install", bannerTran, out installTran, new Vector4(0.81f, 0.21f, 0.99f, 0.99f), Rect.zero, 0.5f, 0.5f);
            installImage = installGO.AddComponent<Image>();
            installImage.preserveAspect = true;
            //app name
            nameText = CanvasConstructor.AddText(bannerTran, new Vector4(0.2f, 0, 0.8f, 1), Rect.zero, 0.5f, 0.5f);
            nameText.gameObject.AddComponent<Outline>();
            nameText.color = Color.white;
            nameText.resizeTextMaxSize = 100;
            string marketName = ViewResources.GetMarketName();
            if (!string.IsNullOrEmpty(marketName)) {
                Text market = CanvasConstructor.AddText(bannerTran, new Vector4(0.8f, 0f, 1, 0.19f), Rect.zero, 0.5f, 0.5f);
                market.gameObject.AddComponent<Outline>();
                market.text = marketName;
                market.color = Color.white;
            }
            //disable
            canvasObj.SetActive(false);
        }
        /// <summary>
        /// Change position anchors.
        /// </summary>
        /// <param name="newPosition">New position.</param>
        public void SetAnchor(AdPosition newPosition) {
            if (disposed) {
                Debug.LogError("OBTAVEL Target Ads Banner disposed already but you try set anchor");
                return;
            }
            float positionX = 0;
            switch (newPosition) {
                case AdPosition.Left   : //Left
                case AdPosition.UpLeft : //Left - up
                case AdPosition.DnLeft : //Left - down
                    positionX = 0;
                    break;
                case AdPosition.Right  : //Right
                case AdPosition.UpRight: //Right - up
                case AdPosition.DnRight: //Right - down
                    positionX = 1;
                    break;
                case AdPosition.Center  : //Center
                case AdPosition.UpCenter: //Center - up
                case AdPosition.DnCenter: //Center - down
                    positionX = 0.5f;
                    break;
            }
            float positionY = 0.5f;
            switch (newPosition) {
                case AdPosition.UpLeft  :
                case AdPosition.UpCenter:
                case AdPosition.UpRight :
                    positionY = 1;
                    break;
                case AdPosition.Center:
                case AdPosition.Left  :
                case AdPosition.Right :
                    positionY = 0.5f;
                    break;
                case AdPosition.DnLeft  :
                case AdPosition.DnCenter:
                case AdPosition.DnRight :
                    positionY = 0;
                    break;
            }
            Vector2 newAnchor = new Vector2(positionX, positionY);
            // Anchors and pivot are set to one point, so the banner's size comes only from
            // sizeDelta and it grows away from the chosen edge.
            bannerTran.anchorMin = newAnchor;
            bannerTran.anchorMax = newAnchor;
            bannerTran.pivot = newAnchor;
        }
        /// <summary>
        /// Change size of banner.
        /// </summary>
        /// <param name="size">Size.</param>
        public void SetSize(AdSize size) {
            Vector2 pixSize = TargetAdManager.ConvertDPToPixel(size);
            bannerHeight = pixSize.y;
            // Only the target height is stored here; the visible height is animated toward it in
            // MoveNext.
            bannerTran.sizeDelta = new Vector2(pixSize.x, currBannerHeight);
        }
        /// <summary>
        /// Set banner content.
        /// </summary>
        /// <param name="OnClick">Second provided action.</param>
        /// <param name="appName">Display app name.</param>
        /// <param name="appIcon">Display app icon.</param>
        /// <param name="installIcon">Provided install icon.</param>
        /// <param name="backgroundImage">Display background image.</param>
        public void SetContent(Action OnClick, string appName, Sprite appIcon, Sprite installIcon, byte[] backgroundImage) {
            if (disposed) {
                Debug.LogError("OBTAVEL Target Ads Banner disposed already but you try set new content");
                return;
            }
            this.OnClick = OnClick;
            nameText.text = appName;
            iconImage.sprite = appIcon;
            installImage.sprite = installIcon;
            time = 0;
            //Background
            // The texture made for the content before is destroyed, as nothing else holds it.
            if (bgImage.texture) {
                UnityEngine.Object.Destroy(bgImage.texture);
            }
            bool hasBackground = false;
            if (backgroundImage != null && backgroundImage.Length > 0) {
                try {
                    bgImage.gameObject.SetActive(true);
                    // Texture creation may throw on bad bytes; the banner then falls back to
                    // having no background.
                    Texture2D background = Texture2DUtils.Create(backgroundImage, TextureFormat.RGB24);
                    bgAspectFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                    Vector2 bgSize = background.texelSize;
                    // texelSize is 1/width by 1/height, so y/x equals width/height. For example,
                    // 1/500 divided by 1/1000 gives 2.
                    bgAspectFitter.aspectRatio = bgSize.y / bgSize.x;
                    bgImage.texture = background;
                    // A height of 0 means "measure after layout"; -1 means there is no background
                    // to scroll.
                    bgHeight = 0;
                    hasBackground = true;
                } catch(Exception e) {
                    Utils.LogException(e, "Read texture");
                }
            }
            if (!hasBackground) {
                bgImage.gameObject.SetActive(false);
                bgHeight = -1;
            }
        }
        /// <summary>
        /// Sets the visible.
        /// </summary>
        /// <param name="visible">If set to <c>true</c> visible.</param>
        public void SetVisible(bool visible) {
            if (disposed) {
                Debug.LogError("OBTAVEL Target Ads Banner disposed already but you try set visible");
                return;
            }
            // The canvas is toggled before the coroutine starts or stops, so the first animated
            // frame is drawn already active.
            canvasObj.SetActive(visible);
            if (visible) {
                if (updateAction == null) {
                    updateAction = CoroutineHandler.Start(this, false);
                }
            } else {
                CoroutineHandler.Stop(updateAction);
                updateAction = null;
                //Reset height
                currBannerHeight = 0;
                bannerTran.sizeDelta = new Vector2(bannerTran.sizeDelta.x, currBannerHeight);
            }
        }
        /// <summary>
        /// Sets the duration time and reaction after duration.
        /// </summary>
        /// <param name="duration">Duration.</param>
        /// <param name="OnDone">Work after done.</param>
        public void SetDuration(float duration, Action OnDone) {
            if (OnDone == null) {
                // With no callback the timer is switched off entirely, whatever duration was
                // passed.
                this.duration = 0;
                this.OnDone = null;
            } else {
                this.duration = duration;
                this.OnDone = OnDone;
            }
        }
        /// <Docs>Destroy all banner objects.</Docs>
        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose() {
            if (!disposed) {
                // Destroying the canvas removes every child built in the constructor, but not the
                // background texture; the flag makes repeated calls harmless.
                if (bgImage.texture) {
                    UnityEngine.Object.Destroy(bgImage.texture);
                }
                UnityEngine.Object.Destroy(canvasObj);
                disposed = true;
            }
        }
        //Call by banner click
        private void OnBannerClick(PointerEventData data) {
            if (OnClick != null) {
                OnClick();
            }
        }
        /// <summary>
        /// Sets the height of the background.
        /// </summary>
        private void SetBackgroundHeigh() {
            if (bgAspectFitter) {
                // The size is read after the aspect fitter has run. If it is still not positive,
                // the background stays fixed at -1 so it is not measured again.
                bgHeight = bgAspectFitter.GetComponent<RectTransform>().sizeDelta.y;
                if (bgHeight > 0) {
                    return;
                }
            }
            bgHeight = -1;
        }
        #region IEnumerator

        object IEnumerator.Current {
            get { return waitFrame; }
        }
        bool IEnumerator.MoveNext() {
            if (disposed) {
                // Returning false ends the coroutine after disposal, and clearing the handle lets
                // SetVisible start a new one.
                updateAction = null;
                return false;
            }
            float deltaTime = Time.unscaledDeltaTime;
            time += deltaTime;
            if (bgHeight > 0) {
                //Move background
                float step = bgHeight - bannerHeight;
                // Scrolls through the overflow and back. For example, a 300 px background in a 100
                // px banner gives step 200 and a full sweep every 5 seconds.
                bgTran.anchoredPosition = new Vector2(0, -Mathf.PingPong(time * step * 0.2f, step));
            }
            //Pulse install icon
            float installSize = bannerHeight * 0.08f;
            // sizeDelta is relative to the anchors, so negative values shrink the icon. For a 100
            // px banner it pulses between 0 and -16 px.
            float installAmount = Mathf.PingPong(time * installSize, installSize) * -2f;
            installTran.sizeDelta = new Vector2(installAmount, installAmount);
            //Update size
            if (currBannerHeight != bannerHeight) {
                //Change height animate
                currBannerHeight = Mathf.MoveTowards(currBannerHeight, bannerHeight, deltaTime * bannerHeight * 2);
                bannerTran.sizeDelta = new Vector2(bannerTran.sizeDelta.x, currBannerHeight);
            } else if (bgHeight == 0) {
                SetBackgroundHeigh();
            }
            //Clean up timer
            if (duration > 0 && OnDone != null && time > duration) {
                // The callback is cleared before it is invoked, so it fires only once even if it
                // re-enters this class.
                Action innerAction = OnDone;
                OnDone = null;
                innerAction();
            }
            return true;
        }
        void IEnumerator.Reset() {}
        #endregion
    }
}
