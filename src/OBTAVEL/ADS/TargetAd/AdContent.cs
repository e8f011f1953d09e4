using System;

namespace OBTAVEL.ADS.TargetAd
{
    /// <summary>
    /// Content that can be shown by the Interstitial ad mode.
    /// </summary>
    [Serializable]
    public enum AdContent
    {
        /// <summary>
        /// I don't care, the filter isn't proceed.
        /// </summary>
        Uncnow = -1,
        /// <summary>
        /// Any content in the filter will be proceed.
        /// </summary>
        Any = 0,
        /// <summary>
        /// Show only unit that contains Static data.
        /// </summary>
        StaticOnly = 1,
        /// <summary>
        /// Show only unit that contains Video data.
        /// </summary>
        VideoOnly = 2,
        /// <summary>
        /// Show only unit that contains Banner data.
        /// </summary>
        BannerOnly = 3,
        /// <summary>
        /// Show only unit that contains Rewarded data.
        /// </summary>
        RewardedOnly = 4
    }
}
