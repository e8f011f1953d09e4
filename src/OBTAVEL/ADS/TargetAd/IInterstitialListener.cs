using System;

namespace OBTAVEL.ADS.TargetAd
{
    /// <summary>
    /// A listener is disposed together with its content; no event may be raised after Dispose.
    /// </summary>
    public interface IInterstitialListener : IDisposable
    {
        /**
     * Called when the ad is received.
     */
        void OnAdLoaded();

        /**
         * Called when the ad failed to load.
         */
        void OnAdFailedToLoad(int code);

        /**
         * Called when the ad is closed.
         */
        void OnAdClosed();

        /**
         * Called when the ad is clicked.
         */
        void OnAdClicked();

        /**
         * Called when the ad is shown.
         */
        void OnAdOpened();

        /**
         * Called when the video has completed playing.
         */
        void OnVideoCompleted();
    }
}
