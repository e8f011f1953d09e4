// Stand-in for the Java class com.psvplugins.ads.OBTAVELAdAdapter, the native mediation adapter of the
// promoted-app ads. Statically it takes the game's ad factory (setAdFactory), filters the aliases of
// the promoted apps down to those installed on the device (JavaStore.InstalledPackages) and converts
// dp to pixels. As the native mediation would, once it has the factory it asks it for an interstitial
// and a banner with the ad unit's server params; each request gets an adapter object of its own, which
// the game reports to (onAdLoaded, onAdOpened... are logged by the bridge) and which keeps its state.
// The host asks for more ads, shows or destroys the interstitial and clicks the banner (TargetAd).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JavaStandIns
{
    [JavaClass(Name)]
    public class TargetAdAdapter
    {
        public const string Name = "com.psvplugins.ads.OBTAVELAdAdapter";
        /// <summary>The server params of the ad units as the mediation hands them to the adapter.</summary>
        public const string ServerParams = "{\"group\":\"main\",\"locale\":\"en\",\"delay\":5,\"model\":\"Low\",\"content\":-1}";

        static AndroidJavaProxy factory;
        /// <summary>The last interstitial asked for: its adapter and the handler the game gave back.</summary>
        public static TargetAdAdapter Interstitial { get; private set; }
        public static TargetAdAdapter Banner { get; private set; }

        /// <summary>The last event the game reported: loaded, failed N, opened, clicked, closed, completed.</summary>
        public string state = "requested";
        /// <summary>The banner's content as loaded: the app's name, the PNG icons, the background.</summary>
        public string name;
        public byte[] icon, installIcon, background;
        AndroidJavaObject handler;
        AndroidJavaRunnable onClick;

        public static void setAdFactory(AndroidJavaProxy adFactory)
        {
            factory = adFactory;
            RequestInterstitial(ServerParams, false);
            RequestBanner(ServerParams);
        }

        /// <summary>Indices (in the newline-separated list) of the aliases installed on the device.</summary>
        public static int[] filterInstalledApps(string aliases)
        {
            HashSet<string> installed = JavaStore.InstalledPackages;
            return aliases.Split('\n').Select((alias, i) => installed.Contains(alias) ? i : -1).Where(i => i >= 0).ToArray();
        }

        public static float convertDpToPixel(float dp) => dp * Screen.dpi / 160f;

        /// <summary>Asks the factory for an interstitial (a rewarded video with handleComplete); null before setAdFactory.</summary>
        public static TargetAdAdapter RequestInterstitial(string serverParams, bool handleComplete)
        {
            if (factory == null) return null;
            var adapter = new TargetAdAdapter();
            adapter.handler = factory.Invoke("BuildInterstitial", new object[] { adapter, serverParams, handleComplete });
            return Interstitial = adapter;
        }

        public static TargetAdAdapter RequestBanner(string serverParams)
        {
            if (factory == null) return null;
            var adapter = new TargetAdAdapter();
            factory.Invoke("BuildBanner", new object[] { adapter, serverParams });
            return Banner = adapter;
        }

        /// <summary>Shows the last interstitial through the handler the game gave back, once it has loaded.</summary>
        public static bool Show()
        {
            if (Interstitial == null || Interstitial.handler == null || Interstitial.state != "loaded") return false;
            Interstitial.handler.Call("Show");
            return true;
        }

        /// <summary>Releases the last interstitial, as the mediation does when it drops the ad.</summary>
        public static bool Destroy()
        {
            if (Interstitial == null || Interstitial.handler == null) return false;
            Interstitial.handler.Call("Destroy");
            Interstitial.handler = null;
            return true;
        }

        /// <summary>A tap on the loaded banner runs the click action the game gave.</summary>
        public static bool ClickBanner()
        {
            if (Banner == null || Banner.onClick == null) return false;
            Banner.onClick();
            return true;
        }

        public override string ToString() => Name;

        public void onAdLoaded() => state = "loaded";
        public void onAdFailedToLoad(int code) => state = "failed " + code;
        public void onAdOpened() => state = "opened";
        public void onAdClicked() => state = "clicked";
        public void onAdClosed() => state = "closed";
        public void onVideoCompleted() => state = "completed";

        public void onAdLoaded(AndroidJavaRunnable onClick, string name, byte[] icon, byte[] installIcon, byte[] background)
        {
            this.onClick = onClick;
            this.name = name;
            this.icon = icon;
            this.installIcon = installIcon;
            this.background = background;
            state = "loaded";
        }
    }
}
