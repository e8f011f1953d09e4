// Stand-in for the Vungle plugin (global Vungle class and AdFinishedEventArgs): the members the
// Vungle provider calls. Ads load, fail and play through AdSdk.StandInAds; results come as events.
using System;
using System.Collections.Generic;
using AdSdk;

public class AdFinishedEventArgs : EventArgs
{
    public bool WasCallToActionClicked { get; set; }
    public bool IsCompletedView { get; set; }
}

public static class Vungle
{
    const string sdk = "Vungle";
    public enum Consent { Undefined, Accepted, Denied }

    public static event Action<string, bool> adPlayableEvent;
    public static event Action<string, AdFinishedEventArgs> onAdFinishedEvent;
    public static event Action<string> onAdStartedEvent;
    public static event Action onInitializeEvent;

    static readonly HashSet<string> available = new HashSet<string>();
    public static Consent consent { get; private set; }

    /// <summary>Initialises after the load delay (onInitializeEvent).</summary>
    public static void init(string appId)
    {
        StandInAds.After(StandInAds.LoadDelay, () => onInitializeEvent?.Invoke());
    }

    public static void updateConsentStatus(Consent status, string version) { consent = status; }
    public static bool isAdvertAvailable(string placement) => available.Contains(placement);

    public static void loadAd(string placement)
    {
        StandInAds.Load(sdk, "video", placement, () => { available.Add(placement); adPlayableEvent?.Invoke(placement, true); },
            error => adPlayableEvent?.Invoke(placement, false));
    }

    public static void playAd(string placement)
    {
        if (!available.Remove(placement)) return;
        onAdStartedEvent?.Invoke(placement);
        StandInAds.Show(sdk, "video", placement, watched =>
            onAdFinishedEvent?.Invoke(placement, new AdFinishedEventArgs { IsCompletedView = watched }));
    }
}
