/*
 * Decides which ad mediation providers the game uses and in what order for each ad format. The
 * static constructor loads the bundled settings asset for the target platform, and creates it from
 * OBTAVELSettings when it is absent. On Android, Load then replaces those settings with remote
 * rules, taken from a one-hour file cache or downloaded with retries. Each time, Load merges in
 * the bundled values that the remote data lacks. Settings store Banner, Interstitial and Rewarded
 * as lists of indices into providers, and the flag bytes use 2 as an "unset" marker between
 * parsing and the merge. FindCreateProviders separately pairs each provider entry with a factory
 * delegate that it finds by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using OBTAVEL.ADS.Core.Mediation.Common;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

namespace OBTAVEL.ADS.Core
{
    /// <summary>
    /// Holds the process-wide settings instance. The static constructor fills settings on first use
    /// of the class, and Load may later replace it with merged remote data.
    /// </summary>
    public class AdsSettings
    {
        private const string resources_main_path = "AdsSettings";

        static AdsSettings()
        {
            RuntimePlatform current_platform = Utils.GetTargetPlatform();
            // In the Editor, both the Android and iOS assets are prepared, so each one is created
            // from OBTAVELSettings if it is missing. The one matching Utils.GetTargetPlatform
            // becomes settings. Any other target gets an empty instance with zero providers.
            if (Application.isEditor)
            {
                AdsSettingsData androidData = PrepareDataForPlatform(RuntimePlatform.Android);
                AdsSettingsData iOSData = PrepareDataForPlatform(RuntimePlatform.IPhonePlayer);
                switch (current_platform)
                {
                    case RuntimePlatform.Android: settings = androidData; break;
                    case RuntimePlatform.IPhonePlayer: settings = iOSData; break;
                    default:
                        settings = ScriptableObject.CreateInstance<AdsSettingsData>();
                        settings.providers = new MediationInfo[0];
                        break;
                }
            }
            else settings = PrepareDataForPlatform(current_platform);
        }

        /// <summary>
        /// Starts as the bundled asset and is replaced by Load after a successful parse of cached
        /// or downloaded data.
        /// </summary>
        public static AdsSettingsData settings { get; private set; }

        /// <summary>
        /// Loads "AdsSettings" plus the platform name from Resources; if missing, creates the asset
        /// and fills it from OBTAVELSettings. An unnamed platform yields the bare "AdsSettings"
        /// path.
        /// </summary>
        private static AdsSettingsData PrepareDataForPlatform(RuntimePlatform platform)
        {
            string name = GetPlatformName(platform);
            AdsSettingsData data = Resources.Load<AdsSettingsData>(resources_main_path + name);
            if (!data)
            {
                data = Utils.CreateScriptableAsset<AdsSettingsData>("Assets/Resources/AdsSettings" + name + ".asset");
                data.OverwriteFromOBTAVELSettings(platform);
            }
            return data;
        }

        /// <summary>
        /// Supplies the suffix of the Resources path, so Android resolves to "AdsSettingsAndroid"
        /// and an iPhone player to "AdsSettingsIOS".
        /// </summary>
        internal static string GetPlatformName(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "IOS";
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Editor settings hold one "Dummy" provider, which DummyProvider's attribute matches. One
        /// array instance is shared by all three orders, so editing one order edits the others.
        /// </summary>
        public static AdsSettingsData CreateForEditor()
        {
            AdsSettingsData data = ScriptableObject.CreateInstance<AdsSettingsData>();
            data.providers = new MediationInfo[] {new MediationInfo("Dummy")};

            data.Interstitial = data.Banner = data.Rewarded = new int[] {1, 0};
            return data;
        }

        /// <summary>
        /// Searches the assembly that declares AdsSettings.
        /// </summary>
        public static void FindCreateProviders(MediationInfo[] providers, Func<IAdProvider>[] result)
        {
            FindCreateProviders(typeof(AdsSettings).Assembly, providers, result);
        }

        /// <summary>
        /// Fills result[j] with a factory for providers[j], so result must be at least as long as
        /// providers. Entries with no matching class, or whose class lacks a usable Create method,
        /// keep their previous value. A type qualifies only if it has the attribute and implements
        /// IAdProvider. If two types name the same network, the one later in GetTypes order
        /// overwrites the earlier one's slots.
        /// </summary>
        public static void FindCreateProviders(Assembly assembly, MediationInfo[] providers,
            Func<IAdProvider>[] result)
        {
            if (result == null || providers == null || providers.Length == 0)
            {
                AdsManager.LogWarning("Find Providers skiped with empty arguments");
                return;
            }

            Type providerAttrType = typeof(AdsProviderNetAttribute);

            Type baseType = typeof(IAdProvider);

            Type[] types;
            try
            {
                // If the assembly's types cannot be listed, the exception is logged and nothing is
                // filled.
                types = assembly.GetTypes();
            }
            catch (Exception e)
            {
                Utils.LogException(e, "@ AdsError @  GetTypes()");
                return;
            }

            for (int i = 0; i < types.Length; i++)
            {
                try
                {
                    object[] attributes = types[i].GetCustomAttributes(providerAttrType, false);
                    if (attributes.Length > 0 && baseType.IsAssignableFrom(types[i]))
                    {
                        AdsProviderNetAttribute providerAttr = attributes[0] as AdsProviderNetAttribute;
                        Func<IAdProvider> createMethod = null;
                        string provider_net = providerAttr.network;
                        // One type can serve several provider entries with the same net. The
                        // delegate is built on the first match and then reused for every later
                        // matching index.
                        for (int j = 0; j < providers.Length; j++)
                        {
                            if (providers[j] == null || providers[j].net != provider_net)
                                continue;

                            if (createMethod == null)
                            {
                                try
                                {
                                    MethodInfo info = types[i].GetMethod(AdsProviderNetAttribute.method,
                                        BindingFlags.Public | BindingFlags.Static);
                                    // The break skips the type's remaining entries in two cases:
                                    // when there is no public static Create, or when Create cannot
                                    // bind to Func<IAdProvider>. CreateDelegate throws on a bind
                                    // failure, and that exception is logged.
                                    if (info == null) break;

                                    createMethod = Delegate.CreateDelegate(typeof(Func<IAdProvider>),
                                        info, true) as Func<IAdProvider>;
                                }
                                catch (Exception e)
                                {
                                    Utils.LogException(e, "@ AdsError @ " +
                                                          " of type " + types[i].FullName);
                                }

                                if (createMethod == null)
                                    break;
                            }

                            result[j] = createMethod;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one type is logged with its index, and scanning continues with
                    // the next type.
                    Utils.LogException(e, "@ AdsError @ index = " + i);
                }
            }
        }


        /// <summary>
        /// Calls complete with the settings to use: the dummy settings in the Editor, the bundled
        /// asset on non-Android players, and remote rules on Android. On Android, complete can run
        /// twice: once with the bundled settings after the first failed download, and again when a
        /// later retry succeeds.
        /// </summary>
        public static void Load(Action<AdsSettingsData> complete)
        {
            if (Application.isEditor)
            {
                AdsManager.Log("AdsRemoteSettings loaded for Editor");
                complete(CreateForEditor());
                return;
            }

            if (Application.platform != RuntimePlatform.Android)
            {
                complete(settings);
                return;
            }

            // A fresh instance has null providers, which Overwrite(string) relies on to tell the
            // local JSON format from the remote one.
            AdsSettingsData result = ScriptableObject.CreateInstance<AdsSettingsData>();

            string cache_path = Path.Combine(Application.temporaryCachePath, remote_file_name);
            // The cache is read only while Utils.HasTimePassed reports that an hour has not passed
            // since the stamp a successful download sets. A missing, stale or unparsable cache
            // falls through to the download.
            if (File.Exists(cache_path) && !Utils.HasTimePassed(time_stamp_remote_update_prefs,
                    TimeSpan.FromHours(1), true))
            {
                string json_data = null;
                try
                {
                    json_data = File.ReadAllText(cache_path);
                }
                catch (Exception exc)
                {
                    Utils.LogException(exc, "@ AdsError @ ");
                }

                // A read error leaves json_data null, which Overwrite rejects, so the download
                // path runs.
                if (result.Overwrite(json_data))
                {
                    AdsManager.Log("AdsRemoteSettings loaded from cache");
                    // Fills provider settings, orders, the AdMob app id and unset flags from the
                    // bundled settings before result replaces them.
                    result.Overwrite(settings);
                    settings = result;
                    complete(result);
                    return;
                }
            }


            CoroutineHandler.Start(LoadRemoteAction(complete, result), false);
        }


        /// <summary>
        /// Builds the request for mediation rules. Android and iPhone each get their own platform
        /// id, and all other platforms share one fallback id. The alias is URL-escaped, and the
        /// hash is an MD5 of the alias, the platform id and a fixed string. The country parameter
        /// is added only for a non-empty location, and LoadRemoteAction passes none.
        /// </summary>
        public static string GetRemoteUrl(string location, RuntimePlatform platform)
        {
            string platform_id;
            switch (platform)
            {
                case RuntimePlatform.Android:
                    platform_id = "0";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    platform_id = "1";
                    break;
                default:
                    platform_id = "9";
                    break;
            }

            string app_alias = ConstSettings.GetApplicationAlias();
            string url = "https://promo.example/Scr/getmediationrules.php?platform=" + platform_id +
                         "&bundle=" + WWW.EscapeURL(app_alias) +
                         "&hash=" + Utils.Md5Sum(app_alias + platform_id + "MEDIATION_HASH_SALT");
            if (!string.IsNullOrEmpty(location))
                url += "&country=" + location;
            return url;
        }

        /// <summary>
        /// Coroutine that keeps trying until one download parses. It waits while the device reports
        /// no network, then requests the rules. On an HTTP, network, empty-body or parse failure,
        /// it waits 20 seconds and tries again, reusing the same result instance.
        /// </summary>
        private static IEnumerator LoadRemoteAction(Action<AdsSettingsData> complete, AdsSettingsData result)
        {
            string urlGetContent = GetRemoteUrl(null, Application.platform);
            bool activeLocal = false;
            AdsManager.Log("LoadRemote:" + urlGetContent);

            while (true)
            {
                while (Application.internetReachability == NetworkReachability.NotReachable)
                    yield return null;

                string jsonData = null;
                using (UnityWebRequest loader = UnityWebRequest.Get(urlGetContent))
                {
                    // The request is awaited and then also polled until isDone before the response
                    // is read.
                    yield return loader.SendWebRequest();

                    while (!loader.isDone)
                        yield return null;

                    if (loader.isHttpError || loader.isNetworkError)
                    {
                        AdsManager.LogError("AdsRemoteSettings load failed with error: " +
                                            loader.error + " |Core:" + loader.responseCode);
                    }
                    else
                    {
                        // Trimming makes a whitespace-only body count as empty.
                        jsonData = loader.downloadHandler.text.Trim();
                    }
                }

                if (string.IsNullOrEmpty(jsonData))
                {
                    AdsManager.LogError("AdsRemoteSettings downloaded empty data");
                }
                else
                {
                    if (result.Overwrite(jsonData))
                    {
                        // The cache write runs on the next frame through NextFrameCall. The time
                        // stamp set here is what keeps Load on the cache for the next hour.
                        NextFrameCall.Add(() => SaveRemoteToCache(jsonData));
                        Utils.SetCurrentTimeToPref(time_stamp_remote_update_prefs);
                        // The location comes from the remote JSON and is sent to analytics only
                        // when present.
                        if (!string.IsNullOrEmpty(result.Location))
                            AnalyticsManager.Log("OBTAVEL_AdEvent", "locality", result.Location);

                        result.Overwrite(settings);
                        settings = result;
                        AdsManager.Log("AdsRemoteSettings loaded new version");

                        complete.Invoke(result);
                        // The break ends the retry loop, so no further downloads happen after a
                        // success.
                        break;
                    }
                }

                // After the first failed attempt, complete gets the bundled settings so the caller
                // can proceed. Later failures only retry.
                if (!activeLocal)
                {
                    activeLocal = true;
                    complete.Invoke(settings);
                }

                yield return new WaitForSeconds(20f);
            }
        }

        private const string time_stamp_remote_update_prefs = "adsremotelasttime";

        private const string remote_file_name = "AdsRemoteOrder";

        /// <summary>
        /// Writes to the same temporary cache file that Load reads. Write errors are only logged.
        /// </summary>
        public static void SaveRemoteToCache(string json_data)
        {
            try
            {
                string cache_path = Path.Combine(Application.temporaryCachePath, remote_file_name);
                File.WriteAllText(cache_path, json_data);
            }
            catch (Exception exc)
            {
                Utils.LogException(exc, "@ AdsError @ ");
            }
        }
    }

    /// <summary>
    /// Remote JSON format: each ad format lists its providers in order as full MediationInfo
    /// entries rather than indices, along with the detected location.
    /// </summary>
    [Serializable]
    public class AdsRemoteSettings
    {
        public MediationInfo[] Banner;
        public MediationInfo[] Interstitial;
        public MediationInfo[] Rewarded;

        public string Location;


        /// <summary>
        /// Builds a provider list from all three orders plus the low-priority entry, then converts
        /// each order to indices into that list. With all orders empty or missing the list holds
        /// only the low-priority entry.
        /// </summary>
        internal void ParseAndOverwriteTo(AdsSettingsData data)
        {
            // Duplicates across formats collapse through MediationInfo equality, so a provider
            // listed for both banner and interstitial appears once in providers.
            HashSet<MediationInfo> provider_list = new HashSet<MediationInfo>();
            AddUniqueProviders(Banner, ref provider_list);
            AddUniqueProviders(Interstitial, ref provider_list);
            AddUniqueProviders(Rewarded, ref provider_list);

            // The low-priority entry is always added. HashSet enumeration order decides where
            // CopyTo puts it, so its index is searched for afterwards.
            MediationInfo low_priority = MediationInfo.CreateOBTAVELTargetLow();
            provider_list.Add(low_priority);

            data.providers = new MediationInfo[provider_list.Count];
            provider_list.CopyTo(data.providers);

            int low_priority_index = -1;
            for (int i = data.providers.Length - 1; i >= 0; i--)
            {
                if (low_priority.Equals(data.providers[i]))
                {
                    low_priority_index = i;
                    break;
                }
            }

            // Example: a Banner order [X, Y] with providers [Y, Low, X] gives [2, 0, 1], so the
            // low-priority entry ends that format's order.
            data.Banner = GenerateOrder(Banner, data.providers, low_priority_index);
            data.Interstitial = GenerateOrder(Interstitial, data.providers, low_priority_index);
            data.Rewarded = GenerateOrder(Rewarded, data.providers, low_priority_index);

            data.Location = Location;
        }

        /// <summary>
        /// Maps each entry to its index in providers and appends append_index. Example: order of 2
        /// with append_index 3 gives [a, b, 3]. A negative index is "none" and not appended;
        /// unmatched entries stay 0.
        /// </summary>
        private static int[] GenerateOrder(MediationInfo[] order, MediationInfo[] providers, int append_index)
        {
            if (order == null || order.Length == 0)
                return new int[0];

            int length = order.Length;
            int[] result = new int[append_index >= 0 ? length + 1 : length];
            for (int i = 0; i < length; i++)
            {
                MediationInfo provider = order[i];
                for (int j = 0; j < providers.Length; j++)
                {
                    if (provider.Equals(providers[j]))
                    {
                        result[i] = j;
                        break;
                    }
                }
            }

            if (append_index >= 0) result[length] = append_index;

            return result;
        }

        /// <summary>
        /// The ref parameter lets a null set be built from source. The caller always passes an
        /// existing set, so entries are added one by one.
        /// </summary>
        private static void AddUniqueProviders(MediationInfo[] source, ref HashSet<MediationInfo> result)
        {
            if (source != null && source.Length > 0)
            {
                if (result == null)
                    result = new HashSet<MediationInfo>(source);
                else
                    for (int i = 0; i < source.Length; i++)
                        result.Add(source[i]);
            }
        }
    }

    /// <summary>
    /// Serialized settings asset. Banner, Interstitial and Rewarded hold positions in providers,
    /// tried in order. Each flag byte is 0 or 1, or 2 while a parse has not set it.
    /// </summary>
    [Serializable]
    public class AdsSettingsData : ScriptableObject
    {
        public int[] Banner;
        public int[] Interstitial;
        public int[] Rewarded;

        public MediationInfo[] providers;

        public string Location;

        public string admob_app_id;

        /// <summary>
        /// Defaults to 1, so children tagging is on for a new asset until JSON or OBTAVELSettings
        /// turns it off.
        /// </summary>
        [SerializeField] private byte children_tagged = 1;

        public bool childrenTagged
        {
            // Only the value 1 reads as true, so the transient 2 reads as false.
            get => children_tagged == 1;
            set => children_tagged = value ? (byte) 1 : (byte) 0;
        }

        [SerializeField] private byte for_families;

        public bool forFamilies
        {
            get => for_families == 1;
            set => for_families = value ? (byte) 1 : (byte) 0;
        }

        [SerializeField] private byte ask_consent;

        public bool askConsent
        {
            get => ask_consent == 1;
            set => ask_consent = value ? (byte) 1 : (byte) 0;
        }

        /// <summary>
        /// Parses jsonData either in the local format (with providers) or the remote format. Flags
        /// absent from the JSON remain 2 for the merge with the bundled settings; they are restored
        /// only when parsing fails.
        /// </summary>
        internal bool Overwrite(string jsonData)
        {
            if (string.IsNullOrEmpty(jsonData))
                return false;

            // Each flag is saved and then set to 2. After parsing, any flag the JSON omitted can
            // then be recognized for the later merge or for restoring.
            byte saved_children_tagged = children_tagged;
            children_tagged = 2;

            byte saved_for_families = for_families;
            for_families = 2;

            byte saved_ask_consent = ask_consent;
            ask_consent = 2;

            bool result = false;
            // Clearing providers when the text mentions that key makes the null check below
            // reflect what this JSON set, rather than earlier contents.
            if (providers != null && jsonData.IndexOf("providers") > 0)
                this.providers = null;

            try
            {
                // FromJsonOverwrite writes only the fields present in the JSON, so the local
                // format is accepted when providers is non-null afterwards.
                JsonUtility.FromJsonOverwrite(jsonData, this);
                if (providers != null)
                    result = true;
            }
            catch
            {
                // ignored
            }

            if (!result)
            {
                try
                {
                    // Fallback for the remote format. ParseAndOverwriteTo rebuilds providers, the
                    // three orders and Location, and any exception leaves result false.
                    AdsRemoteSettings remoteSettings = JsonUtility.FromJson<AdsRemoteSettings>(jsonData);
                    remoteSettings.ParseAndOverwriteTo(this);
                    result = true;
                }
                catch (Exception e)
                {
                    Utils.LogException(e, "@ AdsError @ ");
                }
            }

            // 2 means the JSON did not set the flag; if parsing failed, the previous value is put
            // back.
            if (!result && children_tagged == 2)
                children_tagged = saved_children_tagged;
            if (!result && for_families == 2)
                for_families = saved_for_families;
            if (!result && ask_consent == 2)
                ask_consent = saved_ask_consent;

            return result;
        }

        /// <returns>Has AdUnits Editor Settings</returns>
        internal bool OverwriteFromOBTAVELSettings(RuntimePlatform platform)
        {
            // The two flags are copied before the platform check, so they change even when the
            // method returns false. askConsent is not touched here.
            childrenTagged = OBTAVELSettings.settings.advanced_ads_children_tagged;
            forFamilies = OBTAVELSettings.settings.advanced_ads_for_families;

            OBTAVELSettingsData.ProviderSettings[] provider_settings;
            // Only Android and iPhone have provider settings. Other platforms return false and
            // leave providers and the orders unchanged.
            switch (platform)
            {
                case RuntimePlatform.Android:
                    provider_settings = OBTAVELSettings.settings.android_provider_settings;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    provider_settings = OBTAVELSettings.settings.ios_provider_settings;
                    break;
                default: return false;
            }

            if (provider_settings == null || provider_settings.Length == 0)
                return false;

            // There are four fixed slots: AdMob High, Mid and Low, plus AdMobRewarded. advanced[i]
            // collects the ad units for mediations[i], and count tracks how many slots are used.
            MediationInfo[] mediations =
            {
                new MediationInfo("AdMob", "High", null),
                new MediationInfo("AdMob", "Mid", null),
                new MediationInfo("AdMob", "Low", null),
                new MediationInfo("AdMobRewarded", string.Empty, null),
            };

            GoogleBaseProvider.GoogleAdsParams[] advanced =
                new GoogleBaseProvider.GoogleAdsParams[mediations.Length];

            int count = 0;
            for (int i = 0; i < provider_settings.Length; i++)
            {
                string param = provider_settings[i].param;

                GoogleBaseProvider.GoogleAdsParams current;
                // Each param is routed by substring, in this order: HIGHGAD goes to slot 0, MIDGAD
                // to slot 1, REWARDED to slot 3 (its value is the rewarded unit), and anything
                // else to slot 2. INTERSTITIAL or BANNER then picks which unit gets the value. A
                // param with neither still creates its slot without setting a unit.
                if (param.Contains("HIGHGAD"))
                {
                    if (advanced[0] == null)
                    {
                        ++count;
                        advanced[0] = new GoogleBaseProvider.GoogleAdsParams();
                    }

                    current = advanced[0];
                }
                else if (param.Contains("MIDGAD"))
                {
                    if (advanced[1] == null)
                    {
                        ++count;
                        advanced[1] = new GoogleBaseProvider.GoogleAdsParams();
                    }

                    current = advanced[1];
                }
                else if (param.Contains("REWARDED"))
                {
                    if (advanced[3] == null)
                    {
                        ++count;
                        advanced[3] = new GoogleBaseProvider.GoogleAdsParams();
                    }

                    advanced[3].reward_AdUnit = provider_settings[i].value;
                    continue;
                }
                else
                {
                    if (advanced[2] == null)
                    {
                        ++count;
                        advanced[2] = new GoogleBaseProvider.GoogleAdsParams();
                    }

                    current = advanced[2];
                }

                if (param.Contains("INTERSTITIAL"))
                    current.inter_AdUnit = provider_settings[i].value;
                else if (param.Contains("BANNER"))
                    current.banner_AdUnit = provider_settings[i].value;
            }


            // Used slots are packed in slot order, so indices shift past skipped slots. Example:
            // if only a HIGHGAD banner param and a REWARDED param are present, the result is
            // providers [High, Rewarded], Banner [0], Interstitial [] and Rewarded [1].
            providers = new MediationInfo[count];

            List<int> banner_order = new List<int>(4);
            List<int> inter_order = new List<int>(4);
            List<int> rewarded_order = new List<int>();

            for (int i = 0, count_index = 0; i < 4; i++)
            {
                GoogleBaseProvider.GoogleAdsParams ad_params = advanced[i];
                if (ad_params != null)
                {
                    providers[count_index] = mediations[i];
                    // Each provider's settings carry its ad units serialized as JSON.
                    providers[count_index].settings = JsonUtility.ToJson(ad_params);

                    if (!string.IsNullOrEmpty(ad_params.banner_AdUnit))
                        banner_order.Add(count_index);
                    if (!string.IsNullOrEmpty(ad_params.inter_AdUnit))
                        inter_order.Add(count_index);
                    if (!string.IsNullOrEmpty(ad_params.reward_AdUnit))
                        rewarded_order.Add(count_index);

                    count_index++;
                }
            }

            Banner = banner_order.ToArray();
            Interstitial = inter_order.ToArray();
            Rewarded = rewarded_order.ToArray();

            return true;
        }

        /// <summary>
        /// Merges the bundled data into these parsed settings. Values already set here win, and
        /// data only fills the gaps.
        /// </summary>
        internal void Overwrite(AdsSettingsData data)
        {
            // With no providers of its own, the instance takes data's providers and keeps its
            // parsed orders unchanged.
            if (providers == null || providers.Length == 0)
            {
                providers = data.providers;
            }
            else if (data.providers != null && data.providers.Length > 0)
            {
                MediationInfo low_priority = MediationInfo.CreateOBTAVELTargetLow();
                bool has_low_priority = false;
                for (int i = 0; i < providers.Length; i++)
                {
                    MediationInfo provider = providers[i];
                    // A provider without settings takes them from an equal bundled provider. When
                    // several match, the last one wins.
                    if (string.IsNullOrEmpty(provider.settings))
                    {
                        for (int j = 0; j < data.providers.Length; j++)
                        {
                            if (provider.Equals(data.providers[j]))
                                provider.settings = data.providers[j].settings;
                        }
                    }

                    if (!has_low_priority && provider.Equals(low_priority))
                        has_low_priority = true;
                }

                // When the low-priority entry is missing, it is appended, and each order kept
                // below gets its index appended. Example: providers [A, B] with Banner [1, 0]
                // become [A, B, Low] with Banner [1, 0, 2].
                if (!has_low_priority)
                    providers = Utils.CopyAndAddToEnd(providers, low_priority);

                // If the bundled order is empty or missing, this order is cleared, so a format the
                // bundled settings leave out stays off whatever the remote data lists.
                if (data.Banner == null || data.Banner.Length == 0)
                    Banner = new int[0];
                else if (!has_low_priority)
                    Banner = Utils.CopyAndAddToEnd(Banner, providers.Length - 1);


                if (data.Interstitial == null || data.Interstitial.Length == 0)
                    Interstitial = new int[0];
                else if (!has_low_priority)
                    Interstitial = Utils.CopyAndAddToEnd(Interstitial, providers.Length - 1);


                if (data.Rewarded == null || data.Rewarded.Length == 0)
                    Rewarded = new int[0];
                else if (!has_low_priority)
                    Rewarded = Utils.CopyAndAddToEnd(Rewarded, providers.Length - 1);
            }


            // The AdMob app id and any flag still at 2 are taken from data.
            if (string.IsNullOrEmpty(admob_app_id))
                admob_app_id = data.admob_app_id;

            if (children_tagged == 2)
                children_tagged = data.children_tagged;
            if (for_families == 2)
                for_families = data.for_families;
            if (ask_consent == 2)
                ask_consent = data.ask_consent;
        }
    }
}
