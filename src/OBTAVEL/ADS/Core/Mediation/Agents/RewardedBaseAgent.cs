/*
 * Adds reward completion to the interstitial agent: AdCompleted casts the stored listener back to
 * the IRewardedListener passed to the constructor.
 */
using OBTAVEL;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core.Mediation.Agents;

namespace OBTAVEL.ADS.Core.Mediation.Agents {

public abstract class RewardedBaseAgent : InterstitialBaseAgent, IRewardedAgent {

	public RewardedBaseAgent(IRewardedListener listener) : base(listener) { }

	public void AdCompleted () {
		((IRewardedListener)listener).OnCompleted();
	}
}

}
