/*
 * Banner form of AdAgent, adding only the HideAd call that banner agents must supply.
 */
namespace OBTAVEL.ADS.Core.Mediation.Agents
{
	public abstract class BannerBaseAgent : AdAgent, IBannerAgent
	{
		public BannerBaseAgent (IBannerListener listener) : base(listener)
		{
		}
		#region IBannerAgent implementation

		public abstract void HideAd();
		#endregion
	}
}
