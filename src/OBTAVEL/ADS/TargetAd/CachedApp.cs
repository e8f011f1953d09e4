namespace OBTAVEL.ADS.TargetAd {
	using System;
	using System.Net;
	using System.IO;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Cached json file from server.
	/// </summary>
	[Serializable]
	public sealed class CachedApp {
        #region cache path
        /// <summary>
        /// The content server root.
        /// </summary>
        private const string ftpRoot      = "https://media.example/HomeVideoAd/"    ;
        /// <summary>
        /// The cache folder.
        /// </summary>
        private const string cacheFolder  = "/psvtargetadcache/";
        /// <summary>
        /// The video format.
        /// </summary>
        private const string videoFormat  = ".mp4"  ;
        /// <summary>
        /// The icon format.
        /// </summary>
        private const string imageFormat  = ".jpg"  ;
        #endregion cache path
        
        #region save to disk
        /// <summary>
        /// The alias address.
        /// </summary>
        public string alias;
        /// <summary>
        /// The ads settings.
        /// </summary>
        public Model[] models;
        #endregion save to disk
        
        #region app content
        /// <summary>
        /// The title of the app.
        /// </summary>
        [NonSerialized]
        public string name;
        /// <summary>
        /// The icon image.
        /// </summary>
        [NonSerialized]
        public Sprite icon;
        /// <summary>
        /// The state of video cached.
        /// </summary>
        public HttpStatusCode videoStatus;
        /// <summary>
        /// The state of image cached.
        /// </summary>
        public HttpStatusCode imageStatus;
        #endregion app content

        #region load properties
        /// <summary>
        /// The loadable video.
        /// </summary>
        private LoadableCacheContent loadableVideo;
        /// <summary>
        /// The loadable background image.
        /// </summary>
        private LoadableCacheContent loadableImage;
        /// <summary>
        /// The on icon loaded.
        /// </summary>
        private System.Action onIconLoaded;
        #endregion load properties

        /// <summary>
        /// Initializes a new instance of the <see cref="OBTAVEL.ADS.TargetAd.CachedApp"/> class.
        /// </summary>
        public CachedApp() {}
        /// <summary>
        /// Initializes a new instance of the <see cref="OBTAVEL.ADS.TargetAd.CachedApp"/> class.
        /// </summary>
        /// <param name="alias">Alias.</param>
        public CachedApp(string alias) {
            this.alias  = alias;
        }
        /// <summary>
        /// Refresh the cache.
        /// </summary>
        /// <param name="target">Target update type.</param>
        public void RefreshStatus(AdContent target) {
            if (target == AdContent.StaticOnly || target == AdContent.BannerOnly) {
                // Only an unknown or OK status is checked again against the disk; NotFound or
                // other failures stick until reset elsewhere.
                if (imageStatus == 0 || imageStatus == HttpStatusCode.OK) {
                    string imagePath = GetImagePathOrNull();
                    if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath)) {
                        imageStatus = HttpStatusCode.OK;
                    } else {
                        imageStatus = HttpStatusCode.NotFound;
                    }
                }
            } else if (videoStatus == 0 || videoStatus == HttpStatusCode.OK) {
                string videoPath = GetVideoPathOrNull();
                if (!string.IsNullOrEmpty(videoPath) && File.Exists(videoPath)) {
                    videoStatus = HttpStatusCode.OK;
                } else {
                    videoStatus = HttpStatusCode.NotFound;
                }
            }
        }
        /// <summary>
        /// Find model by name and content.
        /// </summary>
        /// <returns>The model.</returns>
        /// <param name="modelName">Model name.</param>
        /// <param name="content">Content type.</param>
        public Model FindModel(string modelName, AdContent content) {
            for (int c = 0; c < models.Length; c++) {
                Model appModel = models[c];
                // A hits value of 0 means the model is used up. Any non-zero value, including a
                // negative one, counts as available.
                if (appModel.name == modelName && appModel.hits != 0 && appModel.IsSupported(content)) {
                    if(content == AdContent.StaticOnly || content == AdContent.BannerOnly) {
                        // Any status other than NotFound is accepted, including unknown, because
                        // the download that follows settles the real state.
                        if(imageStatus != HttpStatusCode.NotFound)
                            return appModel;
                    }else if(videoStatus != HttpStatusCode.NotFound) {
                        return appModel;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Determines whether this instance is done hits.
        /// </summary>
        /// <returns><c>true</c> if this instance is done hits; otherwise, <c>false</c>.</returns>
        public bool IsDoneHits() {
            for(int m = 0; m < models.Length; m++) {
                if(models[m].hits != 0) {
                    return false;
                }
            }
            return true;
        }
        /// <Docs>Delete video.</Docs>
        /// <summary>
        /// Delete video.
        /// </summary>
        public void DeleteVideo() {
            try {
                string videoPath = GetVideoPathOrNull();
                if (File.Exists(videoPath)) {
                    File.Delete(videoPath);
                }
            } catch (Exception e) {
                Utils.LogException(e, "Delete cached video");
            }
        }
        /// <Docs>Delete image.</Docs>
        /// <summary>
        /// Delete image.
        /// </summary>
        public void DeleteImage() {
            try {
                string imagePath = GetImagePathOrNull();
                if (File.Exists(imagePath)) {
                    File.Delete(imagePath);
                }
            } catch (Exception e) {
                Utils.LogException(e, "Delete cached video");
            }
        }
        /// <summary>
        /// Gets the path for video.
        /// </summary>
        /// <returns>The path.</returns>
        public string GetVideoPathOrNull() {
            string rootFolder = GetRootOrNull();
            if (string.IsNullOrEmpty(rootFolder)) {
                // Without a writable cache folder the content is marked missing, so later lookups
                // skip it.
                videoStatus = HttpStatusCode.NotFound;
                return null;
            }
            return rootFolder + alias + videoFormat;
        }
        /// <summary>
        /// Gets the path for image.
        /// </summary>
        /// <returns>The path.</returns>
        public string GetImagePathOrNull() {
            string rootFolder = GetRootOrNull();
            if (string.IsNullOrEmpty(rootFolder)) {
                imageStatus = HttpStatusCode.NotFound;
                return null;
            }
            // The image is stored as ".texture" even though it downloads as ".jpg".
            return rootFolder + alias + ".texture";
        }
        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <returns>The root.</returns>
        public string GetRoot() { 
            string rootPath = Application.temporaryCachePath + cacheFolder;
            if (!Directory.Exists(rootPath)) {
                Directory.CreateDirectory(rootPath);
            }
            return rootPath;
        }
        /// <Docs>Gets the root or null.</Docs>
        /// <summary>
        /// Gets the root or null if no permission.
        /// </summary>
        public string GetRootOrNull() {
            try {
                return GetRoot();
            } catch(UnauthorizedAccessException e) {
                Debug.LogError("OBTAVEL Target Ads GetRoot" + e.Message);
            } catch (Exception e) {
                Utils.LogException(e, "OBTAVEL Target Ads ");
            }
            return null;
        }
        /// <summary>
        /// Download the video.
        /// </summary>
        /// <param name="complete">Call after download/error.</param>
        public void DownloadVideo(Action<HttpStatusCode> complete) {
            if(videoStatus == HttpStatusCode.NotFound) {
                if(complete != null) {
                    complete(videoStatus);
                }
            } else {
                // The status update is chained after the caller's callback, so it runs after it.
                complete += DownloadVideoResult;
                DownloadContent(ref loadableVideo, complete, GetVideoPathOrNull(), videoFormat);
            }
        }
        /// <summary>
        /// Download the image.
        /// </summary>
        /// <param name="complete">Call after download/error.</param>
        public void DownloadImage(Action<HttpStatusCode> complete) {
            if(imageStatus == HttpStatusCode.NotFound) {
                if(complete != null) {
                    complete(imageStatus);
                }
            } else {
                complete += DownloadImageResult;
                DownloadContent(ref loadableImage, complete, GetImagePathOrNull(), imageFormat);
            }
        }
        /// <summary>
        /// Download the content.
        /// </summary>
        /// <param name="loader">Refernce.</param>
        /// <param name="complete">Call after complete.</param>
        /// <param name="cachePath">Path to downloaded content.</param>
        /// <param name="format">Content format.</param>
        private void DownloadContent(ref LoadableCacheContent loader, Action<HttpStatusCode> complete, string cachePath, string format) {
            if(string.IsNullOrEmpty(cachePath)){
                if(complete != null) {
                    complete(HttpStatusCode.NotFound);
                }
                return;
            }
            // A download already in progress is shared: later callers are only added to its
            // completion list.
            if(loader != null && !loader.isDone) {
                loader.complete += complete;
            } else {
                // The remote name is alias plus format, while the local path comes from the
                // Get*PathOrNull methods.
                string url = ftpRoot + alias + format;
                try{
                    loader = new LoadableCacheContent(url, cachePath);
                    loader.complete += complete;
                    loader.LoadAsync();
                    return;
                }catch(ArgumentException e) {
                    Debug.LogWarning("OBTAVEL Target Ads Skipped: " + e.Message);
                }catch(Exception e) {
                    Utils.LogException(e, "OBTAVEL Target Ads ");
                }
                if(complete != null) {
                    // Setup failures report NotFound and skip the status callback, so the stored
                    // status stays as it was.
                    complete(HttpStatusCode.NotFound);
                }
            }
        }
        /// <summary>
        /// Download icon and name.
        /// </summary>
        /// <param name="onLoaded">Call if download complete.</param>
        public void DownloadIcon(System.Action onLoaded) {
            if (icon) {
                if (onLoaded != null) {
                    NextFrameCall.Add(onLoaded);
                }
            } else {
                // Concurrent requests share one coroutine; later callbacks are chained onto the
                // first.
                if(onIconLoaded == null) {
                    onIconLoaded = onLoaded;
                    CoroutineHandler.Start(DownloadAppIcon(), false);
                }else {
                    onIconLoaded += onLoaded;
                }
            }
        }

        /// <Docs>Download app icon and name from server.</Docs>
        /// <summary>
        /// Download app icon and name from server.
        /// </summary>
        private IEnumerator DownloadAppIcon() {
            // Yielding once defers the work to the next frame, so the caller returns before any
            // request is made.
            yield return null;//need start this task in background and main thread
            string platform = "0";
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                platform = "1";
            }
            string language = global::Languages.GetLanguage().ToString();
            //Build request.
            StringBuilder queryBuild = new StringBuilder("https://content.example/Scr/home_ads.php?")
                .Append("locale="  ).Append(global::Languages.GetLanguage().ToString())
                .Append("&alias="  ).Append(WWW.EscapeURL(alias))
                .Append("&platform=").Append(platform)
                .Append("&hash="   ).Append(Utils.Md5Sum(alias + platform + language + "HASH_SALT_PLACEHOLDER"));
            //Request
            FTPAppContent appContent = null;
            using (WWW wwwGetContent = new WWW(queryBuild.ToString())) {
                yield return wwwGetContent;
                while (!wwwGetContent.isDone) yield return null;
                if (string.IsNullOrEmpty(wwwGetContent.error)) {
                    //Load content
                    try {
                        appContent = JsonUtility.FromJson<FTPAppContent>(wwwGetContent.text);
                        name = FTPAppContent.UnencodeHtml(appContent.title);
                    } catch(Exception e) {
                        Utils.LogException(e, "OBTAVEL Target Ads from Json App content");
                    }
                } else {
                    Debug.LogError("OBTAVEL Target Ads can't get app content. Error: " + wwwGetContent.error);
                }
            }
            // An icon cached locally wins; the network image is fetched only when there is none
            // and the response named one.
            if (!Texture2DUtils.TryLoadIconFor(alias, out icon) && appContent != null && !string.IsNullOrEmpty(appContent.image)) {
                using (WWW imageRequest  = new WWW(appContent.image)) {
                    yield return imageRequest;
                    while (!imageRequest.isDone) yield return null;
                    if (string.IsNullOrEmpty(imageRequest.error)) {
                        Texture2D result = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        imageRequest.LoadImageIntoTexture(result);
                        if (result) {
                            result.filterMode = FilterMode.Trilinear;
                            icon = Sprite.Create(result, new Rect(0, 0, result.width, result.height), new Vector2(0.5f, 0.5f));
                            NextFrameCall.Add(()=> {
                                // Writing the icon cache is pushed to the next frame, off the
                                // download coroutine.
                                Texture2DUtils.CacheLikeIconFor(alias, result);
                            });
                        }
                    }
                }
            }
            //Done
            if(onIconLoaded != null) {
                onIconLoaded();
            }
            // The callback list is cleared after the callbacks run, so any callback added during
            // them is dropped.
            onIconLoaded = null;
        }
        /// <summary>
        /// Downloads the video result.
        /// </summary>
        /// <param name="result">Result.</param>
        private void DownloadVideoResult(HttpStatusCode result) {
            if(result != HttpStatusCode.OK) {
                // A failed or partial file is deleted so a later RefreshStatus does not report it
                // as OK.
                DeleteVideo();
            }
            videoStatus = result;
            loadableVideo = null;
        }
        /// <summary>
        /// Downloads the image result.
        /// </summary>
        /// <param name="result">Result.</param>
        private void DownloadImageResult(HttpStatusCode result) {
            if(result != HttpStatusCode.OK) {
                DeleteImage();
            }
            imageStatus = result;
            loadableImage = null;
        }
        /// <summary>
        /// Convert to string.
        /// </summary>
        public override string ToString() {
            return alias + " state " + videoStatus;
        }
	}
}
