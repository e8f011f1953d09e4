using System;
using UnityEngine;

namespace OBTAVEL.ADS.TargetAd.Android
{
    public sealed class BannerListener : IBannerListener
    {
        private readonly AndroidJavaObject adapter;

        public BannerListener(AndroidJavaObject adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// This releases the Java adapter; the object must not be used after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (adapter != null)
            {
                adapter.Dispose();
            }
        }

        public void OnAdFailedToLoad(int code)
        {
            adapter.Call("onAdFailedToLoad", code);
        }

        public void OnAdLoaded(Action OnClick, string appName, Sprite appIcon, Sprite installIcon, byte[] backgroundImage)
        {
            // A failure to encode the app icon propagates, whereas a failed install icon is
            // replaced by an empty array.
            byte[] icon = Texture2DUtils.EncodeToPNG(appIcon.texture);
            byte[] install;
            try
            {
                install = Texture2DUtils.EncodeToPNG(installIcon.texture);
            }
            catch(Exception ex)
            {
                Utils.LogException(ex, "Banner Install Icon");
                install = new byte[0];
            }
            // OnClick is wrapped as a Java Runnable, which native code runs on its own thread, so
            // the click is handed to the main thread for the next frame.
            adapter.Call("onAdLoaded", new AndroidJavaRunnable(() => NextFrameCall.Add(OnClick)), appName, icon, install, backgroundImage);
        }
    }
}
