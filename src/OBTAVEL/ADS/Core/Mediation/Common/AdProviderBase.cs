/*
 * Maps each AdType to the one agent its subclass supplies, and forwards load, show, hide, dispose,
 * readiness and consent calls to that agent, doing nothing when it is missing. Init must come
 * first: it stores the listener and content settings, then hands the settings string to the
 * subclass's ProcessParams, which reports back through OnInitialized. Protected helpers such as
 * AdShown and AdClosed let subclasses raise agent events while skipping null agents.
 */
using System;
using OBTAVEL;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core.Mediation;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;

namespace OBTAVEL.ADS.Core.Mediation.Common {

public abstract class AdProviderBase : IAdProvider, IAdAgentFactory {

	public const string demo_id = "DEMO";

	protected IAdProviderListener listener;
	protected AdContentSettings ad_content_settings;
	protected bool consent = true;

	private bool init_passed;

	protected AdProviderBase() { }

	protected abstract void ProcessParams(string json_settings);
	protected abstract string GetNetwork();

	protected abstract IBannerAgent GetBannerAgent();
	protected abstract IInterstitialAgent GetInterstitialAgent();
	protected abstract IRewardedAgent GetReweardedAgent();

	public abstract bool TrySetBannerListener(IBannerListener listener);
	public abstract bool TrySetInterListener(IInterstitialListener listener);
	public abstract bool TrySetRewardedListener(IRewardedListener listener);

	/// <summary>
	/// Prefixes the network name, e.g. "Facebook :: Disposing Banner"; the message is dropped while
	/// no listener is set.
	/// </summary>
	protected virtual void LogMessage(string message, bool error = false) {
		message = GetNetwork() + " :: " + message;
		if(listener != null) {
			if(error) {
				listener.LogError(message);
			} else {
				listener.Log(message);
			}
		}
	}

	/// <summary>
	/// Returns null for a type with no case here, or when the subclass has not yet created that
	/// agent.
	/// </summary>
	protected virtual IAdAgent GetAdAgent(AdType type) {
		switch(type) {
		case AdType.Banner:
			return GetBannerAgent();
		case AdType.Interstitial:
			return GetInterstitialAgent();
		case AdType.Rewarded:
			return GetReweardedAgent();
		}

		return null;
	}

	protected virtual void AdReadyChanged(AdAgent agent, bool ready, string error = "") {
		if(agent != null) {
			agent.AdReadyChanged(ready, error);
		}
	}

	protected virtual void AdShown(InterstitialBaseAgent agent) {
		if(agent != null) {
			agent.AdShown();
		}
	}

	protected virtual void AdClosed(InterstitialBaseAgent agent) {
		if(agent != null) {
			agent.AdClosed();
		}
	}

	protected virtual void AdCompleted(RewardedBaseAgent agent) {
		if(agent != null) {
			agent.AdCompleted();
		}
	}

	protected virtual void OnInitialized(bool ready, string error = "") {
		if(listener != null) {
			// The provider itself is passed only on success; a failed init gives the listener null
			// together with the error text.
			listener.OnInitialized(ready, ready ? this : null, error);
		}
	}

	public string GetConsent() {
		return consent ? "true" : "false";
	}

	public virtual string GetMediationName(AdType type)
	{
		IAdAgent agent = GetAdAgent(type);
		return agent != null ? agent.GetMediationName() : string.Empty;
	}
	public virtual void SetLocation(string country) { 
		
	}
	public void SetConsent(bool consent) {
		this.consent = consent;
		UpdateConsent();
	}

	protected virtual void UpdateConsent() {
		//this method should pass consent for all active networks
		foreach(AdType type in Enum.GetValues(typeof(AdType))) {
			IAdAgent agent = GetAdAgent(type);
			if(agent != null) {
				agent.SetConsent(consent);
			}
		}
	}

	/// <summary>
	/// Runs once. The listener and content settings are stored before ProcessParams so the subclass
	/// can log, read them and call OnInitialized. Later calls only log a message and change
	/// nothing.
	/// </summary>
	public virtual void Init(MediationInfo info, IAdProviderListener listener, bool children_tagged, bool for_families) {
		if (init_passed == false) {
			this.listener = listener;
			init_passed = true;
			ad_content_settings = new AdContentSettings(children_tagged, for_families);

			ProcessParams(info.settings);
		} else {
			LogMessage("Has already been initialized. Ignoring");
		}
	}

	public virtual bool IsAdReady(AdType type) {
		IAdAgent agent = GetAdAgent(type);

		return agent != null && agent.IsAdReady();
	}

	/// <summary>
	/// Returns false without loading anything when the type has no agent.
	/// </summary>
	public virtual bool RequestAd(AdType type, bool position_changed = true, bool size_changed = true) {
		IAdAgent agent = GetAdAgent(type);

		bool can_load = agent != null;

		if (can_load) {
			agent.LoadAd(position_changed, size_changed);
		}

		return can_load;
	}

	public virtual void ShowAd(AdType type) {
		IAdAgent agent = GetAdAgent(type);

		if (agent != null) {
			agent.ShowAd();
		}
	}

	/// <summary>
	/// Always acts on the banner agent; the type argument is not read.
	/// </summary>
	public virtual void HideAd(AdType type) {
		IBannerAgent agent = GetBannerAgent();

		if (agent != null) {
			agent.HideAd();
		}
	}

	public override string ToString() {
		return GetNetwork();
	}

	public virtual void DisposeAd(AdType type) {
		IAdAgent agent = GetAdAgent(type);
		if (agent != null) {
			LogMessage("Disposing " + type);
			agent.DisposeAd();
		}
	}
}

}
