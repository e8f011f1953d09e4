namespace OBTAVEL.ADS
{
    /// <summary>
    /// Kinds of ads. Banner, Interstitial and Rewarded have a manager each; the other names are
    /// used by single callers (AppLovin's own spelling, the promoted-app analytics), each with a
    /// value of its own, so no switch or Enum.GetValues sees one value twice. 255 stands for none.
    /// </summary>
    public enum AdType
    {
        Banner = 0,
        Interstitial = 1,
        Rewarded = 2,
        Native = 3,
        BANNER = 4,
        INTERSTITIAL = 5,
        REWARDED = 6,
        None = 7,
        InterstitialComplete = 8,
        InterstitialClose = 9
    }
}
