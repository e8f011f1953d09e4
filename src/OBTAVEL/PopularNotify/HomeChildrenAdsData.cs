/*
 * Chooses, stores and loads the games advertised in the children-games box, and fetches their
 * icons. InitChildrenAds compares the rating data with the stored version, decides whether this
 * app runs in children mode, builds the list with SelectChildrenAdsContent, writes it as JSON to a
 * cache folder and raises OnDataUpdate. Load and LoadAsync read that file back. LoadContent gets
 * an icon for one entry, first from the local icon cache and then from the network. State is kept
 * in PlayerPrefs (version and children flag) and in the cached JSON file.
 */
using OBTAVEL.Audio;
using OBTAVEL.BasementService;
using OBTAVEL.NetworkRequest;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace OBTAVEL.PopularNotify {
    [Serializable]
    public class HomeChildrenAdsData {

        private const string thisAppForChildrenPref = "IsChildrenAdsOnly";
        private const string savedVersionPref = "ChildrenAdsDataV";
        private const string storageFileName = "AdsData.json";
        private const string serverContentHandler = "https://promo.example/Scr/popular_notify.php";
        private const string logPrefix = "HomeChildrenAdsData: ";
        private const string resourcesRoot = "HomeAds/";

        /// <summary>
        /// Reads -1 until a first save, so any data version of 0 or more triggers a rebuild.
        /// </summary>
        public static int StorageVersion {
            get { return PlayerPrefs.GetInt(savedVersionPref, -1); }
            set {
                PlayerPrefs.SetInt(savedVersionPref, value);
                NextFrameCall.SavePrefs();
            }
        }

        /// <summary>
        /// alias and content are parallel: content[i] is the image URL for alias[i], or empty when
        /// the server must be asked for one.
        /// </summary>
        public string[] alias;
        public string[] content;
        /// <summary>
        /// How many cards the box shows in landscape; 0 means there is nothing to show.
        /// </summary>
        public int countShow;

        /// <summary>
        /// Загрузит изображение рекламы
        /// </summary>
        public void LoadContent(int index, OnLoadContent onLoad) {
            if (onLoad == null) {
                return;
            }

            Sprite cachedIcon;
            // A cached icon is delivered at once, but the download below still starts. onLoad can
            // therefore run twice for one index, the second time with a fresh icon or with null.
            if (Texture2DUtils.TryLoadIconFor(alias[index], out cachedIcon)) {
                onLoad(alias[index], cachedIcon);
            }

            CoroutineHandler.Start(DownloadIcon(alias[index], content[index], onLoad));
        }

        public void Save() {
            if (this == null || alias == null || content == null) {
                return;
            }
            try {
                string dataFolder = GetStorageDataFolderPath();

                // Without a usable folder the data is not cached, and nothing is written.
                if (string.IsNullOrEmpty(dataFolder)) {
                    return;
                }

                string json = JsonUtility.ToJson(this);

                File.WriteAllText(Path.Combine(dataFolder, storageFileName), json);
            } catch (Exception x) {
                Utils.LogException(x, logPrefix + "Save to cache error");
            }
        }

        public delegate void OnLoadContent(string alias, Sprite content);

        /// <summary>
        /// Stored as the presence of a PlayerPrefs key: true writes it and false deletes it.
        /// </summary>
        public static bool isChildrenGame {
            set {
                if (value) {
                    PlayerPrefs.SetString(thisAppForChildrenPref, "1");
                } else {
                    PlayerPrefs.DeleteKey(thisAppForChildrenPref);
                }
                NextFrameCall.SavePrefs();
            }

            get { return PlayerPrefs.HasKey(thisAppForChildrenPref); }
        }


        /// <summary>
        /// Raised after each rebuild; LoadAsync subscribes here when no cached file exists yet.
        /// </summary>
        public static event Action<HomeChildrenAdsData> OnDataUpdate;

        /// <summary>
        /// Инициализация детской рекламы. Будет скачано новые данные если есть необходимость обновить сохраненную.
        /// </summary>
        public static void InitChildrenAds(PopularityData popularityData, PopularityRating ratingHandler) {
            if (popularityData == null) {
                Debug.LogWarning(logPrefix + "Initialization skipped because popularity data is null!");
                return;
            }

            string dataFolder = GetStorageDataFolderPath();
            if (dataFolder != null) {
                string cachedFile = Path.Combine(dataFolder, storageFileName);
                // An existing file saved from this data version or a newer one skips all work, so
                // OnDataUpdate is not raised and the children flag keeps its old value.
                if (StorageVersion >= popularityData.version && File.Exists(cachedFile)) {
                    return;
                }
            }

            int minimumElementsCount = 0;

            if (popularityData.isChildrens.Length > 0) {
                // Position is 1-based; below 1 means not yet looked up, and NOT_EXIST_IN_LIST is the
                // lookup's not-found value.
                if (ratingHandler.positionInRatingList < 1) {
                    ratingHandler.positionInRatingList = PopularityRating.FindAliasInList(
                        ConstSettings.GetApplicationAlias(),
                        popularityData.rating);

                    // The position becomes 1-based, so isChildrens is read at the alias's 0-based
                    // index. For example, an alias found at index 4 becomes position 5, and
                    // isChildrens[4] gives the minimum.
                    if (ratingHandler.positionInRatingList != PopularityRating.NOT_EXIST_IN_LIST) {
                        ++ratingHandler.positionInRatingList;
                        minimumElementsCount = popularityData.isChildrens[ratingHandler.positionInRatingList - 1];
                    }
                } else {
                    // A position stored by an earlier lookup is reused without searching again.
                    minimumElementsCount = popularityData.isChildrens[ratingHandler.positionInRatingList - 1];
                }

            }


            // Any positive minimum puts the app in children mode; zero, an empty isChildrens or an
            // alias missing from the rating clears it.
            isChildrenGame = minimumElementsCount > 0;

            HomeChildrenAdsData data = SelectChildrenAdsContent(popularityData, ratingHandler.GetInstalledAlias(), minimumElementsCount);

            data.Save();
            // Stored after the file is written. The early return also needs the file, so a failed
            // write makes the next call rebuild.
            StorageVersion = popularityData.version;

            if (OnDataUpdate != null) {
                OnDataUpdate(data);
            }
        }

        /// <summary>
        /// Builds the ad list in two passes. Games named by adsAlias, as 1-based positions in
        /// rating, come first, then other rating games, and every installed alias is skipped.
        /// </summary>
        private static HomeChildrenAdsData SelectChildrenAdsContent(PopularityData data, string[] installedAlias, int minimumCount) {
            // minimumCount == 0 или сколько указано
            // в приоритете все добавленные в ADS, все в Rating
            if (data.adsAlias == null || data.rating == null) {
                // Missing lists give an empty result with countShow 0, which makes the box skip to
                // the next scene.
                return new HomeChildrenAdsData { alias = new string[0], content = new string[0], countShow = 0 };
            }

            // Arrays are sized for the larger of the minimum and the ads list, and cut to the slots
            // filled at the end. Example: minimum 3, two ads, rating of 10 with 2 installed fills 2
            // ad slots and 1 from the rating.
            int len = Math.Max(minimumCount, data.adsAlias.Length);
            // Если он дойдет до конца массива, то его позиция соответствует количеству контента.
            int indexFill = 0;
            HomeChildrenAdsData result = new HomeChildrenAdsData {
                alias = new string[len],
                content = new string[len],
                countShow = minimumCount
            };
            HashSet<string> installed = new HashSet<string>(installedAlias);
            /// Заполняем первые позиции контентом для показа
            for (int iADS = 0; iADS < data.adsAlias.Length; iADS++) {
                // adsAlias is 1-based; an entry of 0 or one past the rating length is skipped.
                int adsIndex = data.adsAlias[iADS] - 1;

                if (adsIndex >= 0 && adsIndex < data.rating.Length) {
                    string aliasTmp = data.rating[adsIndex];

                    if (installed.Contains(aliasTmp) == false) {
                        result.alias[indexFill] = aliasTmp;

                        if (iADS >= data.adsContent.Length || String.IsNullOrEmpty(data.adsContent[iADS])) {
                            result.content[indexFill] = string.Empty;
                        } else if (data.adsContent[iADS].StartsWith("http")) {
                            result.content[indexFill] = data.adsContent[iADS];
                        } else {
                            result.content[indexFill] = "https://" + data.adsContent[iADS];
                        }

                        indexFill++;
                    }
                }
            }
            /// Добавляем больше элементов, чтобы наполнить массив
            // То-есть мы начинаем заполнять позиции тем, что не показываемся в ADS
            for (int iALIAS = 0; iALIAS < data.rating.Length && len > indexFill; iALIAS++) {
                string aliasTmp = data.rating[iALIAS];
                bool isAlready = false;

                for (int i = 0; i < indexFill; i++) {
                    if (aliasTmp == result.alias[i]) {
                        isAlready = true;
                        break;
                    }
                }

                if (!isAlready && installed.Contains(aliasTmp) == false) {
                    result.alias[indexFill] = aliasTmp;
                    result.content[indexFill] = string.Empty;
                    indexFill++;
                }
            }

            // Trims unused slots, so the arrays hold only games that can be shown.
            Array.Resize(ref result.alias, indexFill);
            Array.Resize(ref result.content, indexFill);
            // countShow never exceeds the entries found: a minimum of 3 with only 2 uninstalled
            // games gives 2.
            result.countShow = Math.Min(minimumCount, indexFill);
            return result;
        }

        /// <summary>
        /// Загружает данные из памяти. Вернёт null, если данных нет в памяти.
        /// Если используется OnDataUpdate:Action сперва сконфигурируйте перехватчик, а после вызывайте этот метод.
        /// </summary>
        public static HomeChildrenAdsData Load() {
            string dataFolder = GetStorageDataFolderPath();

            if (string.IsNullOrEmpty(dataFolder)) {
                return null;
            }

            string cacheFile = Path.Combine(dataFolder, storageFileName);

            // A missing or unreadable file gives null, and read errors are only logged.
            if (File.Exists(cacheFile)) {
                try {
                    return JsonUtility.FromJson<HomeChildrenAdsData>(File.ReadAllText(cacheFile));
                } catch (Exception x) {
                    Utils.LogException(x, logPrefix + "Read cache error:");
                }
            }

            return null;
        }

        /// <summary>
        /// Загружает данные из памяти, а при их отсутствии подписывает обработчик на OnDataUpdate:Action.
        /// </summary>
        public static void LoadAsync(Action<HomeChildrenAdsData> result) {
            HomeChildrenAdsData data = Load();
            if (data == null) {
                // The handler stays subscribed, so it runs on every later rebuild too, and it gets
                // nothing unless InitChildrenAds rebuilds.
                OnDataUpdate += result;
            } else if (result != null) {
                result(data);
            }
        }

        private static string GetStorageDataFolderPath() {
            string folder = Path.Combine(Application.temporaryCachePath, "ChildrenAds");
            if (!Directory.Exists(folder)) {
                try {
                    Directory.CreateDirectory(folder);
                } catch (Exception x) {
                    Utils.LogException(x, "HomeChildrenAdsData");
                    // Returns null when the folder cannot be created, which callers treat as no
                    // storage.
                    return null;
                }
            }

            return folder;
        }
        private static IEnumerator DownloadIcon(string alias, string content, OnLoadContent onLoad) {
            // With no image URL, the server is asked for one. The request carries the alias, a
            // platform code of 1 on iPhone player and 0 elsewhere, and an MD5 of the alias, the
            // platform code and a fixed salt string. The reply text is used as the image URL.
            if (string.IsNullOrEmpty(content)) {
                string platform = "0";

                if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    platform = "1";
                }

                string password = "YOUR_HASH_SALT";

                string md5Str = Utils.Md5Sum(alias + platform + password);

                string wwwApplicationUrl = serverContentHandler + "?alias=" + WWW.EscapeURL(alias) + "&platform=" + platform + "&hash=" + md5Str;

                using (WWW wwwGetContent = new WWW(wwwApplicationUrl)) {
                    yield return wwwGetContent;

                    while (!wwwGetContent.isDone) { yield return null; }

                    if (string.IsNullOrEmpty(wwwGetContent.error)) {
                        content = wwwGetContent.text;
                    } else {
                        Debug.LogError(logPrefix + "Can't get content URL from server. Error: " + wwwGetContent.error);
                        // A server error ends here without calling onLoad, so the card keeps
                        // whatever it already shows.
                        yield break;
                    }
                }
            }

            // An empty reply reports a null sprite, which makes HomeAdsChildrenElem hide its card.
            if (string.IsNullOrEmpty(content)) {
                if (onLoad != null) {
                    onLoad(alias, null);
                }
                yield break;
            }

            using (WWW downloader = new WWW(content)) {
                yield return downloader;
                while (!downloader.isDone) { yield return null; }

                if (string.IsNullOrEmpty(downloader.error)) {
                    // A 2x2 placeholder; LoadImageIntoTexture replaces its size and pixels with
                    // the downloaded image.
                    Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    downloader.LoadImageIntoTexture(tex);

                    if (tex) {
                        tex.filterMode = FilterMode.Trilinear;
                        Sprite icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));

                        if (onLoad != null) {
                            // Callback errors are logged and do not stop the caching below.
                            try {
                                onLoad(alias, icon);
                            } catch (Exception x) {
                                Utils.LogException(x, "HomeChildrenData");
                            }
                        }

                        // Caching waits one frame after the sprite is handed out.
                        yield return null;
                        Texture2DUtils.CacheLikeIconFor(alias, tex);
                    }

                }
            }
        }

        /// <summary>
        /// Empty on platforms other than iPhone and Android; HomeChildrenBox then loads no market
        /// sprite, and the cards clear their badge.
        /// </summary>
        public static string GetMarketIconResourcesPath() {
            switch (Utils.GetTargetPlatform()) {
                case RuntimePlatform.IPhonePlayer: return resourcesRoot + "appStore";
                case RuntimePlatform.Android: return resourcesRoot + "googleMarket";
            }
            return string.Empty;
        }
    }
}
