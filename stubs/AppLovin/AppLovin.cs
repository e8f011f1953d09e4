// Stand-in for the AppLovin plugin (global AppLovin class): the members the AppLovin provider calls.
// Ads load, fail and show through AdSdk.StandInAds; each result is sent, as the plugin does, by
// SendMessage("onAppLovinEventReceived", "<EVENT><TYPE>|<zone>") to the object named in
// SetUnityAdListener (events LOADED, LOADFAILED, DISPLAYED, HIDDEN, APPROVED; types INTER, REWARD, BANNER).
using System.Collections.Generic;
using AdSdk;
using UnityEngine;

/// <summary>
/// Each zone enters its kind's set when StandInAds reports a load and leaves it when shown, so one
/// load allows one interstitial or rewarded show, while a banner zone stays in its set for repeated
/// shows. InitializeSdk, SetTestAdsEnabled and SetVerboseLoggingOn do nothing here, unlike the
/// plugin, which passes them to the native SDK.
/// </summary>
public static class AppLovin
{
    const string sdk = "AppLovin";
    static string listener_name;
    static readonly HashSet<string> inters = new HashSet<string>(), rewardeds = new HashSet<string>(), banners = new HashSet<string>();
    static string banner_shown;
    static string position = "center bottom";

    public static string sdkKey { get; private set; }
    public static bool hasUserConsent { get; private set; }

    public static void SetSdkKey(string key) { sdkKey = key; }
    public static void InitializeSdk() { }
    public static void SetTestAdsEnabled(string enabled) { }
    public static void SetVerboseLoggingOn(string on) { }
    public static void SetHasUserConsent(string consent) { hasUserConsent = consent == "true"; }
    public static void SetUnityAdListener(string gameObjectName) { listener_name = gameObjectName; }

    static void Send(string ev)
    {
        GameObject listener = listener_name == null ? null : GameObject.Find(listener_name);
        if (listener != null) listener.SendMessage("onAppLovinEventReceived", ev);
    }

    static void Load(HashSet<string> cache, string kind, string type, string zone)
    {
        StandInAds.Load(sdk, kind, zone, () => { cache.Add(zone); Send("LOADED" + type + "|" + zone); },
            error => Send("LOADFAILED" + type + "|" + zone));
    }

    static void Show(HashSet<string> cache, string kind, string type, string zone)
    {
        if (!cache.Remove(zone)) return;
        Send("DISPLAYED" + type + "|" + zone);
        StandInAds.Show(sdk, kind, zone, watched =>
        {
            if (watched && type == "REWARD") Send("APPROVED" + type + "|" + zone);
            Send("HIDDEN" + type + "|" + zone);
        });
    }

    /// <summary>x and y as the provider passes them (its own position codes).</summary>
    public static void SetAdPosition(float x, float y) { position = x + " " + y; }
    public static void LoadAd(string zone) => Load(banners, "banner", "BANNER", zone);

    public static void ShowAd(string zone)
    {
        if (!banners.Contains(zone)) return;
        banner_shown = zone;
        StandInAds.Banner(sdk, zone, true, position);
        StandInAds.After(0, () => Send("DISPLAYEDBANNER|" + zone));
    }

    public static void HideAd()
    {
        if (banner_shown == null) return;
        StandInAds.Banner(sdk, banner_shown, false, null);
        banner_shown = null;
    }

    public static void PreloadInterstitial(string zone) => Load(inters, "interstitial", "INTER", zone);
    public static bool HasPreloadedInterstitial(string zone) => inters.Contains(zone);
    public static void ShowInterstitial() { foreach (var zone in inters) { ShowInterstitialForZoneId(zone); return; } }
    public static void ShowInterstitialForZoneId(string zone) => Show(inters, "interstitial", "INTER", zone);

    public static void LoadRewardedInterstitial(string zone) => Load(rewardeds, "rewarded", "REWARD", zone);
    public static bool IsIncentInterstitialReady(string zone) => rewardeds.Contains(zone);
    public static void ShowRewardedInterstitialForZoneId(string zone) => Show(rewardeds, "rewarded", "REWARD", zone);
}
