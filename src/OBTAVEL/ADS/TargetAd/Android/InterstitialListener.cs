/*
 * Forwards each interstitial lifecycle event to a Java adapter object. Each event calls the
 * matching lower camel case method on the adapter, so the native side learns when the ad loads,
 * fails, opens, is clicked, closes or finishes its video.
 */
using UnityEngine;

namespace OBTAVEL.ADS.TargetAd.Android
{
    public sealed class InterstitialListener : IInterstitialListener
    {
        private readonly AndroidJavaObject adapter;

        public InterstitialListener(AndroidJavaObject adapter)
        {
            this.adapter = adapter;
        }

        public void Dispose()
        {
            if (adapter != null)
            {
                adapter.Dispose();
            }
        }

        public void OnAdClicked()
        {
            adapter.Call("onAdClicked");
        }

        public void OnAdClosed()
        {
            adapter.Call("onAdClosed");
        }

        /// <summary>
        /// The failure code is passed unchanged, for example TargetAdManager's CODE_NO_FILL value
        /// 3.
        /// </summary>
        public void OnAdFailedToLoad(int code)
        {
            adapter.Call("onAdFailedToLoad", code);
        }

        public void OnAdLoaded()
        {
            adapter.Call("onAdLoaded");
        }

        public void OnAdOpened()
        {
            adapter.Call("onAdOpened");
        }

        public void OnVideoCompleted()
        {
            adapter.Call("onVideoCompleted");
        }
    }
}
