namespace OBTAVEL.ADS.TargetAd {
    using System;
    using System.Net;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Banner content content.
    /// </summary>
    public sealed class BannerContent {

        /// <summary>
        /// The adapter.
        /// </summary>
        private readonly IBannerListener adapter;


        /// <summary>
        /// The ad settings.
        /// </summary>
        private readonly ServerParams settings;

        /// <summary>
        /// The start search content index.
        /// </summary>
        private int startSearchContetnIndex;


        /// <summary>
        /// The cached app.
        /// </summary>
        private CachedApp cachedApp;

        /// <summary>
        /// The model app.
        /// </summary>
        private Model modelApp;

        /// <summary>
        /// Initializes a new instance of the <see cref="OBTAVEL.ADS.TargetAd.BannerContent"/> class.
        /// </summary>
        /// <param name="adapter">Adapter.</param>
        /// <param name="serverParams">Server parameters.</param>
        public BannerContent(IBannerListener adapter, ServerParams serverParams) {
            this.adapter  = adapter;
            this.settings = serverParams;
        }
        /// <summary>
        /// Request this banner.
        /// </summary>
        public void Request() {
            TargetAdManager.PrepareCache(settings.group, OnCachePrepared);
        }
        /// <summary>
        /// Handle cache read done.
        /// </summary>
        /// <param name="code">Processed code.</param>
        private void OnCachePrepared(int code) {
            // Only -1 from the cache preparation means success; any other code is passed straight
            // to the listener as the failure reason.
            if (code != TargetAdManager.CODE_OK) {
                adapter.OnAdFailedToLoad(code);
                return;
            }
            // The index returned here marks where the search began, so the scan below can tell
            // when it has wrapped all the way round.
            startSearchContetnIndex = TargetAdManager.contentData.SetNextReadyIndex(settings.model, AdContent.BannerOnly);
            FindNextCache();
        }
        /// <summary>
        /// Find and start download next cache.
        /// </summary>
        private void FindNextCache() {
            int currentSearchIndex = TargetAdManager.contentData.smallBannerIndex;
            while (true){
                //Get content
                CachedApp content = TargetAdManager.contentData[currentSearchIndex];
                // The banner index is advanced before the model check, so a later retry starts
                // from the following entry rather than this one.
                currentSearchIndex = TargetAdManager.contentData.SetNextBannerIndex();
                //Search model
                modelApp = content.FindModel(settings.model, AdContent.BannerOnly);
                if (modelApp != null) {
                    try {
                        //Start download
                        cachedApp = content;
                        // The fields are set before the download starts, because the completion
                        // callback reads them and may run at once when the image is already known
                        // to be missing.
                        content.DownloadImage(OnBackgroundLoaded);
                    } catch (Exception e) {
                        Utils.LogException(e, "OBTAVEL Target Ads ");
                        //Try next frame with next content
                        NextFrameCall.Add(FindNextCache);
                    }
                    // The loop exits after the first match whether the download started or threw;
                    // a throw resumes the search on the next frame.
                    break;
                }
                //Break if no more content
                if (startSearchContetnIndex == currentSearchIndex) {
                    // Code 3 means no content matched this placement, and code 2 means the
                    // background download failed.
                    adapter.OnAdFailedToLoad(TargetAdManager.CODE_NO_FILL);
                    break;
                }
            }
        }
        /// <summary>
        /// Background loading complete.
        /// </summary>
        /// <param name="result">Result code.</param>
        private void OnBackgroundLoaded(HttpStatusCode result) {
            // A missing background is allowed: the banner is still shown without an image, so only
            // other HTTP results count as failure.
            if (result == HttpStatusCode.OK || result == HttpStatusCode.NotFound) {
                cachedApp.DownloadIcon(OnContentReady);
            } else {
                adapter.OnAdFailedToLoad(TargetAdManager.CODE_NETWORK_ERROR);
            }
        }
        /// <summary>
        /// Load content complete.
        /// </summary>
        private void OnContentReady() {
            // The icon can still be null after a failed download; such an entry is skipped and the
            // next one is tried.
            if (cachedApp.icon) {
                // Hit counts only go down for banner-only models, and they never drop below zero.
                if (modelApp.content == AdContent.BannerOnly && modelApp.hits > 0) {
                    modelApp.hits--;
                }
                //Read background
                byte[] background = null;
                // The file is read only when the status is OK; the existence check covers the file
                // being removed after the status was set.
                if (cachedApp.imageStatus == HttpStatusCode.OK) {
                    string imagePath = cachedApp.GetImagePathOrNull();
                    if (System.IO.File.Exists(imagePath)) {
                        try {
                            background = System.IO.File.ReadAllBytes(cachedApp.GetImagePathOrNull());
                        } catch (Exception e) {
                            Utils.LogException(e, "OBTAVEL Target Ads ");
                        }
                    }
                }
                Sprite installIcon = ViewResources.LoadInstallIcon();
                try {
                    //Start display
                    adapter.OnAdLoaded(OnClickAd, cachedApp.name, cachedApp.icon, installIcon, background);
                    TargetAdManager.AnalyticsLog(settings.model, "Banner", "Shown");
                    return;
                } catch (Exception e) {
                    Utils.LogException(e, "OBTAVEL Target Ads ");
                }
            }
            // Once the search has come round to where it began, every entry has been tried.
            if (TargetAdManager.contentData.smallBannerIndex == startSearchContetnIndex) {
                adapter.OnAdFailedToLoad(TargetAdManager.CODE_NO_FILL);
                return;
            }
            //Try next frame with next content
            NextFrameCall.Add(FindNextCache);
        }
        /// <summary>
        /// Raises the click ad event.
        /// </summary>
        public void OnClickAd() {
            TargetAdManager.AnalyticsLog(settings.model, "Banner", "Click");
            // This uses the same placement name and locale as the analytics calls, so clicks line
            // up with impressions.
            Application.OpenURL(ConstSettings.GetUTMLink(cachedApp.alias, "OBTAVELTargetAd", "obtavel_cpm_" + settings.model, AdType.None, settings.locale, false));
        }
    }
}
