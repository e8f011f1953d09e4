/*
 * Fullscreen form of AdAgent that refreshes ad_ready on close and forwards close and shown events
 * to the interstitial listener.
 */
namespace OBTAVEL.ADS.Core.Mediation.Agents
{
	public abstract class InterstitialBaseAgent : AdAgent, IInterstitialAgent
	{
		public InterstitialBaseAgent (IInterstitialListener listener) : base(listener)
		{

		}

		public virtual void AdClosed()
		{
			ad_ready = IsAdReady ();
			((IInterstitialListener)listener).OnClosed ();
		}

		public virtual void AdShown()
		{
			((IInterstitialListener)listener).OnShown ();
		}
	}
}
