namespace OBTAVEL.ADS.Core
{
    /// <summary>
    /// One ad network, found by its [AdsProviderNet] attribute and made by its static Create().
    /// The manager initialises it, then asks it for ads of each type.
    /// </summary>
    public interface IAdProvider
    {
        /// <summary>Reads info.settings and answers through listener.OnInitialized, at once or later.</summary>
        void Init(MediationInfo info, IAdProviderListener listener, bool children_tagged, bool for_families);
        void SetLocation(string location);
        void SetConsent(bool consent);
        /// <summary>Starts loading an ad; false when the provider has none of the type.</summary>
        bool RequestAd(AdType type, bool position_changed, bool size_changed);
        void DisposeAd(AdType type);
        bool IsAdReady(AdType type);
        void ShowAd(AdType type);
        void HideAd(AdType type);
        string GetMediationName(AdType type);
    }

    /// <summary>
    /// What a provider tells the manager of its initialisation, and its log lines.
    /// </summary>
    public interface IAdProviderListener
    {
        /// <summary>factory is the provider's way to its ad types, null on failure.</summary>
        void OnInitialized(bool success, IAdAgentFactory factory, string message);
        void Log(string message);
        void LogError(string message);
    }

    /// <summary>
    /// Hands an initialised provider the listener of one ad type; false when it has no such ads.
    /// </summary>
    public interface IAdAgentFactory
    {
        bool TrySetBannerListener(IBannerListener listener);
        bool TrySetInterListener(IInterstitialListener listener);
        bool TrySetRewardedListener(IRewardedListener listener);
    }

    /// <summary>
    /// Hears one ad type of one provider. The banner's place and size are asked of it.
    /// </summary>
    public interface IBannerListener
    {
        void OnClick();
        void OnLoaded();
        void OnFailedToLoad(string error);
        AdPosition GetPosition();
        AdSize GetSize();
    }

    public interface IInterstitialListener : IBannerListener
    {
        void OnShown();
        void OnClosed();
    }

    public interface IRewardedListener : IInterstitialListener
    {
        /// <summary>The video was watched to the end: the reward is earned.</summary>
        void OnCompleted();
    }
}
