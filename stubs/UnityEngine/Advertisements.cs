// Stand-in for Unity Ads (UnityEngine.Advertisements banners, UnityEngine.Monetization placements):
// the members the Unity provider calls. The SDK fetches a placement by itself the first time it is
// asked about and again after each show; loads, fills and shows go through AdSdk.StandInAds.
using System;
using System.Collections.Generic;
using AdSdk;

namespace UnityEngine.Advertisements
{
    public enum BannerPosition { TOP_LEFT, TOP_CENTER, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT }

    public class BannerLoadOptions
    {
        public Action<string> errorCallback;
        public Action loadCallback;
    }

    public static class Advertisement
    {
        public static bool debugMode { get; set; }

        public static class Banner
        {
            const string sdk = "UnityAds";
            static BannerPosition position = BannerPosition.BOTTOM_CENTER;
            static string placement;
            static bool shown;
            public static bool isLoaded { get; private set; }

            public static void SetPosition(BannerPosition position) { Banner.position = position; }

            public static void Load(string placementId, BannerLoadOptions options)
            {
                placement = placementId;
                StandInAds.Load(sdk, "banner", placementId, () => { isLoaded = true; options?.loadCallback?.Invoke(); },
                    error => options?.errorCallback?.Invoke(error));
            }

            public static void Show(string placementId)
            {
                if (!isLoaded) return;
                shown = true;
                StandInAds.Banner(sdk, placementId, true, position.ToString());
            }

            public static void Hide(bool destroy = false)
            {
                if (shown) StandInAds.Banner(sdk, placement, false, null);
                shown = false;
                if (destroy) isLoaded = false;
            }
        }
    }
}

namespace UnityEngine.Monetization
{
    public enum PlacementContentState { Ready, NotAvailable, Waiting, NoFill, Disabled }
    public enum ShowResult { Finished, Skipped, Failed }

    public class PlacementContentStateChangeEventArgs : EventArgs
    {
        public string placementId { get; set; }
        public PlacementContentState newState { get; set; }
    }

    public class MetaData
    {
        public MetaData(string category) { }
        /// <summary>
        /// Keys and values are dropped here, and SetMetaData does nothing, while Unity Ads records
        /// them and passes them to the SDK.
        /// </summary>
        public void Set(string key, object value) { }
    }

    public class ShowAdCallbacks
    {
        public Action<ShowResult> finishCallback;
        public Action startCallback;
    }

    public class PlacementContent
    {
        public string placementId { get; internal set; }
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        public void Show(ShowAdCallbacks callbacks) => Monetization.Show(placementId, callbacks);
    }

    public static class Monetization
    {
        const string sdk = "UnityAds";
        static readonly Dictionary<string, PlacementContentState> placements = new Dictionary<string, PlacementContentState>();

        public static event EventHandler<PlacementContentStateChangeEventArgs> onPlacementContentStateChange;
        public static bool isInitialized { get; private set; }
        public static bool isSupported => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        /// <summary>
        /// A fixed string here, not the SDK's version number.
        /// </summary>
        public static string version => "stand-in";

        /// <summary>Initialised after the load delay; isInitialized tells it.</summary>
        public static void Initialize(string gameId, bool testMode)
        {
            StandInAds.After(StandInAds.LoadDelay, () => isInitialized = true);
        }

        public static void SetMetaData(MetaData data) { }

        public static bool IsReady(string placementId)
        {
            Fetch(placementId);
            return placementId != null && placements.TryGetValue(placementId, out var state) && state == PlacementContentState.Ready;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            return IsReady(placementId) ? new ShowAdPlacementContent { placementId = placementId } : null;
        }

        /// <summary>Starts fetching a placement not yet held; a no-fill is fetched again when next asked about.</summary>
        static void Fetch(string placementId)
        {
            if (!isInitialized || string.IsNullOrEmpty(placementId) || placements.ContainsKey(placementId))
                return;
            placements[placementId] = PlacementContentState.Waiting;
            StandInAds.Load(sdk, "placement", placementId, () => Change(placementId, PlacementContentState.Ready), error =>
            {
                Change(placementId, PlacementContentState.NoFill);
                placements.Remove(placementId);
            });
        }

        static void Change(string placementId, PlacementContentState state)
        {
            placements[placementId] = state;
            onPlacementContentStateChange?.Invoke(null, new PlacementContentStateChangeEventArgs { placementId = placementId, newState = state });
        }

        internal static void Show(string placementId, ShowAdCallbacks callbacks)
        {
            if (!placements.TryGetValue(placementId, out var state) || state != PlacementContentState.Ready) return;
            placements[placementId] = PlacementContentState.NotAvailable;
            callbacks?.startCallback?.Invoke();
            StandInAds.Show(sdk, "placement", placementId, watched =>
            {
                callbacks?.finishCallback?.Invoke(watched ? ShowResult.Finished : ShowResult.Skipped);
                placements.Remove(placementId);
                Fetch(placementId);
            });
        }
    }
}
