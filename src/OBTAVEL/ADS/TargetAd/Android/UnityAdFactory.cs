/*
 * Acts as the Unity-side factory that the native ad adapter class calls into, once CreateNative
 * has registered an instance with it. BuildInterstitial and BuildBanner each wrap the given Java
 * adapter in a listener, parse the server parameters with defaults on bad JSON, and queue the
 * content's Request for the next frame. The static helpers open the same native class for each
 * call, for installed-app filtering and dp-to-pixel conversion.
 */
using UnityEngine;

namespace OBTAVEL.ADS.TargetAd.Android
{
    public sealed class UnityAdFactory : AndroidJavaProxy
    {
        public const string nativeInterface = "com.psvplugins.ads.UnityAdFactory";
        public const string nativeClass = "com.psvplugins.ads.OBTAVELAdAdapter";

        public UnityAdFactory() : base(nativeInterface)
        {
        }

        /// <summary>
        /// The returned proxy goes back to the Java caller, which can later trigger Show or Destroy
        /// on this interstitial.
        /// </summary>
        public AndroidJavaProxy BuildInterstitial(AndroidJavaObject adapter, string serverParams, bool handleComplete)
        {
            var listener = new InterstitialListener(adapter);
            var sp = ServerParams.FromJson(serverParams);
            var handler = new InterstitialContent(listener, sp, handleComplete);
            NextFrameCall.Add(handler.Request);
            return new NativeInterstitialListener(handler);
        }

        public void BuildBanner(AndroidJavaObject adapter, string serverParams)
        {
            var listener = new BannerListener(adapter);
            var sp = ServerParams.FromJson(serverParams);
            var request = new BannerContent(listener, sp);
            NextFrameCall.Add(request.Request);
        }
        public static void CreateNative()
        {
            using (var jc = new AndroidJavaClass(nativeClass))
            {
                jc.CallStatic("setAdFactory", new UnityAdFactory());
            }
        }

        public static int[] FilterInstalledApps(string listAlias)
        {
            using (var jc = new AndroidJavaClass(nativeClass))
            {
                return jc.CallStatic<int[]>("filterInstalledApps", listAlias);
            }
        }

        public static float ConvertDpToPixel(float dp)
        {
            using (var jc = new AndroidJavaClass(nativeClass))
            {
                return jc.CallStatic<float>("convertDpToPixel", dp);
            }
        }
    }
}
