/*
 * On Android, checks whether the Play store lists a newer version of the app and offers an update.
 * StaticAwake schedules CheckVersion for the next frame, and CheckVersion either downloads the
 * store page or goes straight to ShowCheckResult. The download scrapes the version text, and
 * CompareVersion stores it in PlayerPrefs with the time a newer version was first seen.
 * ShowCheckResult reads those prefs back to choose a dismissable or a mandatory panel, and
 * OnVersionChecked tells listeners such as update buttons that a comparison finished.
 */
using UnityEngine;
using System;
using System.Collections;
using Events = UnityEngine.Events;

namespace OBTAVEL
{
    public static class CheckVersionModule
    {
        /// <summary>
        /// PlayerPrefs keys: the time of the last successful check, the time a newer version was
        /// first detected, and the newest store version stored as an int.
        /// </summary>
        const string dataLastCheckVersionPref = "dateVersLastCheck";
        const string firstRequereUpdatePref = "dateFirstRequereUpdate";
        const string requereUpdateVersionPref = "requereVersionUpdate";

        /// <summary>
        /// Raised only when a version string was parsed from the page; it is not raised when the
        /// download fails or no version is found.
        /// </summary>
        public static event Action<uint> OnVersionChecked;

        [AwakeStatic(false)]
        static void StaticAwake ()
        {
            AwakeStatic.Done(typeof(CheckVersionModule));

            NextFrameCall.Add(CheckVersion);
        }

        public static void CheckVersion ()
        {
            if (Application.platform == RuntimePlatform.Android)
            { // Only use in Android
                if (Application.internetReachability != NetworkReachability.NotReachable)
                { // Need internet
                    // Downloads only when Utils.HasTimePassed reports that the interval of 1 has
                    // elapsed since the last successful check; otherwise the stored result is
                    // reused. On other platforms nothing is checked or shown.
                    if (Utils.HasTimePassed(dataLastCheckVersionPref, 1, true))
                        CoroutineHandler.Start(DownloadVersionGooglePlay(), false);
                    else
                        ShowCheckResult();
                }
                else
                    ShowCheckResult();
            }
        }

        static void ShowCheckResult ()
        {
            if (IsAvailableUpdateApp())
            {
                // Once the interval of 14 has passed since the newer version was first seen, the
                // panel becomes mandatory and cancelling logs, then quits the application. Before
                // that, both cancel and a click on the fade just dismiss it.
                if (Utils.HasTimePassed(firstRequereUpdatePref, 14, false))
                {
                    WarningPanel.ShowUpdateApplication()
                        .OnAccept(OnUpdateAppAccept, false)
                        .OnCancel(OnUpdateAppCancel, false)
                        .OnCancel(Application.Quit, false);
                }
                else // Show the no mandatory panel with the close button
                {
                    WarningPanel.ShowUpdateApplication()
                        .OnAccept(OnUpdateAppAccept, false)
                        .OnCancel(OnUpdateAppCancel, true)
                        .OnFadeClick(OnUpdateAppCancel, true);
                }
            }
        }

        static void OnUpdateAppAccept ()
        {
            AnalyticsManager.Log(AnalyticsEvents.UpdateApp, "Choice update");
        }

        static void OnUpdateAppCancel ()
        {
            AnalyticsManager.Log(AnalyticsEvents.UpdateApp, "Cancel update");
        }

        public static bool IsAvailableUpdateApp ()
        {
            // A missing key reads as 0, so no update is reported until a store version has been
            // stored.
            return ConstSettings.GetVersionNumber() < PlayerPrefs.GetInt(requereUpdateVersionPref);
        }

        static void CompareVersion (string loadedVersion)
        {
            var currentVersion = ConstSettings.GetVersionNumber();
            var receivedVersion =  ConstSettings.GetVersionNumber(loadedVersion);
            // A received version of 0, or one not above the current version, clears both keys, so
            // the mandatory deadline starts over when a newer version next appears. The first-seen
            // time is written only once, so later checks keep the original deadline.
            if (receivedVersion > 0 && currentVersion < receivedVersion)
            {
                PlayerPrefs.SetInt(requereUpdateVersionPref, (int)receivedVersion);
                if (!PlayerPrefs.HasKey(firstRequereUpdatePref))
                    Utils.SetCurrentTimeToPref(firstRequereUpdatePref);
            }
            else
            {
                PlayerPrefs.DeleteKey(firstRequereUpdatePref);
                PlayerPrefs.DeleteKey(requereUpdateVersionPref);
            }

            if (OnVersionChecked != null) // Event needed for disable Update App Buttons
                OnVersionChecked(receivedVersion);
        }

        static IEnumerator DownloadVersionGooglePlay ()
        {
            string collection = ConstSettings.GetApplicationAlias();
            using (var loader = new WWW("https://play.google.com/store/apps/details?id=" + collection + "&hl=en"))
            {
                while (!loader.isDone)
                    yield return null;

                // The check timestamp is set only on success, so a failed request is retried on
                // the next CheckVersion call.
                if (string.IsNullOrEmpty(loader.error))
                {
                    Utils.SetCurrentTimeToPref(dataLastCheckVersionPref);

                    string version = loader.text;
                    string patt = ">Current Version<";
                    int init = version.IndexOf(patt);

                    if (init > 0)
                    {
                        // Looks at up to 100 characters after the label for the first tag whose
                        // text starts with a digit.
                        string versuinLine = version.Substring(init + patt.Length, Math.Min(100, version.Length - init - patt.Length));
                        int divIndex = versuinLine.IndexOf('>');
                        // Walks from each '>' to the character after it, skipping tags and text
                        // that does not start with a digit. Example: for a window of
                        // '</div><span><div>1.2.3</div>', the first two '>' are followed by '<'
                        // and the third by '1', so '1.2.3' (up to the next '<') is compared. Each
                        // step yields, spreading the scan over frames.
                        while (divIndex >= 0 && divIndex + 1 < versuinLine.Length)
                        {
                            yield return null;

                            if (versuinLine[divIndex + 1] == '<' || char.IsDigit(versuinLine[divIndex + 1]) == false)
                            {
                                divIndex = versuinLine.IndexOf('>', divIndex + 1);
                                continue;
                            }

                            int end = versuinLine.IndexOf('<', divIndex + 1);
                            // A digit run with no closing '<' inside the 100-character window is
                            // dropped without a comparison.
                            if (end < 0)
                                break;
                            string versionMarket = versuinLine.Substring(divIndex + 1, end - divIndex - 1);

                            CompareVersion(versionMarket);
                            break;
                        }
                    }
                }
                else
                    Debug.LogError("Check version on market fail! Error:" + loader.error);
            }

            // Runs whether or not the request succeeded, so a version stored by an earlier check
            // can still bring up the panel.
            ShowCheckResult();
        }
    }
}
