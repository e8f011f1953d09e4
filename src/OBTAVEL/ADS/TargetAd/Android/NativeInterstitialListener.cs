/*
 * Lets native Java code drive an InterstitialContent through a Java interface proxy. Show and
 * Destroy arrive from native code, so both are queued onto the next Unity frame rather than run
 * directly.
 */
using UnityEngine;

namespace OBTAVEL.ADS.TargetAd.Android
{
    public sealed class NativeInterstitialListener : AndroidJavaProxy
    {
        public const string nativeInterface = "com.psvplugins.ads.UnityInterstitialHandler";

        readonly InterstitialContent handler;

        public NativeInterstitialListener(InterstitialContent handler)
            : base(nativeInterface)
        {
            this.handler = handler;
        }

        public void Show()
        {
            NextFrameCall.Add(handler.ShowInterstitial);
        }

        public void Destroy()
        {
            NextFrameCall.Add(handler.Dispose);
        }
    }

}
