namespace OBTAVEL.ADS.TargetAd {
    using System;
    using System.Net;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Interstital ad content.
    /// </summary>
    public sealed class InterstitialContent : IDisposable {

        /// <summary>
        /// The ad settings.
        /// </summary>
        public readonly ServerParams settings;

        /// <summary>
        /// The adapter.
        /// </summary>
        private readonly IInterstitialListener adapter;

        /// <summary>
        /// The handle complete event.
        /// </summary>
        private readonly bool handleComplete;

        /// <summary>
        /// The view.
        /// </summary>
        private InterstitialView view;

        /// <summary>
        /// The cached application.
        /// </summary>
        private CachedApp cachedApp;

        /// <summary>
        /// The app model.
        /// </summary>
        private Model appModel;

        /// <summary>
        /// The start search content index.
        /// </summary>
        private int startSearchContetnIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="OBTAVEL.ADS.TargetAd.InterstitialContent"/> class.
        /// </summary>
        /// <param name="adapter">Adapter.</param>
        /// <param name="serverParams">Ad settings.</param>
        /// <param name="handleComplete">Create handler for complete event.</param>
        public InterstitialContent(IInterstitialListener adapter, ServerParams serverParams, bool handleComplete) {
            this.adapter        = adapter;
            this.settings       = serverParams;
            this.handleComplete = handleComplete;
        }
        /// <summary>
        /// Request interstitial.
        /// </summary>
        public void Request() {
            if (settings.content != AdContent.StaticOnly) {
                // Low-memory devices are forced to static content, and this permanently changes
                // the shared settings object.
                if (SystemInfo.systemMemorySize < 750 || SystemInfo.graphicsMemorySize < 256 || SystemInfo.maxCubemapSize < 2048) {
                    settings.content = AdContent.StaticOnly;
                }
            }
            TargetAdManager.PrepareCache(settings.group, OnCachePrepared);
        }
        /// <summary>
        /// Handle cache read done.
        /// </summary>
        /// <param name="code">Processed code.</param>
        private void OnCachePrepared(int code) {
            if (code != TargetAdManager.CODE_OK) {
                adapter.OnAdFailedToLoad(code);
                return;
            }
            // Rewarded placements always search for rewarded content, whatever content the
            // settings name.
            startSearchContetnIndex = TargetAdManager.contentData.SetNextReadyIndex(settings.model, handleComplete ? AdContent.RewardedOnly : settings.content);
            FindNextCache();
        }
        /// <summary>
        /// Find and start download next cache.
        /// </summary>
        private void FindNextCache() {
            string modelName = settings.model;
            int currentSearchIndex = TargetAdManager.contentData.GetIndex(modelName);
            do {
                //Get content
                CachedApp content = TargetAdManager.contentData[currentSearchIndex];
                //Search model
                Model model = content.FindModel(modelName, handleComplete ? AdContent.RewardedOnly : settings.content);
                // The index is advanced before the match is handled, so a `continue` after a throw
                // moves on to the next entry.
                currentSearchIndex = TargetAdManager.contentData.SetNextIndex(modelName);
                if (model != null) {
                    try {
                        //Start download
                        cachedApp = content;
                        appModel  = model;
                        // When the content type is unknown, the matched model decides whether a
                        // video or an image is downloaded.
                        switch (settings.content == AdContent.Uncnow ? model.content : settings.content) {
                            case AdContent.Any         :
                            case AdContent.VideoOnly   :
                            case AdContent.RewardedOnly: cachedApp.DownloadVideo(OnInterstitialLoaded); break;
                            default                    : cachedApp.DownloadImage(OnInterstitialLoaded); break;
                        }
                    } catch(Exception e) {
                        Utils.LogException(e, "OBTAVEL Target Ads ");
                        // `continue` in a do-while still checks the wrap-around condition, so the
                        // scan ends after one full circle.
                        continue;
                    }
                    return;
                }
                //Stop if no more content
            } while (startSearchContetnIndex != currentSearchIndex);
            adapter.OnAdFailedToLoad(TargetAdManager.CODE_NO_FILL);
        }
        /// <summary>
        /// Show loaded interstitial as banner.
        /// </summary>
        public void ShowInterstitial() {
            // Showing before anything has loaded closes the ad at once, so the listener still gets
            // its close event.
            if (cachedApp == null) {
                OnInterstitialClosed();
                return;
            }
            if (view != null) {
                view.Destroy();
            }
            // For rewarded ads a delay of 5 is raised to 60; any other delay is used unchanged.
            int delay = handleComplete && settings.delay == ServerParams.delayCloseSeconds ? 60 : settings.delay;
            AdContent content = settings.content == AdContent.Uncnow ? appModel.content : settings.content;
            view = new InterstitialView(cachedApp, OnInterstitialClosed, OnInterstitialClicked, delay, content);
            switch (content) {
                //Load video
                case AdContent.Any:
                case AdContent.VideoOnly:
                case AdContent.RewardedOnly:
                    // The loading UI stays until OnInterstitialOpened, which the video player
                    // calls once it is prepared.
                    ServiceFade.ShowLoadingUI();
                    System.Action completeAction = handleComplete ? new System.Action(OnVideoCompleted) : null;
                    view.CreateVideoView(new UnityEngine.Video.VideoPlayer.EventHandler(OnInterstitialOpened), completeAction, OnVideoRestart);
                    break;
                //Load image
                case AdContent.StaticOnly:
                    view.ShowStaticOnly();
                    OnInterstitialOpened(null);
                    break;
                //Close iterstitial
                default : OnInterstitialClosed(); break;
            }
        }
        #region Cache Events

        /// <summary>
        /// Raises the image loaded after video event.
        /// </summary>
        /// <param name="result">Result.</param>
        private void OnImageLoadedAfterVideo(HttpStatusCode result) {
            if (result == HttpStatusCode.NotFound) {
                // With no background image available, the model falls back to video only.
                appModel.content = AdContent.VideoOnly;
            }
            // The listener hears about the load only after the background attempt, whatever its
            // result.
            NextFrameCall.Add(adapter.OnAdLoaded);
        }
        /// <summary>
        /// Start the load image for video view.
        /// </summary>
        private void StartLoadImageAfterVideo() {
            try {
                cachedApp.DownloadImage(OnImageLoadedAfterVideo);
            } catch (Exception e) {
                Utils.LogException(e, "OBTAVEL Target Ads ");
                // The video is ready, so the ad still loads, without the background image.
                NextFrameCall.Add(adapter.OnAdLoaded);
            }
        }
        /// <summary>
        /// Raises the interstitial loaded event.
        /// </summary>
        /// <param name="result">Result.</param>
        private void OnInterstitialLoaded(HttpStatusCode result) {
            if (result == HttpStatusCode.OK) {
                //Video without background
                if (appModel.content != AdContent.StaticOnly) {
                    //Load background
                    NextFrameCall.Add(StartLoadImageAfterVideo);
                } else {
                    //Only static content
                    NextFrameCall.Add(adapter.OnAdLoaded);
                }
            } else if (result == HttpStatusCode.NotFound) {
                //Try next content
                NextFrameCall.Add(FindNextCache);
            } else {
                adapter.OnAdFailedToLoad(TargetAdManager.CODE_NETWORK_ERROR);
            }
        }
        /// <summary>
        /// OnInterstitialScreenDismissed event.
        /// </summary>
        public void OnInterstitialClosed() {
            // The app is dropped from the cache only when this model and every other model on it
            // have used up their hits.
            if (appModel != null && appModel.hits == 0 && cachedApp.IsDoneHits()) {
                TargetAdManager.contentData.Remove(cachedApp);
            }
            adapter.OnAdClosed();
            // Dispose also disposes the adapter, so this content must not be used after closing.
            Dispose();
        }
        /// <summary>
        /// Raises the interstitial clicked event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        private void OnInterstitialClicked(PointerEventData eventData = null) {
            AdType adType = handleComplete ? AdType.InterstitialComplete : AdType.InterstitialClose;
            TargetAdManager.AnalyticsLog(appModel.name, adType.ToString(), "Click");
            adapter.OnAdClicked();
            //open link
            Application.OpenURL(ConstSettings.GetUTMLink(cachedApp.alias, "OBTAVELTargetAd", "obtavel_cpm_" + settings.model, adType, settings.locale, false));
            //Do not close ads if this video with complete event
            if (!handleComplete) {
                view.Destroy();
                view = null;
                NextFrameCall.Add(OnInterstitialClosed);
            }
        }
        /// <summary>
        /// Raises the interstitial opened event.
        /// </summary>
        private void OnInterstitialOpened(UnityEngine.Video.VideoPlayer vid = null) {
            AdType adType = handleComplete ? AdType.InterstitialComplete : AdType.InterstitialClose;
            TargetAdManager.AnalyticsLog(appModel.name, adType.ToString(), "Shown");
            //Start display
            ServiceFade.HideLoadingUI();
            view.Play();
            // The hit is used up on open rather than on load, and the change is saved to disk on
            // the next frame.
            if (appModel.hits > 0) {
                appModel.hits--;
            }
            adapter.OnAdOpened();
            NextFrameCall.Add(TargetAdManager.contentData.SaveOnDisk);
            //download icon app
            cachedApp.DownloadIcon(view.CreateInstallPanel);
        }
        /// <summary>
        /// Raises the video completed event.
        /// </summary>
        private void OnVideoCompleted() {
            AdType adType = handleComplete ? AdType.InterstitialComplete : AdType.InterstitialClose;
            TargetAdManager.AnalyticsLog(appModel.name, adType.ToString(), "Complete");
            adapter.OnVideoCompleted();
        }
        /// <summary>
        /// Raises the video restart event.
        /// </summary>
        private void OnVideoRestart() {
            AdType adType = handleComplete ? AdType.InterstitialComplete : AdType.InterstitialClose;
            TargetAdManager.AnalyticsLog(appModel.name, adType.ToString(), "Restart");
        }

        #endregion Cache Events

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose() {
            if (view != null) {
                view.Destroy();
            }
            if (adapter != null)
                adapter.Dispose();
        }
    }
}
