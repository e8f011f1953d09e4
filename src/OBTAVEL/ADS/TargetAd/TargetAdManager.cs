/*
 * Holds the shared ad list and the single running download for it, and bridges to platform code.
 * StaticAwake registers the Android factory at startup. PrepareCache either answers at once from
 * the loaded list or starts or joins the list download. OnAppDataLoaded stores the result and
 * frees the download slot. The remaining methods are stateless helpers for the loaders and
 * callers.
 */
using System;
using System.Text;

using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using RuntimePlatform = UnityEngine.RuntimePlatform;
using OBTAVEL.ADS.TargetAd.Android;

namespace OBTAVEL.ADS.TargetAd
{
    public static class TargetAdManager
    {
        internal const string analitycEvent = "OBTAVELTargetAd";
        internal const string logTag = "OBTAVEL Target Ads ";
        internal const string resourcesRoot = "HomeAds/";

        /// <summary>
        /// OK!
        /// </summary>
        public const int CODE_OK = -1;
        /// <summary>
        /// I can't do it, try again.
        /// </summary>
        public const int CODE_INTERNAL_ERROR = 0;
        /// <summary>
        /// Processing in error netwok.
        /// </summary>
        public const int CODE_NETWORK_ERROR = 2;
        /// <summary>
        /// There is no suitable model to show, try again later.
        /// </summary>
        public const int CODE_NO_FILL = 3;
        /// <summary>
        /// Stays null until a download yields a list; while null, the next PrepareCache fetches
        /// again.
        /// </summary>
        public static ContentData contentData;
        /// <summary>
        /// Non-null only while a download is running; callers arriving meanwhile attach to its
        /// doneCode instead of starting a second request.
        /// </summary>
        private static LoadableContentData loadableContentData;
        

        [AwakeStatic(false)]
        public static void StaticAwake()
        {
            AwakeStatic.Done(typeof(TargetAdManager));
            switch (Application.platform)
            {
                
                case RuntimePlatform.Android:
                    UnityAdFactory.CreateNative();
                    break;
            }

        }

        public static void FilterInstalledApps(ContentData list)
        {
            // Aliases are joined one per line, and the native result is treated as indexes into
            // this same order.
            var sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i].alias).Append('\n');
            }

            int[] remove;

            switch (Application.platform)
            {
                
                case RuntimePlatform.Android:
                    remove = UnityAdFactory.FilterInstalledApps(sb.ToString());
                    Array.Sort(remove);
                    break;

                default:
                    remove = new int[0];
                    break;
            }
            // Indexes are removed from the highest down, so earlier removals do not shift later
            // ones. For example, [a,b,c] with result [2,0] sorts to [0,2], removes c then a, and
            // leaves [b].
            for (int i = remove.Length - 1; i >= 0; i--)
            {
                if (remove[i] < 0 || remove[i] >= list.Count)
                {
                    Debug.LogError($"OBTAVEL Target Ads FilterInstalledApps bundle out of range {remove[i]} array {sb.ToString()}");
                    continue;
                }
                list.RemoveAt(remove[i]);
            }
        }

        /// <summary>
        /// Convert the size of the content mode, in order to show the banner.
        /// </summary>
        /// <param name="size">content.ad-block.</param>
        /// <returns>[width; height] in pixel.</returns>
        public static UnityEngine.Vector2 ConvertDPToPixel(AdSize size)
        {
            if (Application.isEditor)
                return AdUtils.GetAdSizeForCurrentScreen(size);
            
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return new UnityEngine.Vector2(UnityAdFactory.ConvertDpToPixel(size.w), UnityAdFactory.ConvertDpToPixel(size.h));
                default:
                    return size.ConvertToPixels();
            }
        }

        /// <summary>
        /// Convert error code to string.
        /// </summary>
        public static string CodeToString(int code)
        {
            // Any code not listed, including CODE_NO_FILL and unknown values, reads as No Fill.
            switch (code)
            {
                case CODE_INTERNAL_ERROR: return "Internal error";
                case CODE_OK: return "OK";
                case CODE_NETWORK_ERROR: return "Network error";
                default: return "No Fill";
            }
        }

        #region Internal Manager
        /// <summary>
        /// onReady gets a code at once when a list is loaded, or through doneCode when the download
        /// ends; for example, a loaded list of 3 entries gives CODE_OK immediately.
        /// </summary>
        public static void PrepareCache(string group, Action<int> onReady)
        {
            if (contentData == null)
            {
                if (loadableContentData == null)
                {
                    // A null loader means no download is needed, and contentData is expected to
                    // hold a list already.
                    loadableContentData = ContentData.LoadData(OnAppDataLoaded, group);
                    if(loadableContentData == null)
                    {
                        onReady(contentData.Count > 0 ? CODE_OK : CODE_NO_FILL);
                        return;
                    }
                    loadableContentData.doneCode += onReady;
                    CoroutineHandler.Start(loadableContentData, false);
                }
                else
                {
                    // Later callers join the running download, and every subscriber receives the
                    // same result code.
                    loadableContentData.doneCode += onReady;
                }
                return;
            }
            onReady(contentData.Count > 0 ? CODE_OK : CODE_NO_FILL);
        }

        private static void OnAppDataLoaded(ContentData data)
        {
            // LoadableContentData raises complete before doneCode, so when onReady callbacks run,
            // contentData already holds the new list and the download slot is free.
            contentData = data;
            loadableContentData = null;
        }

        public static void AnalyticsLog(string modelName, string type, string state)
        {
            var param = new System.Collections.Generic.Dictionary<string, object>
            {
                {"model", modelName},
                {"ad", type},
                {"state", state}
            };
            AnalyticsManager.Log(analitycEvent, param);
        }
        #endregion
    }


}
