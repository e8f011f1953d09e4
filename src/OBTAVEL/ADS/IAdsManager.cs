namespace OBTAVEL.ADS
{
    /// <summary>
    /// The ad mediation as the rest of the code reaches it, through AdsInterop.manager.
    /// </summary>
    public interface IAdsManager
    {
        /// <summary>Loads the settings and builds the providers; banner and interstitial run only when ads are enabled.</summary>
        void InitAds(bool ads_enabled);
        void SetConsent(bool consent);
        bool ShowAd(AdType type);
        bool HideAd(AdType type);
        bool IsAdLoaded(AdType type);
        /// <summary>The provider and mediation class of the last ad shown of the type.</summary>
        void GetLastInfo(AdType type, out string label, out string mediation);
        /// <summary>One status per provider in the type's order.</summary>
        IAdStatus[] GetStatus(AdType type);
    }
}
