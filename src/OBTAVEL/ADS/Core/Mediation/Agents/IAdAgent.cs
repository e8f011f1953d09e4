namespace OBTAVEL.ADS.Core.Mediation.Agents
{
    /// <summary>
    /// One placement of one network: loads, shows and drops its ad.
    /// </summary>
    public interface IAdAgent
    {
        void ShowAd();
        bool IsAdReady();
        void DisposeAd();
        void SetConsent(bool consent);
        void LoadAd(bool position_changed, bool size_changed);
        string GetMediationName();
    }

    public interface IBannerAgent : IAdAgent
    {
        void HideAd();
    }

    public interface IInterstitialAgent : IAdAgent
    {
    }

    public interface IRewardedAgent : IAdAgent
    {
    }
}
