/*
 * Downloads ad files and ad lists over HTTP as coroutine enumerators that are stepped until the
 * request finishes. LoadableCacheContent streams one URL straight into a cache file and reports an
 * HTTP status through its complete event. LoadableContentData fetches the platform- and
 * group-specific JSON list and parses it into ContentData. It then drops installed apps, deletes
 * the cached files of entries missing from the new list, and stamps the date and group. Finally it
 * raises complete with the data and doneCode with a TargetAdManager result code.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;

namespace OBTAVEL.ADS.TargetAd
{
    /// <summary>
    /// The download starts in the constructor, so MoveNext only polls it; polling stops when the
    /// request finishes or when isDone is already true.
    /// </summary>
    public sealed class LoadableCacheContent : LoadableObject, IEnumerator
    {
        private UnityWebRequest webRequest;
        private UnityWebRequestAsyncOperation operation;

        public event Action<HttpStatusCode> complete;

        public LoadableCacheContent(string url, string cachePath) : base(url)
        {
            // DownloadHandlerFile writes to cachePath, so its folder must exist before the request
            // starts.
            var dir = Path.GetDirectoryName(cachePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // removeFileOnAbort makes an aborted download delete its partial file, so no
            // half-written file stays in the cache.
            webRequest = new UnityWebRequest(url)
            {
                downloadHandler = new DownloadHandlerFile(cachePath)
                { removeFileOnAbort = true }
            };
            operation = webRequest.SendWebRequest();
        }

        public object Current => null;

        /// <summary>
        /// Reports 1 once done, otherwise the request's 0 to 1 progress, and 0 after the operation
        /// has been cleared.
        /// </summary>
        public override float progress => isDone ? 1 : operation?.progress ?? 0;

        public override void Dispose()
        {
            base.Dispose();
            if (webRequest != null)
            {
                webRequest.Dispose();
                webRequest = null;
            }
        }

        public bool MoveNext()
        {
            // A cleared operation means the result was already reported, so the coroutine stops.
            if (operation == null)
                return false;
            // When isDone becomes true before the download ends, the request is aborted without
            // raising complete.
            if (isDone)
            {
                webRequest.Abort();
                return false;
            }
            if (operation.isDone)
            {
                // A 404 is checked by code as well as by the error flags; complete then gets the
                // raw response code cast to HttpStatusCode, so 404 becomes NotFound.
                bool error = webRequest.responseCode == 404 || webRequest.isNetworkError || webRequest.isHttpError;
                if (error)
                {
                    Debug.LogWarning($"OBTAVEL Target Ads video: {webRequest.error}|Code:{webRequest.responseCode}\n{webRequest.url}");
                    if(complete != null)
                        complete((HttpStatusCode)webRequest.responseCode);

                }
                else
                {
                    if (complete != null)
                        complete(HttpStatusCode.OK);
                }
                // The request is released after listeners run, and clearing operation makes any
                // later MoveNext return false at once.
                Dispose();
                operation = null;
                return false;
            }
            return true;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Returning this means whatever runs the instruction steps the MoveNext above.
        /// </summary>
        protected override IEnumerator GetInstruction()
        {
            return this;
        }
    }

    public sealed class LoadableContentData : IEnumerator
    {
        const string fileName = "OBTAVELAdTargetV2";

        private UnityWebRequest webRequest;
        private UnityWebRequestAsyncOperation operation;

        /// <summary>
        /// The previously stored list, used for cache cleanup and as the fallback when the new list
        /// cannot be parsed.
        /// </summary>
        private readonly ContentData obsoletedData;
        private readonly string group;

        public event Action<ContentData> complete;
        public event Action<int> doneCode;

        public LoadableContentData(Action<ContentData> complete, ContentData obsoletedData, string group)
        {
            this.complete = complete;
            this.obsoletedData = obsoletedData;
            this.group = group;
            // On any platform not listed, platformPath stays empty and the URL carries no platform part.
            string platformPath = string.Empty;
            // Editors stand in for their mobile targets: the Windows editor fetches the Android
            // list and the macOS editor fetches the IOS list.
            switch (Utils.GetTargetPlatform())
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.Android:
                    platformPath = "Android";
                    break;

                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.IPhonePlayer:
                    platformPath = "IOS";
                    break;
            }

            // The parts are joined with no separators, so group "main" on Android requests
            // OBTAVELAdTargetV2Androidmain.json.
            var url = $"https://data.example/OBTAVELData/{fileName}{platformPath}{group}.json";
            webRequest = UnityWebRequest.Get(url);
            operation = webRequest.SendWebRequest();
        }

        public object Current => null;

        public bool MoveNext()
        {
            if (operation.isDone)
            {
                bool error = webRequest.responseCode == 404 || webRequest.isNetworkError || webRequest.isHttpError;
                // On a request error, complete receives null and doneCode gets the network error
                // code 2, and the old list is not reused.
                if (error)
                {
                    Debug.LogWarning($"OBTAVEL Target Ads data: {webRequest.error}|Code:{webRequest.responseCode}\n{webRequest.url}");
                    if (complete != null)
                    {
                        complete(null);
                    }
                    if (doneCode != null)
                    {
                        doneCode(TargetAdManager.CODE_NETWORK_ERROR);
                    }
                }
                else
                {
                    ContentData cd = null;
                    try
                    {
                        string json = webRequest.downloadHandler.text;
                        cd = JsonUtility.FromJson<ContentData>(json);
                        // Installed apps are removed before the cleanup below, so an app that has
                        // since been installed also counts as gone and its cached image and video
                        // are deleted.
                        TargetAdManager.FilterInstalledApps(cd);

                    }
                    catch (Exception ex)
                    {
                        // cd keeps whatever the parse produced, so a failure during filtering
                        // still continues with that list.
                        Utils.LogException(ex, "OBTAVEL Target Ads read data");
                    }
                    if (cd != null)
                    {
                        if (obsoletedData != null)
                        {
                            // An old entry loses its cached files only if its alias is absent from
                            // the new list; for example, old [a,b] with new [b,c] deletes only a's
                            // image and video.
                            for (int i = 0; i < obsoletedData.Count; i++)
                            {
                                var alias = obsoletedData[i].alias;
                                bool delete = true;
                                for (int j = 0; j < cd.Count; j++)
                                {
                                    if(alias == cd[j].alias)
                                    {
                                        delete = false;
                                        break;
                                    }
                                }
                                if(delete)
                                {
                                    obsoletedData[i].DeleteImage();
                                    obsoletedData[i].DeleteVideo();
                                }
                            }
                        }
                        
                        // createDate holds today's date in DateTime.ToBinary form, so every time
                        // of day maps to the same value.
                        cd.createDate = DateTime.Today.ToBinary();
                        cd.SetGroup(group);
                    }
                    else
                    {
                        // When parsing fails or throws, the old list is reused and re-dated, and
                        // CODE_OK is still reported; with no old list it is an internal error.
                        if (obsoletedData != null)
                        {
                            cd = obsoletedData;
                            cd.createDate = DateTime.Today.ToBinary();
                            cd.SetGroup(group);
                        }
                    }
                    if (complete != null)
                    {
                        complete(cd);
                    }
                    if (doneCode != null)
                    {
                        // A missing list gives CODE_INTERNAL_ERROR 0 and an empty list gives
                        // CODE_NO_FILL 3; otherwise the code is CODE_OK -1. For example, a list
                        // whose only app is installed ends empty and reports no fill.
                        doneCode(cd == null ? TargetAdManager.CODE_INTERNAL_ERROR : cd.Count > 0 ? TargetAdManager.CODE_OK : TargetAdManager.CODE_NO_FILL);
                    }
                }
                operation = null;
                webRequest.Dispose();
                return false;
            }
            return true;
        }

        public void Reset()
        {
        }
    }
}
