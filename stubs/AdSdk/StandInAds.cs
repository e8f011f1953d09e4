// Shared by the ad SDK stand-ins (stubs/GoogleMobileAds, AudienceNetwork, AppLovin, ChartboostSDK,
// InMobiAds, KidozSDK, Vungle, UnityEngine/Advertisements and Monetization). There is no ad network
// here: a requested ad loads after LoadDelay seconds (unscaled game time), or fails with "No Fill"
// when NoFill names its SDK or its unit/placement id ("all" for every ad). A shown full-screen ad
// stays until the host closes it (CloseShown, host command `close`); a rewarded video counts as
// watched when it was on screen for VideoLength seconds. Banners only log where they are shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdSdk
{
    public static class StandInAds
    {
        public static float LoadDelay = 1f;
        public static float VideoLength = 5f;
        /// <summary>SDK names (GoogleMobileAds, AudienceNetwork...) or unit ids that get no fill; "all" for every ad.</summary>
        public static readonly HashSet<string> NoFill = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static readonly List<(double due, Action action)> pending = new List<(double, Action)>();
        static bool hooked;
        static string shown;
        static float shown_at;
        static Action<bool> close;

        /// <summary>The full-screen ad on screen ("SDK kind unit"), or null.</summary>
        public static string Shown => shown;

        static void Log(string sdk, string kind, string unit, string what) => Debug.Log("AdSdk: " + sdk + " " + kind + " " + unit + " " + what);

        /// <summary>Runs action after delay seconds of unscaled time, at the end of a frame.</summary>
        public static void After(float delay, Action action)
        {
            if (!hooked) { hooked = true; Player.LateTick += Tick; }
            pending.Add((Time.unscaledTime + delay, action));
        }

        static void Tick()
        {
            var due = pending.FindAll(p => p.due <= Time.unscaledTime + 1e-4);
            pending.RemoveAll(p => p.due <= Time.unscaledTime + 1e-4);
            foreach (var p in due) p.action();
        }

        /// <summary>Loads an ad: loaded or failed("No Fill") after LoadDelay.</summary>
        public static void Load(string sdk, string kind, string unit, Action loaded, Action<string> failed)
        {
            Log(sdk, kind, unit, "requested");
            bool fill = !(NoFill.Contains("all") || NoFill.Contains(sdk) || (unit != null && NoFill.Contains(unit)));
            After(LoadDelay, () =>
            {
                Log(sdk, kind, unit, fill ? "loaded" : "no fill");
                if (fill) loaded();
                else failed("No Fill");
            });
        }

        /// <summary>Puts a full-screen ad on screen until CloseShown; closed(watched) is called then.</summary>
        public static void Show(string sdk, string kind, string unit, Action<bool> closed)
        {
            if (close != null) CloseShown();
            shown = sdk + " " + kind + " " + unit;
            shown_at = Time.unscaledTime;
            close = closed;
            Log(sdk, kind, unit, "shown");
        }

        /// <summary>Closes the full-screen ad on screen; false when there is none.</summary>
        public static bool CloseShown()
        {
            if (close == null) return false;
            var closed = close;
            bool watched = Time.unscaledTime - shown_at >= VideoLength - 1e-4;
            Debug.Log("AdSdk: " + shown + " closed" + (watched ? " (watched)" : ""));
            close = null;
            shown = null;
            closed(watched);
            return true;
        }

        public static void Banner(string sdk, string unit, bool visible, string where)
        {
            Log(sdk, "banner", unit, visible ? "shown at " + where : "hidden");
        }
    }
}
