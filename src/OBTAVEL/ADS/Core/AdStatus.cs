namespace OBTAVEL.ADS.Core
{
    /// <summary>
    /// State of a provider's initialisation, or of its ad of one type.
    /// </summary>
    public enum AdStatus
    {
        Unknown = 0,
        Loading,
        Succeeded,
        Error,
        Warning,
        Disposed,
        Skipped,
        Skipping,
        Ignore,
        NotSupported,
        Disabled,
        NoFill
    }
}
