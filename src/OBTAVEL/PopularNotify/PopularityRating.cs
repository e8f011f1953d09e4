/*
 * Picks the popularity data to use, from the local cache, a bundled resource or a fresh download,
 * and runs a platform-specific rating object through setup before handing the parsed data to
 * subscribers. The static InitDefault builds the instance and subscribes to language changes. It
 * then passes either an empty string (load locally) or the downloaded JSON to the instance
 * InitDefault. If the parsed version is newer than the stored one, UpdateLocalData caches the JSON
 * and runs the native steps one per frame; otherwise only the last position is read. Both paths
 * end in InitializeDoneCall, which fires the queued callbacks, disposes the instance and sets the
 * static ready flag. The base hooks do nothing; subclasses override them.
 */
using System;
using System.Collections;
using UnityEngine;
using System.IO;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace OBTAVEL.PopularNotify
{
    public class PopularityRating : IDisposable
    {
        /// <summary>
        /// Set only after the first initialization finishes; OnInitialize reads it to choose
        /// between calling back at once and queueing the callback.
        /// </summary>
        static bool dataReady;
        public PopularityData popularityData;

        /// <summary>
        /// Starts at -1, the same value as NOT_POPULAR.
        /// </summary>
        public int positionLocal = -1;
        /// <summary>
        /// Stays at NOT_EXIST_IN_LIST until FindSelfInRatingList writes a real position or a
        /// sentinel.
        /// </summary>
        public int positionInRatingList = NOT_EXIST_IN_LIST;

        /// <summary>
        /// Protected, so instances come from Builder, which also picks the platform subclass.
        /// </summary>
        protected PopularityRating() { }

        //==================================================================
        public static string dataFileServerURL
        {
            get
            {
                string platformName = string.Empty;

                // The Windows editor reuses the Android data and the Mac editor the iOS data; the
                // WSA players and any other platform leave the segment empty, so the URL has no
                // platform part.
                switch (Utils.GetTargetPlatform())
                {
                    case RuntimePlatform.Android: // Native Android data
                    case RuntimePlatform.WindowsEditor: // Native Android data for editor tests
                        platformName = "Android";
                        break;
                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.OSXEditor: // Native IOS(Mac) data for editor tests
                        platformName = "IOS";
                        break;
                    case RuntimePlatform.WSAPlayerX64:
                    case RuntimePlatform.WSAPlayerX86:
                        break;
                }
                // The parts are joined with no separator, e.g. "Android" + target group +
                // "PriorityGames.json" after the base path.
                return "https://data.studio.example/GameData/" + platformName + OBTAVELSettings.settings.ads_target_group + fileOnServer;
            }
        }
        //==================================================================
        const string fileOnServer = "PriorityGames.json";

        /// <summary>
        /// All sentinels are negative, so none can clash with a real list index, which
        /// FindAliasInList returns as 0 or more.
        /// </summary>
        public const int NOT_EXIST_IN_LIST = -5;
        public const int NOT_FOUND_LIST = -10;
        public const int NOT_POPULAR = -1;

        /// <summary>
        /// PlayerPrefs keys: the number of days between server checks and the date of the last
        /// successful download.
        /// </summary>
        public const string delayDaysCheckDataPref = "PriorityLogicDelayDays";
        public const string dataNextCheckDatePref = "PriorityLogicCheckDate";
        public const string dataFileResourcePath = "OBTAVELPriorityGames";
        //==================================================================
        public static PopularityRating Builder()
        {
            // The editors get the base class, with no-op hooks and the default cache path, and
            // Android gets the native subclass; every other platform gets null.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor: return new PopularityRating();
                case RuntimePlatform.Android: return new PopularityRatingAndroid();
                default: return null;
            }
        }
        //==================================================================
        [AwakeStatic(false)]
        public static void InitDefault()
        {
            // Marked done before the null check, so platforms without an implementation still
            // count as initialized.
            AwakeStatic.Done(typeof(PopularityRating));

            PopularityRating popul = Builder();
            if (popul == null) return;

            Subscribe();

            // Never outdated in the editor; elsewhere HasTimePassed compares the stored check date
            // with the day interval, which defaults to 1 when no value was saved.
            bool isOutdated = !Application.isEditor && Utils.HasTimePassed(dataNextCheckDatePref, PlayerPrefs.GetInt(delayDaysCheckDataPref, 1), true);
            if (!isOutdated)
            {
                // An empty string tells LoadData to use the cache file or the bundled resource,
                // and not to touch the check date.
                popul.InitDefault(string.Empty);
            }
            else
                CoroutineHandler.Start(PopularityData.DownloadData(dataFileServerURL, popul.InitDefault), redownloadAfterDelay: false);
        }
        //==================================================================
        public void InitDefault(string dataJson)
        {
            // Passed by ref because, for an empty input, LoadData replaces it with the local text;
            // that text is later cached and sent to the native side.
            popularityData = LoadData(ref dataJson);
            if (popularityData == null) return;

            // Each load, cached or downloaded, resets the day interval used by the next outdated
            // check.
            SetDelayCheckVersionDays(popularityData.delayUpdateDays);

            //convert data and set position to local data
            if (GetStoredDataVersion() < popularityData.version)
                CoroutineHandler.Start(UpdateLocalData(popularityData, dataJson));
            else
            {
                // In the editor, the base stored version is int.MaxValue, so this branch is always
                // taken and the position stays NOT_POPULAR.
                positionLocal = GetLastRatingPosition();

                HomeChildrenAdsData.InitChildrenAds(popularityData, this);
                NextFrameCall.Add(InitializeDoneCall);
            }
        }
        //==================================================================
        public PopularityData LoadData(ref string dataJson)
        {
            // Non-empty input only comes from a download, so the check date is stamped only then;
            // empty input falls back to local sources and returns null if none exists.
            if (string.IsNullOrEmpty(dataJson))
            {
                if (!LoadLocalDataJson(ref dataJson))
                    return null;
            }
            else
                Utils.SetCurrentTimeToPref(dataNextCheckDatePref);

            try
            {
                // Parse failures are logged and return null, which makes InitDefault stop without
                // raising InitializeEvent.
                return JsonUtility.FromJson<PopularityData>(dataJson);
            }
            catch (Exception ex)
            {
                Utils.LogException(ex, "PopularityRating");
                return null;
            }
        }
        //================================================================== 
        public IEnumerator UpdateLocalData(PopularityData popularityData, string dataJson)
        {
            // The stored version is updated whenever a path exists, even if the write threw.
            string filePath = GetPopularityDataPath();
            if (!string.IsNullOrEmpty(filePath))
            {
                try { File.WriteAllText(filePath, dataJson); }
                catch (Exception ex) { Utils.LogException(ex, "PopularityRating: write cache data error:"); }
                SetStoredDataVersion(popularityData.version);
            }
            else
                Debug.LogError("PopularityRating: Can not be saved because native GetPopularityDataPath() is empty.");
            // Each native step runs on its own frame, spreading the plugin calls out instead of
            // doing them all at once.
            yield return null;

            InitNativePopularityData(dataJson);
            yield return null;

            // Must follow InitNativePopularityData, because the native list only exists after the
            // data is loaded.
            FindSelfInRatingList();
            // проверка если гра нещодавно установилась и ее нету в списках то гра не должна быть популярной
            if (positionInRatingList == NOT_EXIST_IN_LIST)
                positionInRatingList = NOT_POPULAR;
            else
            {
                yield return null;
                // The remaining steps run in this order: installed apps, local position,
                // cancelling own notifications, checking other modules, style and brand, then
                // building notifications.
                FindAllInstalledApps();
                yield return null;
                InitLocalRatingPosition();
                yield return null;
                CancelSelfNotifications();
                yield return null;
                CheckOtherLocalRatingModules();
                yield return null;
                SetNotificationStyle(OBTAVELSettings.settings.popul_notify_style, OBTAVELSettings.settings.popul_notify_background_res);
                yield return null;
                SetBrandName(OBTAVELSettings.settings.ads_target_group);
                yield return null;
                BuildNotifications();

                // Logs the local position set by InitLocalRatingPosition.
                AnalyticsManager.Log(AnalyticsEvents.pr, "Rating", positionLocal);
                yield return null;
            }

            // Both the popular and the not-popular outcomes reach the same completion path as the
            // branch in InitDefault.
            HomeChildrenAdsData.InitChildrenAds(popularityData, this);
            NextFrameCall.Add(InitializeDoneCall);
        }
        //================================================================== 
        public bool LoadLocalDataJson(ref string dataJson)
        {
            // Tries the cache file first and then the bundled resource. A read error leaves
            // dataJson as passed, so it still falls back to the resource; the result is false only
            // when both give nothing.
            string filePath = GetPopularityDataPath();
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                try { dataJson = File.ReadAllText(filePath); }
                catch (Exception ex) { Utils.LogException(ex, "PopularityRating: Read data error:"); }
            }

            if (string.IsNullOrEmpty(dataJson))
            {
                var hardData = Resources.Load<TextAsset>(dataFileResourcePath);
                if (hardData) dataJson = hardData.text;
                else
                {
                    Debug.LogError("PopularityRating: PopularityData not found. Initialization Popularity modules are canceled.");
                    return false;
                }
            }

            return true;
        }
        //==================================================================
        public void InitializeDoneCall()
        {
            // Queued callbacks fire once and the event is cleared, so a later OnInitialize must
            // take the dataReady path.
            if (InitializeEvent != null)
            {
                InitializeEvent.Invoke(popularityData, this);
                InitializeEvent = null;
            }

            // Releases the native handle, so this instance should not be used for native calls
            // after its callbacks return.
            Dispose();
            dataReady = true;
        }
        //==================================================================
        static event Action<PopularityData, PopularityRating> InitializeEvent;
        /// <summary>
        /// After readiness, each call builds a fresh instance, reloads data from the cache (a null
        /// JSON string counts as empty), and disposes the instance as soon as the callback returns.
        /// </summary>
        public static void OnInitialize(Action<PopularityData, PopularityRating> callback)
        {
            if (callback == null) throw new ArgumentNullException($"PopularityRating OnInitialize");

            if (dataReady)
            {
                using (var popul = Builder())
                {
                    string jsonData = null;
                    var data = popul.LoadData(ref jsonData);
                    callback(data, popul);
                }
            }
            else InitializeEvent += callback;
        }
        //================================================================== 
        public static void Subscribe()
        {
            // Only Android subscribes; it also pushes the current language at once, so the plugin
            // has it before any language-loaded event.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    LocalizationManager.OnLanguageLoaded += PopularityRatingAndroid.SetLanguage;
                    PopularityRatingAndroid.SetLanguage(Languages.GetLanguage());
                    break;
            }
        }

        public static void Unsubscribe()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: LocalizationManager.OnLanguageLoaded -= PopularityRatingAndroid.SetLanguage; break;
            }
        }
        //================================================================== 
        public static void SetDelayCheckVersionDays(int delayDays)
        {
            // Persisted through PlayerPrefs, with the save deferred to NextFrameCall.
            PlayerPrefs.SetInt(delayDaysCheckDataPref, delayDays);
            NextFrameCall.SavePrefs();
        }
        //================================================================== 
        public static int FindAliasInList(string alias, string[] list)
        {
            // Exact, case-sensitive match returning the first index, e.g. "b" in ["a","b","b"]
            // gives 1; no match, or an empty list, gives NOT_EXIST_IN_LIST (-5).
            for (int i = 0; i < list.Length; i++)
                if (alias == list[i])
                    return i;
            return NOT_EXIST_IN_LIST;
        }
        //================================================================== 
        protected virtual void InitNativePopularityData(string jsonData) { }
        //================================================================== 
        public virtual void FindSelfInRatingList() { }
        //================================================================== 
        public virtual void FindAllInstalledApps() { }
        /// <summary>
        /// A new empty array, never null.
        /// </summary>
        public virtual string[] GetInstalledAlias() { return new string[0]; }
        //==================================================================
        public virtual void InitLocalRatingPosition() { }
        public virtual int GetLastRatingPosition() { return NOT_POPULAR; }
        //================================================================== 
        public virtual void CancelSelfNotifications() { }
        public virtual void CheckOtherLocalRatingModules() { }
        public virtual void BuildNotifications() { }
        //================================================================== 
        public virtual void SetModeScheduleNotify(byte mode = 2) { }

        public virtual void SetNotificationStyle(int style, string background) { }

        public virtual void SetBrandName(string brandName) { }

        public virtual void SetNotificationText(string title, string message) { }

        public virtual void SetNotificationTextFromServer() { }
        //==================================================================
        public virtual int GetStoredDataVersion() { return int.MaxValue; }

        public virtual void SetStoredDataVersion(int version) { }

        /// <summary>
        /// The default cache file lives under Unity's persistent data path.
        /// </summary>
        public virtual string GetPopularityDataPath() { return Application.persistentDataPath + "/LocalPriorityGames.json"; }
        //================================================================== 
        public virtual void Dispose() { }
        //==================================================================
    }
}
