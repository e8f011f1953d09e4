/*
 * Holds the popularity and ad settings that drive the children-games box, and fetches their raw
 * text. DownloadData returns the downloaded text through its callback, or an empty string when
 * offline or on error, and leaves parsing to the caller.
 */
using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL.PopularNotify {
    [Serializable]
    public class PopularityData {
        public int version = 0;
        public int delayUpdateDays;
        public WeekByCount[] scheduleOfWeek;
        public int[] triggerTime;
        ///////////////////////////////////////
        public string[] rating;
        /// <summary>
        /// Parallel to rating: InitChildrenAds reads the entry at the app's rating index as its
        /// minimum card count.
        /// </summary>
        public byte[] isChildrens;
        ///////////////////////////////////////
        public int[] adsAlias;
        public string[] adsContent;
        public string[] languages;
        public string[] localTitle;
        public string[] localMessage;

        public static IEnumerator DownloadData(string url, Action<string> callback) {
            string source = string.Empty;

            if (Application.internetReachability != NetworkReachability.NotReachable) {
                using (WWW downloader = new WWW(url)) {
                    yield return downloader;
                    while (!downloader.isDone) yield return null;

                    if (String.IsNullOrEmpty(downloader.error)) {
                        source = downloader.text;
                    } else {
                        Debug.LogError("PopularityData: data download error: " + downloader.error + ". URL:" + url);
                    }
                }
            }

            // The callback runs even when offline or after an error, and then gets an empty
            // string.
            if (callback != null) {
                callback(source);
            }
        }
    }
}
