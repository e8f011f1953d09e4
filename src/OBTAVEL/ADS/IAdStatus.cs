using OBTAVEL.ADS.Core;

namespace OBTAVEL.ADS
{
    /// <summary>
    /// The state of one provider for one ad type, as the debug window shows it.
    /// </summary>
    public interface IAdStatus
    {
        AdStatus status { get; }
        bool IsReady();
        string GetIdentifier();
        string GetMediationName();
        string GetError();
        /// <summary>Takes the provider out of the order for a while, or puts it back.</summary>
        void ToggleIgnoreMode();
    }
}
