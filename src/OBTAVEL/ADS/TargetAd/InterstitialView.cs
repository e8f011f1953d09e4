/*
 * Builds and runs a full-screen interstitial ad on the shared UI canvas. It shows a video with
 * mute and close buttons, a progress bar and an install panel, and ends on a static promo image
 * with an optional restart button. The instance is its own coroutine: once passed to
 * CoroutineHandler.Start it ticks once per real-time second to count secondsLeft down, unlocks
 * closing at zero, and from then on runs every frame to update the progress bar. staticMode
 * switches every handler between video playback and the end screen. The close button's
 * PointerClickHandler also hosts the panel, button and alpha animation coroutines, so
 * CreateCloseButton (called from Play or ShowStaticOnly) must run before any of them start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using OBTAVEL;

namespace OBTAVEL.ADS.TargetAd
{
    /// <summary>
    /// Implements IEnumerator so CoroutineHandler can drive the countdown directly through Current
    /// and MoveNext; Reset does nothing.
    /// </summary>
    public sealed class InterstitialView : IEnumerator
	{ 
        /// <summary>
        /// Shared duration in seconds for the panel, button and alpha animations. Each one divides
        /// its total distance by this value to get a speed, so it takes about 0.7 s however far it
        /// has to move.
        /// </summary>
        const float openInterDuration = 0.7f;
        /// <summary>
        /// Side of the landscape install button, also used as the right margin kept clear for it
        /// beside the name and store texts.
        /// </summary>
        const float btnSizeinstal = 130;
        /// <summary>
        /// Touch size of the mute and close buttons as a fraction of canvas height; the btnVisible
        /// constants size the smaller drawn square inside. On a 1920-tall portrait canvas: 0.0822 ×
        /// 1920 ≈ 158 units to touch, 0.0486 × 1920 ≈ 93 units drawn.
        /// </summary>
        const float btnSizeYScalePortrait = 0.0822f;
        const float btnVisibleSizeYScalePortrait = 0.0486f;
        const float btnSizeYScaleHorizontal = 0.11f;
        const float btnVisibleSizeYScaleHorizontal = 0.065f;

		/// <summary>
		/// Set by Destroy. Public entry points and MoveNext check it and return early once it is
		/// true.
		/// </summary>
		public bool disposed = false;

		public VideoPlayer videoPlayer;
        /// <summary>
        /// Created by CreateCloseButton and kept disabled until the countdown ends. Its
        /// MonoBehaviour also hosts the animation coroutines, so StopAllCoroutines on it cancels
        /// every running animation.
        /// </summary>
        public PointerClickHandler closeButton;		
        
        CachedApp cachedApp;
        Action closedAction;
        Action<PointerEventData> clickAction;
        bool isPortrait = false;
        /// <summary>
        /// Paid at most once. OnVideoCompleted clears it after calling it, and PressClose clears it
        /// before a skip.
        /// </summary>
        Action onRewarded;
        Action onRestart;
        /// <summary>
        /// Kept so Play can unsubscribe it from prepareCompleted and OnVideoError can still report
        /// a shown ad.
        /// </summary>
        VideoPlayer.EventHandler onShownCallback;

        /// <summary>
        /// Countdown state. Above zero the countdown is still running; at 0 the next tick shows X
        /// and enables closing; at -1 closing is allowed and the coroutine runs every frame.
        /// </summary>
        int secondsLeft;
        /// <summary>
        /// Screen.sleepTimeout as it was before playback changed it; RestoreSleepTimeout writes it
        /// back.
        /// </summary>
        int screenSleepDelay;
        /// <summary>
        /// True while no video plays: static-only content, after the video ends or is skipped, or
        /// after a playback error. RestartVideo clears it.
        /// </summary>
        bool staticMode;

        /// <summary>
        /// Handles kept so ShowInfoGroup, HideInfoGroup and Destroy can stop a running countdown,
        /// fade or delayed hide before starting another.
        /// </summary>
        Coroutine mainAction;
        Coroutine visibleInfoGroupAction;
        Coroutine bottomPanelDelay;

        /// <summary>
        /// Fades the whole install panel; it exists only after CreateInstallPanel.
        /// </summary>
        CanvasGroup infoGroup;
        Text closeTimer;
        RawImage rawView;
        RawImage rawBgView;
        Image promoImage;
        /// <summary>
        /// Created only in portrait; the panel animation rewrites its cell size and padding on open
        /// and close.
        /// </summary>
        GridLayoutGroup panelGridLayout;
        
        GameObject muteButtonObj;
        GameObject muteButtonIndicatorObj;
        GameObject videoContainerObj;

        /// <summary>
        /// Это что бы выполнить дочерние пункты Install анимацию
        /// </summary>
        RectTransform rootRect;
        RectTransform progressRect;
        RectTransform promoRect;
        RectTransform installButtonRect;
        RectTransform bottomPanelRect;
        RectTransform nameRect;
        RectTransform marketInfoRect;
        RectTransform restartButtonRect;

        public InterstitialView(CachedApp cachedApp, Action closed, Action<PointerEventData> click, int delaySeconds, AdContent content)
        {
            this.cachedApp = cachedApp;
            this.closedAction = closed;
            this.clickAction = click;
            // Static-only content starts on the end screen, so Play later returns immediately and
            // no video controls are built.
            if (content == AdContent.StaticOnly)
            {
                staticMode = true;
            }

            // Orientation is fixed once here from the canvas size; every later layout branch reads
            // this value.
            isPortrait = ServiceContainer.canvas.sizeDelta.x < ServiceContainer.canvas.sizeDelta.y;
            this.secondsLeft = delaySeconds;
            // Captured now as well as in Play, so RestoreSleepTimeout has a value even if Play
            // never runs.
            screenSleepDelay = Screen.sleepTimeout;

            //Создаем контейнер
            GameObject root = CanvasConstructor.AddObject("HomeVideo", ServiceContainer.canvas, out rootRect, new Vector4(0, 0, 1, 1));            
            RawImage bg = root.AddComponent<RawImage>();
            bg.color = new Color(0.4f, 0.4f, 0.4f);

            // Promo holder stretched over the root. ShowPromoAnimation adds the promo Image to it,
            // and the restart button is created as its child.
            CanvasConstructor.AddObject("Promo", rootRect, out promoRect, new Vector4(0, 0, 1, 1), Rect.zero, 0.5f, 1);

            if (staticMode)
            { //Если статик режим
                // In static mode a tap anywhere on the root reports the click. CreateInstallPanel
                // relies on this and adds no panel click handler in that mode.
                root.AddComponent<PointerClickHandler>().OnClick(click);
            }
        }
        void RestartVideo(PointerEventData eventData = null)
        {
            // Hidden at once so it cannot be pressed again while the video re-prepares.
            restartButtonRect.gameObject.SetActive(false);
            staticMode = false;
            // Playback resumes in OnVideoRestartCompleted, which unsubscribes itself after one
            // call.
            videoPlayer.prepareCompleted += OnVideoRestartCompleted;
            // The next ticks show 1, then X. The tick at 1 drops the value to 0, waits one second,
            // then the tick at 0 drops it to -1, so closing unlocks about a second after the
            // restart.
            this.secondsLeft = 1;

            //Скрываем инфу
            DelayedCallHandler.Invoke(this, HideInfoGroup, 5f, true);

            //Прячем панельку с кнопкой
            float bottomPanelHeihgt = CalculateBottomPanelHeight();
            // Cancels animations still running on the host, including the 15-second sleep-timeout
            // wait from OnVideoCompleted, before shrinking the panel.
            closeButton.StopAllCoroutines();
            // visible = false animates the panel from its open end-screen height back to the
            // normal bottom-panel height.
            closeButton.StartCoroutine(DOSizeBottomPanel(false, bottomPanelHeihgt));

            //Прячем промку
            if (promoImage)
            {
                closeButton.StartCoroutine(DOAlpha(promoImage, 0, openInterDuration));
                // The fading promo stops taking raycasts, so taps reach the video overlay again.
                promoImage.raycastTarget = false;
            }

            //Заново препаерим
            videoPlayer.Prepare();
        }
        public void CreateVideoView(VideoPlayer.EventHandler onShown, Action onRewarded, Action onRestart)
        {
            if (disposed == true) return;

            //Инициализируем плеер
			videoPlayer = rootRect.gameObject.AddComponent<VideoPlayer>();
            videoPlayer.playOnAwake = false;
            // Reads from the cached file path and renders into a texture that rawView and
            // rawBgView both display.
            videoPlayer.source = VideoSource.Url;
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer.errorReceived += OnVideoError;

            videoPlayer.url = cachedApp.GetVideoPathOrNull();
			// Reaching the loop point switches to the end screen; an error switches to the
			// static-only view.
			videoPlayer.loopPointReached += OnVideoCompleted;
            this.onRewarded = onRewarded;
            this.onRestart = onRestart;
            this.onShownCallback = onShown;

            // The caller hears about the first preparation here. Play removes this handler, so a
            // re-prepare from RestartVideo does not fire it again.
            videoPlayer.prepareCompleted += onShownCallback;

            RectTransform videoRect;
            //Создаем контейнер для видоса и подложки снизу
            videoContainerObj = CanvasConstructor.AddObject("VideoContainer", rootRect, out videoRect, new Vector4(0, 0, 1, 1));     
            // Moved first among the root's children, so it draws beneath the promo holder and
            // every control added later.
            videoRect.SetAsFirstSibling();
 
            GameObject bgVideo = CanvasConstructor.AddObject("Video bg", videoRect, new Vector4(0, 0, 1, 1));            
            rawBgView = bgVideo.AddComponent<RawImage>();           

            //Создаем подложку задника
            GameObject videoContent = CanvasConstructor.AddObject("Video blur", videoRect, new Vector4(0, 0, 1, 1));            
            RawImage bg = videoContent.AddComponent<RawImage>();
            // 150 × 0.00392 ≈ 150 / 255, so the overlay is black at about 59 % opacity. The
            // multiply turns a 0–255 alpha into Unity's 0–1 range.
            bg.color = new Color(0, 0, 0, 150 * 0.00392f);
            // This dimming layer receives taps on the video and toggles the info panel.
            videoContent.AddComponent<PointerClickHandler>().OnClick(TapOnVideo);

            RectTransform viewRect;
            GameObject original = CanvasConstructor.AddObject("Video view", videoRect, out viewRect);            
            rawView = original.AddComponent<RawImage>();   
            // The video view sits above the dimming layer and ignores raycasts, so taps fall
            // through to the layer's handler.
            rawView.raycastTarget = false;
            // Hidden until Play or a restart starts playback.
            videoContainerObj.SetActive(false);

            // Bar 7 units tall along the bottom. MoveNext sets its anchorMax.x to the fraction
            // played, so it widens as the video runs.
            GameObject progressObj = CanvasConstructor.AddObject("progress", rootRect, out progressRect, Vector4.zero, new Rect(0, 0, 0, 7), 0.5f, 0);            
            RawImage image = progressObj.AddComponent<RawImage>();
            // Cyan at 0.2 × 255 × 0.00392 ≈ 0.2 alpha.
            image.color = new Color(0, 0.9f, 1f, 0.2f * 255 * 0.00392f);

            Sprite sprite = ViewResources.LoadRestartIcon();
            // Without the sprite no restart button exists; the animations check restartButtonRect
            // before showing it.
            if (sprite)
            {
                GameObject restartObj = CanvasConstructor.AddObject("RestartBtn", promoRect, out restartButtonRect);
                restartObj.AddComponent<UnityEngine.UI.Image>().sprite = sprite;
                restartObj.AddComponent<PointerClickHandler>().OnClick(RestartVideo);
                restartObj.AddComponent<Outline>();
                restartObj.SetActive(false);                
            }

            // Preparation starts on the next frame through NextFrameCall, not inside this call.
            NextFrameCall.Add(videoPlayer.Prepare);
		}

        void OnVideoCompleted(VideoPlayer source = null)
        {
            // Returns when already on the end screen, so this runs once per playback.
            if (staticMode) return;

            //Переключаем в статик мод и дезактивируем время
            staticMode = true;
            if (muteButtonObj)
            {
                muteButtonObj.SetActive(false);
            }
            videoContainerObj.SetActive(false);
            videoPlayer.Stop();
            // Zero anchorMax collapses the progress bar to nothing.
            progressRect.anchorMax = Vector3.zero;

            //Показываем инфу нижней панельки            
            ShowInfoGroup();
            //Проигрываем анимацию промки
            ShowPromoAnimation();

            //Экран выключаем через 15 секунд
            closeButton.StartCoroutine(new CoroutineHandler.Wait(15f, RestoreSleepTimeout));
            if (this.onRewarded != null)
            {
                this.onRewarded();
            }
            this.onRewarded = null;
        }

        void OnVideoError(VideoPlayer source, string error)
        {
            // Clearing the reference keeps the animations from showing a restart button for a
            // video that failed.
            restartButtonRect = null;
            // Closing unlocks after about one second (tick 1 → 0, one-second wait, tick 0 → -1).
            secondsLeft = 1;
            ShowStaticOnly();
            // onShown gets a null player, so the caller still learns the ad is on screen, now as
            // the static view.
            if (this.onShownCallback != null)
            {
                this.onShownCallback(null);
            }
        }

        void OnVideoRestartCompleted(VideoPlayer video)
        {
            // One-shot handler: removes itself so later preparations do not replay it.
            videoPlayer.prepareCompleted -= OnVideoRestartCompleted;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //Включаем звук и вапзаем видос
            if (muteButtonObj)
            {
                muteButtonObj.SetActive(true);
                muteButtonIndicatorObj.SetActive(true);
                // Always restarts with sound on and the indicator shown, whatever the mute state
                // was before.
                videoPlayer.SetDirectAudioMute(0, false);
            }
            
            videoContainerObj.SetActive(true);
            videoPlayer.Play();
            // Textures are read from the player again after re-preparation.
            rawView.texture = videoPlayer.texture;
            rawBgView.texture = videoPlayer.texture;

            if (this.onRestart != null)
            {
                this.onRestart();
            }
            
            // Shows the value RestartVideo set, unless a tick has already moved it on.
            UpdateTimer();            
        }

        #region ..:: Play ::..
        /// <summary>
        /// Создаем кнопочки и плей
        /// </summary>
        public void Play()
        {
            // Does nothing after Destroy or in static mode, which covers static-only content and
            // an earlier error.
            if (disposed == true || staticMode == true) return;

            //Выключаем ослик
            screenSleepDelay = Screen.sleepTimeout;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //Прячем лоадинг окно
            ServiceFade.HideLoadingUI();

            //Убираем колбек
            videoPlayer.prepareCompleted -= onShownCallback;
            videoPlayer.Play();

            Sprite grayBG = Resources.Load<Sprite>("HomeAds/btnBg");
            Sprite muteGround = Resources.Load<Sprite>("HomeAds/btnMuteGround");
            Sprite muteSprite = Resources.Load<Sprite>("HomeAds/btnMuteOn");
            //Создаем кнопку мьют только если на ней текущие спрайты
            if (muteGround && muteSprite)
            {
                // Anchored to the top-left with a centred pivot, offset by half its size. On a
                // 1080-tall landscape canvas: 0.11 × 1080 = 118.8 units, centred 59.4 units in
                // from each edge.
                float buttonSize = ServiceContainer.canvas.sizeDelta.y * (isPortrait ? btnSizeYScalePortrait : btnSizeYScaleHorizontal);
                float offset = buttonSize * 0.5f;
                RectTransform muteRect;
                muteButtonObj = CanvasConstructor.AddObject("MuteVideo", rootRect, out muteRect, new Vector4(0, 1, 0, 1), new Rect(offset, -offset, buttonSize, buttonSize), 0.5f, 0.5f);
                RawImage bg = muteButtonObj.AddComponent<RawImage>();
                bg.color = Color.clear;
                muteButtonObj.AddComponent<PointerClickHandler>().OnClick(MuteToggle);

                float groundSize = ServiceContainer.canvas.sizeDelta.y * (isPortrait ? btnVisibleSizeYScalePortrait : btnVisibleSizeYScaleHorizontal);
                // The drawn square sits 0.6 of its own size in from the touch area's top-left
                // corner.
                float offsetGround = groundSize * 0.6f;
                RectTransform muteIndicatorRect;
                GameObject muteVisible = CanvasConstructor.AddObject("MuteVisible", muteRect, out muteIndicatorRect, new Vector4(0, 1, 0, 1), new Rect(offsetGround, -offsetGround, groundSize, groundSize), 0.5f, 0.5f);
                muteVisible.AddComponent<Image>().sprite = grayBG;

                GameObject muteGroundObj = CanvasConstructor.AddObject("MuteGround", muteIndicatorRect, new Vector4(0, 0, 1, 1), Rect.zero, 0.5f, 0.5f);
                muteGroundObj.AddComponent<UnityEngine.UI.Image>().sprite = muteGround;

                muteButtonIndicatorObj = CanvasConstructor.AddObject("MuteIndicator", muteIndicatorRect, new Vector4(0, 0, 1, 1), Rect.zero, 0.5f, 0.5f);

                muteButtonIndicatorObj.AddComponent<UnityEngine.UI.Image>().sprite = muteSprite;
            }

            CreateCloseButton(grayBG);
            videoContainerObj.SetActive(true);

            Texture texture = videoPlayer.texture;
            AspectRatioFitter fitter = rawView.gameObject.AddComponent<AspectRatioFitter>();
            fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            // The front view fits inside the container, keeping the whole frame with bars. The
            // background copy uses EnvelopeParent with the same ratio, so it fills those bars
            // behind the dimming layer.
            fitter.aspectRatio = (float)texture.width / texture.height;

            AspectRatioFitter bgFitter = rawBgView.gameObject.AddComponent<AspectRatioFitter>();
            bgFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
            bgFitter.aspectRatio = fitter.aspectRatio;
            rawView.texture = texture;
            rawBgView.texture = texture;

            // The countdown never outlasts the clip. A 5 s delay with a 300-frame, 30 fps clip
            // stays 5; a 10 s delay with a 180-frame, 30 fps clip becomes 6.
            this.secondsLeft = Math.Min(this.secondsLeft, Mathf.RoundToInt(videoPlayer.frameCount / videoPlayer.frameRate));
            UpdateTimer();

            // Starts this object as its own countdown coroutine.
            mainAction = CoroutineHandler.Start(this);            
        }

        public void CreateCloseButton(Sprite btnGroundSprite)
        {
            float buttonSize = ServiceContainer.canvas.sizeDelta.y * (isPortrait ? btnSizeYScalePortrait : btnSizeYScaleHorizontal);
            float offset = buttonSize * 0.5f;
            RectTransform closeBtnRect;
            // Vector4.one anchors it to the top-right corner, so the negative offsets pull its
            // centre inward by half the button size.
            GameObject closeButtonObj = CanvasConstructor.AddObject("CloseBtn", rootRect, out closeBtnRect, Vector4.one, new Rect(-offset, -offset, buttonSize, buttonSize), 0.5f, 0.5f);            
            RawImage bg = closeButtonObj.AddComponent<RawImage>();
            bg.color = Color.clear;            

            this.closeButton = closeButtonObj.AddComponent<PointerClickHandler>();
            closeButton.OnClick(PressClose);            
            // Taps are ignored until MoveNext enables the handler at zero; PressClose also checks
            // the countdown.
            this.closeButton.enabled = false;

            float groundSize = ServiceContainer.canvas.sizeDelta.y * (isPortrait ? btnVisibleSizeYScalePortrait : btnVisibleSizeYScaleHorizontal);
            float offsetGround = groundSize * 0.6f;
            RectTransform closeTimerRect;
            GameObject closeVisible = CanvasConstructor.AddObject("CloseVisible", closeBtnRect, out closeTimerRect, Vector4.one, new Rect(-offsetGround, -offsetGround, groundSize, groundSize), 0.5f, 0.5f);
            closeVisible.AddComponent<UnityEngine.UI.Image>().sprite = btnGroundSprite;

            // The timer text fills the drawn square with a 5 % margin on each side, capped at size
            // 60.
            this.closeTimer = CanvasConstructor.AddText(closeTimerRect, new Vector2(0.05f, 0.05f), new Vector2(0.95f, 0.95f), 0);
            this.closeTimer.color = Color.white;
            closeTimer.resizeTextMaxSize = 60;
        }

        public void ShowStaticOnly()
        {
            Sprite grayBG = ViewResources.LoadBgButtonIcon();
            CreateCloseButton(grayBG);
            UpdateTimer();
            // Set before the coroutine starts, so MoveNext skips the progress bar and never reads
            // the video player here.
            staticMode = true;
            mainAction = CoroutineHandler.Start(this);
        }

        void RestoreSleepTimeout()
        {
            Screen.sleepTimeout = screenSleepDelay;
        }
        public void Destroy()
        {
            if (disposed == true) return;

            if (closeButton)
            {
                // Stops the animations hosted on the close button before its object is destroyed
                // along with the root.
                closeButton.StopAllCoroutines();
            }
            CoroutineHandler.Stop(mainAction);
            CoroutineHandler.Stop(visibleInfoGroupAction);
            // Destroying the root removes every object built here, including the VideoPlayer
            // component on it.
            UnityEngine.Object.Destroy(rootRect.gameObject);
            // Restores the timeout saved in the constructor or Play. HideInfoGroup returns early
            // once disposed is set.
            RestoreSleepTimeout();
            disposed = true;
        }
        #endregion        

        #region ..:: Interstitial event handler ::..
        void TapOnVideo(PointerEventData eventData = null)
        {
            // Acts only after CreateInstallPanel. Alpha exactly 1 means fully shown, so a tap
            // during a fade-in shows the panel rather than hiding it.
            if (bottomPanelRect)
            {
                if (infoGroup.alpha == 1)
                {
                    HideInfoGroup();
                }
                else
                {
                    ShowInfoGroup();
                }
            }
        }
        #endregion

        #region ..:: Bottom panel ::..
        /// <summary>
        /// Просчитываем размер нижней панели
        /// </summary>
        /// <returns></returns>
        float CalculateBottomPanelHeight()
        {
            //Высота равна исходной ширине
            if (rawView)
            {
                // After Play adds the FitInParent fitter, sizeDelta.y is the fitted height minus
                // the parent's, so half of it is one letterbox band. Example: a 16:9 video on a
                // 1080×1920 canvas fits at 607.5 tall, giving -1312.5 → 656.25, against 0.17 ×
                // 1920 = 326.4, so the result is 656.25.
                return Mathf.Max(rawView.rectTransform.sizeDelta.y * -0.5f, ServiceContainer.canvas.sizeDelta.y * 0.17f); ;
            }
            // Without a video view the panel is 17 % of canvas height.
            return ServiceContainer.canvas.sizeDelta.y * 0.17f;            
        }

        public void CreateInstallPanel()
        {
            if (disposed == true) return;

            float bottomPanelHeihgt = CalculateBottomPanelHeight();
            // Stretched along the bottom edge with the pivot at the bottom, so changing
            // sizeDelta.y grows the panel upward.
            GameObject installPanel = CanvasConstructor.AddObject("InstallPanel", rootRect, out bottomPanelRect, new Vector4(0, 0, 1, 0), new Rect(0, 0, 0, bottomPanelHeihgt), 0.5f, 0.0f);
            // During video the whole panel reports clicks. In static mode the root's handler from
            // the constructor covers that.
            if (!staticMode)
            {
                installPanel.AddComponent<PointerClickHandler>().OnClick(clickAction);
            }
            infoGroup = installPanel.AddComponent<CanvasGroup>();

            if (isPortrait)
            {
                Vector2 screenSize = ServiceContainer.canvas.sizeDelta;
                //Это под горизонтальные приложухи
                panelGridLayout = installPanel.AddComponent<GridLayoutGroup>();
                panelGridLayout.childAlignment = TextAnchor.UpperCenter;                
                panelGridLayout.cellSize = new Vector2(screenSize.x * 0.49f, bottomPanelHeihgt - 75);
                panelGridLayout.padding = new RectOffset(0, 0, 65, 0);
                panelGridLayout.spacing = new Vector2(0, screenSize.y * 0.018f);
            }
            RawImage panel = installPanel.AddComponent<RawImage>();
            // Black at alpha 100/255, about 39 %.
            panel.color = new Color32(0, 0, 0, 100);

            // Running left margin for the landscape texts: 10, plus the icon size if there is an
            // icon, plus 20 if there is a name.
            float accWidth = 10;
            if (cachedApp.icon)
            {
                GameObject icon = CanvasConstructor.AddObject("Icon", bottomPanelRect, new Vector4(0, 0, 0.5f, 1), new Rect(accWidth, 5, 0, -30), isPortrait ? 0.5f : 0, 0.5f);
                // The icon is square, limited by panel height and half the canvas width. A 326.4
                // panel on a 1080-wide canvas gives min(296.4, 540) = 296.4, so accWidth becomes
                // 306.4, then 326.4 after the name step.
                float iconSize = Math.Min(bottomPanelRect.sizeDelta.y - 30, ServiceContainer.canvas.sizeDelta.x * 0.5f);
                accWidth += iconSize;
                Image iconImage = icon.AddComponent<Image>();
                iconImage.preserveAspect = true;
                iconImage.sprite = cachedApp.icon;
            }

            RectTransform infoRect;
            GameObject info = CanvasConstructor.AddObject("info", bottomPanelRect, out infoRect, new Vector4(0, 0, 1, 1), Rect.zero, 0.5f, 0);            
            if (isPortrait)
            {
                VerticalLayoutGroup verticalPanel = info.AddComponent<VerticalLayoutGroup>();
                verticalPanel.padding = new RectOffset(0, 0, 0, 40);
            }                       

            if (!string.IsNullOrEmpty(cachedApp.name))
            {
                accWidth += 20;
                Rect nameInfoRect;
                if (isPortrait)
                {
                    nameInfoRect = new Rect(0, 0, 0, 60);
                }
                else
                {
                    // Landscape name sits right of the icon and stops 135 units short of the right
                    // edge, leaving room for the 130-unit install button.
                    nameInfoRect = new Rect(accWidth, -10, -accWidth - btnSizeinstal - 5, 60);
                }

                Text appName = CanvasConstructor.AddText(isPortrait ? bottomPanelRect : infoRect, new Vector4(0, 1, 1, 1), nameInfoRect, 0, 1);                
                this.nameRect = appName.GetComponent<RectTransform>();
                if (isPortrait)
                {
                    // Excluded from the grid so it stays a full-width title row across the top of
                    // the panel.
                    this.nameRect.gameObject.AddComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
                    appName.alignment = TextAnchor.MiddleCenter;
                }
                else
                {
                    appName.alignment = TextAnchor.UpperCenter;
                }
                
                appName.color = Color.white;
                appName.text = cachedApp.name;
                this.nameRect.gameObject.AddComponent<Outline>();
            }                 

            // Portrait buttons scale with the panel (43 % of its height), landscape ones use the
            // fixed 130.
            float square = isPortrait ? bottomPanelHeihgt * 0.43f : btnSizeinstal;
            GameObject installBtn = CanvasConstructor.AddObject("InstallBtn", isPortrait ? infoRect : bottomPanelRect, out installButtonRect, Vector4.one, new Rect(-square * 0.5f - 5, -20, square, square), 0.5f, 0.5f);            
            Image installBtnImage = installBtn.AddComponent<UnityEngine.UI.Image>();
            installBtnImage.preserveAspect = true;
            installBtnImage.sprite = ViewResources.LoadInstallIcon();
            installBtn.AddComponent<PointerClickHandler>().OnClick(clickAction);

            Rect marketInfoRectSize;
            if (isPortrait)
            {
                marketInfoRectSize = new Rect(0, 10, 0, 30);
            }
            else
            {
                marketInfoRectSize = new Rect(accWidth, 10, -accWidth - btnSizeinstal - 5, 30);
            }
            GameObject marketInfo = CanvasConstructor.AddObject("MarketInfo", infoRect, out marketInfoRect, new Vector4(0, 0, 1, 0), marketInfoRectSize, 0, 0);            
            if (isPortrait)
            {
                marketInfo.AddComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
            }
            HorizontalLayoutGroup horizontalPanel = marketInfo.AddComponent<HorizontalLayoutGroup>();
            
            horizontalPanel.childControlWidth = false;
            horizontalPanel.childForceExpandWidth = false;
            horizontalPanel.childAlignment = TextAnchor.LowerCenter;
            // The FREE label, store icon and store name line up in the horizontal group, which
            // keeps their own widths and aligns them to the bottom centre.
            Text freeLabel = CanvasConstructor.AddText(marketInfoRect, new Vector4(0, 0, 0, 0.4f), new Rect(0, 0, 140, 0), 0.5f, 0.5f);
            freeLabel.color = Color.white;
            freeLabel.text = "FREE";
            freeLabel.alignment = TextAnchor.LowerRight;

            string iconPath;
            // Only iOS and Android get a store icon and name; on any other platform the label
            // stands alone.
            switch (Utils.GetTargetPlatform())
            {
                case RuntimePlatform.IPhonePlayer: iconPath = "HomeAds/appStore"; break;
                case RuntimePlatform.Android: iconPath = "HomeAds/googleMarket"; break;   
                default:  iconPath = string.Empty; break;
            }

            if (!string.IsNullOrEmpty(iconPath))
            {
                Sprite marketSprite = Resources.Load<Sprite>(iconPath);
                if (marketSprite)
                {
                    GameObject marketIcon = CanvasConstructor.AddObject("MarketIcon", marketInfoRect, new Vector4(0, 0, 1, 1), new Rect(0, 0, 40, 0), 0.5f, 0.5f);
                    Image marketImage = marketIcon.AddComponent<Image>();
                    marketImage.preserveAspect = true;
                    marketImage.sprite = marketSprite;
                    string marketName = null;
                    switch (Utils.GetTargetPlatform())
                    {
                        case RuntimePlatform.IPhonePlayer: marketName = "App Store"; break;
                        case RuntimePlatform.Android: marketName = "Google Play"; break;
                        default: break;
                    }

                    if (!string.IsNullOrEmpty(marketName))
                    {
                        Text marketNameText = CanvasConstructor.AddText(marketInfoRect, Vector4.zero, new Rect(0, 0, 150, 0), 0.5f, 0.5f);
                        marketNameText.color = Color.white;
                        marketNameText.text = marketName;
                        marketNameText.resizeTextMaxSize = 23;
                        marketNameText.alignment = TextAnchor.LowerLeft;
                    }
                }
            }

            if (isPortrait)
            {
                // Portrait moves the button straight to its centred position; landscape moves it
                // only during the open animation.
                installButtonRect.anchoredPosition = GetTargetInstallPos(true, bottomPanelHeihgt);
            }            
        
            // In static mode the end-screen animation starts right away. During video the panel
            // hides itself after 3 s.
            if (staticMode)
            {
                ShowPromoAnimation();
            }
            else
            {
                bottomPanelDelay = DelayedCallHandler.Invoke(this, HideInfoGroup, 3f, true);
            }
        }
      
          

        #endregion
        
        void UpdateTimer()
        {
            // Zero shows X; positive values show the seconds left.
            if (secondsLeft == 0)
            { 
                closeTimer.text = "X";                            
            }
            else
            {
                closeTimer.text = secondsLeft.ToString();
            }
        }              

        void MuteToggle(PointerEventData data = null)
        {
            // Flips mute on audio track 0; the indicator is visible while sound is on.
            bool isMutted = !videoPlayer.GetDirectAudioMute(0);
            videoPlayer.SetDirectAudioMute(0, isMutted);
            muteButtonIndicatorObj.SetActive(!isMutted);
        }

        void PressClose(PointerEventData data = null)
        {
            // Ignored until the countdown has reached -1, or after Destroy.
            if (secondsLeft > -1 || disposed) return;
            if (staticMode)
            {              
                if (this.closedAction != null)
                {
                    this.closedAction();
                }
            }
            else
            {
                //Пропускаем видосик
                this.onRewarded = null;
                OnVideoCompleted(null);
                secondsLeft = 1;
            }
        }

        #region  Animation handling

        public void ShowPromoAnimation()
        {
            // Stops earlier animations first so two alpha or size tweens never fight over the same
            // target.
            closeButton.StopAllCoroutines();
            if (promoImage)
            {
                // A promo loaded earlier, for example before a restart, is faded back in and made
                // clickable again.
                closeButton.StartCoroutine(DOAlpha(promoImage, 1, openInterDuration));
                promoImage.raycastTarget = true;
            }
            else
            {
                Texture2D promo;
                // Built only when the image download succeeded and the file loads. Otherwise only
                // the panel animation runs.
                if (cachedApp.imageStatus == System.Net.HttpStatusCode.OK && Texture2DUtils.TryLoad(cachedApp.GetImagePathOrNull(), out promo, TextureFormat.RGBA32))
                {
                    GameObject promoObj = promoRect.gameObject;
                    promoImage = promoObj.AddComponent<Image>();
                    promoImage.preserveAspect = true;
                    // Starts fully transparent so DOAlpha can fade it in.
                    promoImage.color = new Color(1, 1, 1, 0);
                    int promoWidth = promo.width;
                    int promoHeight = promo.height;
                    promoImage.sprite = Sprite.Create(promo, new Rect(0, 0, promoWidth, promoHeight), new Vector2(0.5f, 0.5f));
                    AspectRatioFitter fitter = promoObj.AddComponent<AspectRatioFitter>();
                    fitter.aspectRatio = (float)promoWidth / promoHeight;
                    fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;

                    closeButton.StartCoroutine(DOAlpha(promoImage, 1, openInterDuration));
                }
            }
            // Runs on the next frame, so the promo's AspectRatioFitter has resized promoRect
            // before its size is read.
            NextFrameCall.Add(OpenInterAnimation);
        }

        void OpenInterAnimation()
        {
            bool isPromoImageActive = promoImage && promoRect;
            Vector2 panelSize = ServiceContainer.canvas.sizeDelta;
            // In portrait with a promo, the panel fills the band the FitInParent promo leaves
            // free. On a 1080×1920 canvas a square image fits at 1080, so sizeDelta.y = -840 and
            // height = 840. Otherwise the panel takes 40 % of canvas height, for example 432 on a
            // 1080-tall canvas.
            float height = (isPortrait && isPromoImageActive) ? -promoRect.sizeDelta.y : panelSize.y * 0.4f;            
            if (!isPortrait && restartButtonRect)
            {
                // Landscape places the restart button above centre. On a 1920×1080 canvas with a
                // square promo (sizeDelta.y = 0) its y is 0.3 × 1080 / 2 = 162.
                restartButtonRect.anchoredPosition = new Vector2(0, (panelSize.y * 0.3f + (isPromoImageActive ? promoRect.sizeDelta.y : 0)) * 0.5f);
            }
            closeButton.StartCoroutine(DOSizeBottomPanel(true, height));
        }

        IEnumerator DOSizeBottomPanel(bool visible, float height)
        {
            // Chooses the portrait or landscape animation from the orientation fixed in the
            // constructor.
            if (isPortrait)
            {
                return DOSizeBottomPanelPortrait(visible, height);
            }
            return DOSizeBottomPanelHorizontal(visible, height);
        }

        IEnumerator DOSizeBottomPanelPortrait(bool visible, float height)
        {
            if (!bottomPanelRect) yield break;
            float currSizePanel = bottomPanelRect.sizeDelta.y;
            // Constant speed so the move takes openInterDuration. From 326.4 to 840 that is 513.6
            // / 0.7 ≈ 734 units per second.
            float multiplierPanelHeigh = 1.0f / openInterDuration * Mathf.Abs(currSizePanel - height);
            
            Vector2 screenSize = ServiceContainer.canvas.sizeDelta;
            //Вначале бахаем ненужное
            if (visible)
            {
                //Высота заголовка
                float titileHeight = height * 0.16f;                
                if (nameRect)
                {
                    nameRect.sizeDelta = new Vector2(0, titileHeight);
                }
                if (panelGridLayout)
                {
                    panelGridLayout.padding = new RectOffset(0, 0, (int)titileHeight + 5, 0);
                    panelGridLayout.cellSize = new Vector2(screenSize.x - 10, height * 0.42f - screenSize.y * 0.018f - 15);                    
                }
            }
            else
            {
                if (nameRect)
                {
                    nameRect.sizeDelta = new Vector2(0, 60);
                }
                if (panelGridLayout)
                {
                    // Closing restores the sizes CreateInstallPanel set at the normal height.
                    panelGridLayout.cellSize = new Vector2(screenSize.x * 0.49f, height - 75);
                    panelGridLayout.padding = new RectOffset(0, 0, 65, 0);
                }
            }

            // Waits one frame so the layout groups apply the new sizes before the row is reset and
            // the height changes.
            yield return null;

            if (marketInfoRect)
            {
                marketInfoRect.sizeDelta = new Vector2(0, marketInfoRect.sizeDelta.y);
            }

            // Mathf.MoveTowards lands exactly on the target, so this exact comparison ends the
            // loop.
            while (bottomPanelRect.sizeDelta.y != height)
            {
                float delta = Time.unscaledDeltaTime;
                currSizePanel = Mathf.MoveTowards(currSizePanel, height, delta * multiplierPanelHeigh);

                bottomPanelRect.sizeDelta = new Vector2(0, currSizePanel);

                yield return null;
            }
            // The restart button appears only after a completed open, never while the panel
            // closes.
            if (visible)
            {
                //Можно отображать кнопку
                if (restartButtonRect)
                {
                    restartButtonRect.gameObject.SetActive(visible);
                }
            }
        }

        IEnumerator DOSizeBottomPanelHorizontal(bool visible, float height)
        {
            if (!bottomPanelRect) yield break;
            // Opening moves the texts' right margin from 130 to 10 as the install button leaves
            // the right edge; closing does the reverse.
            float rightOffset = visible ? btnSizeinstal : 10; //Правый отступ nameRect и marketInfoRect
            float targetRightOffset = visible ? 10 : btnSizeinstal;
            float maxLeftOffset = ServiceContainer.canvas.sizeDelta.x * 0.55f;
            float multiplierPanelHeigh = 1.0f / openInterDuration * Mathf.Abs(bottomPanelRect.sizeDelta.y - height);
            float currPanelSize = bottomPanelRect.sizeDelta.y;
            
            // The install button moves alongside the panel resize, in its own coroutine on the
            // same host.
            closeButton.StartCoroutine(DOMoveInstallButton(true, height));
            
            while (bottomPanelRect.sizeDelta.y != height)
            {
                float delta = Time.unscaledDeltaTime;
                currPanelSize = Mathf.MoveTowards(currPanelSize, height, delta * multiplierPanelHeigh);

                bottomPanelRect.sizeDelta = new Vector2(0, currPanelSize);
                // The texts start 10 units before the panel height, capped at 55 % of canvas
                // width. Panel 432 on a 1920-wide canvas gives min(1056, 432) − 10 = 422.
                float currLeftOffset = Mathf.Min(maxLeftOffset, currPanelSize);   
                rightOffset = Mathf.MoveTowards(rightOffset, targetRightOffset, delta * multiplierPanelHeigh);
                currLeftOffset -= 10;

                if (marketInfoRect)
                {
                    marketInfoRect.anchoredPosition = new Vector2(currLeftOffset, 10);                    
                    marketInfoRect.sizeDelta = new Vector2(-currLeftOffset - rightOffset, marketInfoRect.sizeDelta.y);
                }
                if (nameRect)
                {
                    nameRect.anchoredPosition = new Vector2(currLeftOffset, -10);                    
                    nameRect.sizeDelta = new Vector2(-currLeftOffset - rightOffset, nameRect.sizeDelta.y);
                }
                yield return null;
            }
            if (visible)
            {
                //Можно отображать кнопку
                if (restartButtonRect)
                {
                    restartButtonRect.gameObject.SetActive(visible);
                }
            }
        }

        Vector2 GetTargetInstallPos(bool enable, float panelHeight)
        {
            // Example: a 432-high panel on a 1920-wide canvas gives min(422, 1056) = 422, so the
            // centred target is (211, -15).
            float maxLeftOffset = Math.Min(panelHeight - 10, ServiceContainer.canvas.sizeDelta.x * 0.55f);
            Vector2 targetBtnPos;
            // World position is saved and restored around the anchor change, so the button does
            // not jump and the move starts from where it stands.
            Vector3 position = installButtonRect.position;
            if (enable || isPortrait)
            {
                installButtonRect.anchorMin = new Vector2(0.5f, 0.5f);
                installButtonRect.anchorMax = new Vector2(0.5f, 0.5f);
                targetBtnPos = new Vector2(maxLeftOffset * 0.5f, -15);
            }
            else
            {
                installButtonRect.anchorMin = Vector2.one;
                installButtonRect.anchorMax = Vector2.one;
                // Top-right anchor, placing the button 70 units from the right edge and 20 from
                // the top.
                targetBtnPos = new Vector2(-70, -20);
            }
            installButtonRect.position = position;
            return targetBtnPos;
        }
        IEnumerator DOMoveInstallButton(bool enable, float panelHeight)
        {
            Vector2 targetBtnPos = GetTargetInstallPos(enable, panelHeight);

            // One frame passes so the new anchors settle before the start position is read.
            yield return null;

            Vector2 currentPos = installButtonRect.anchoredPosition;
            // Speed is distance over openInterDuration, so the move takes about 0.7 s.
            float multiplierPositionBtn = 1.0f / openInterDuration * Vector2.Distance(currentPos, targetBtnPos);
            
            while (currentPos != targetBtnPos)
            {
                float delta = Time.unscaledDeltaTime;
                currentPos = Vector2.MoveTowards(currentPos, targetBtnPos, delta * multiplierPositionBtn);
                installButtonRect.anchoredPosition = currentPos;

                yield return null;
            }
        }

        IEnumerator DOAlpha(Image target, float alpha, float duration)
        {
            Color currentColor = target.color;
            // Speed is the alpha change over the duration; when alpha is already at the target the
            // loop never runs.
            float multiplier = 1.0f / duration * Math.Abs(currentColor.a - alpha);
            while (currentColor.a != alpha)
            {                
                currentColor.a = Mathf.MoveTowards(currentColor.a, alpha, Time.unscaledDeltaTime * multiplier);
                target.color = currentColor;         
                yield return null;
            }
        }
        #endregion

        #region ..:: IEnumerator family::..
        object IEnumerator.Current
        {
            get
            {
                // Waits one real second per tick while counting; once secondsLeft is below zero,
                // null makes the coroutine tick every frame.
                if (this.secondsLeft < 0)
                {
                    return null;
                }
                return new WaitForSecondsRealtime(1);
            }
        }
        bool IEnumerator.MoveNext()
        {
			if (disposed == true) return false;

            if (staticMode == false)
            {
                // Fraction played = elapsed time × frame rate / total frames; for example 4 s × 30
                // fps / 300 frames = 0.4.
                float progress = ((float)videoPlayer.time * videoPlayer.frameRate) / videoPlayer.frameCount;
                progressRect.anchorMax = new Vector2(progress, 0);
            }

            // At 0 the X is shown and the handler enabled, then the value drops to -1, where it
            // stays until something resets it.
            if (this.secondsLeft == 0)
            {
                UpdateTimer();
                this.closeButton.enabled = true;
                this.secondsLeft -= 1;                
            }
            else if (this.secondsLeft > 0)
            {                                
                // Each tick above zero shows the current value, keeps closing disabled and counts
                // down one.
                UpdateTimer();
                this.closeButton.enabled = false;
                this.secondsLeft -= 1;                
            }
            // Never ends by itself; Destroy sets disposed, and the next step then returns false.
            return true;
        }
        #endregion

        public void ShowInfoGroup()
        {
            // Stops a running fade and a pending auto-hide, so only the newest request counts.
            CoroutineHandler.Stop(visibleInfoGroupAction);
            CoroutineHandler.Stop(bottomPanelDelay);
            if (infoGroup)
            {
                infoGroup.blocksRaycasts = true;
                visibleInfoGroupAction = CoroutineHandler.Start(Utils.FadeAction(infoGroup, 1, 0.5f));
                // During video the panel hides again 5 s after being shown; on the end screen it
                // stays.
                if (!staticMode)
                {
                    bottomPanelDelay = DelayedCallHandler.Invoke(this, HideInfoGroup, 5.0f, true);
                }
            }
        }

        public void HideInfoGroup()
        {
            // On the end screen and after Destroy the panel is never hidden.
            if (disposed || staticMode) return;
            CoroutineHandler.Stop(visibleInfoGroupAction);
            CoroutineHandler.Stop(bottomPanelDelay);
            // Raycasts are turned off before fading out, so taps reach the video overlay while the
            // panel disappears.
            infoGroup.blocksRaycasts = false;
            visibleInfoGroupAction = CoroutineHandler.Start(Utils.FadeAction(infoGroup, 0, 1));
        }

        /// <summary>
        /// Required by IEnumerator; the countdown cannot be rewound.
        /// </summary>
        public void Reset()
        {

        }
    }
}
