/*
 * Holds the state and listener plumbing shared by one ad unit: LoadAd marks a request in flight,
 * AdReadyChanged records the result and forwards it, and clicks go straight to the listener.
 */
using System;
using OBTAVEL.ADS.Core.Mediation.Common;

namespace OBTAVEL.ADS.Core.Mediation.Agents
{
	public abstract class AdAgent : IAdAgent
	{
		protected bool previous_ad_state;

		protected bool ad_ready;
		protected bool ad_loading;

		protected IBannerListener listener;

		protected bool consent = true;
		public abstract void ShowAd ();
		public abstract bool IsAdReady ();
		public abstract void DisposeAd ();
		/// <summary>
		/// The null check means every agent holds a listener, so the forwarding methods below don't
		/// test for one.
		/// </summary>
		public AdAgent (IBannerListener listener)
		{
			if (listener == null) {
				throw new ArgumentNullException ("listener", "You are not allowed to create AdAgent without listener");
			}
			this.listener = listener;
		}
		public virtual void SetConsent (bool consent)
		{
			this.consent = consent;
		}
		public virtual void AdReadyChanged (bool ready, string error = "")
		{
			previous_ad_state = ad_ready;
			ad_ready = ready;
			ad_loading = false;
			OnAdReadyChanged (ad_ready, error);
		}

		/// <summary>
		/// Notifies only and leaves ad_ready and ad_loading as they are.
		/// </summary>
		public virtual void OnAdReadyChanged(bool ready, string error = "")
		{
			if (ready) {
				listener.OnLoaded ();
			} else {
				listener.OnFailedToLoad (error);
			}
		}

		public virtual void AdClicked ()
		{
			listener.OnClick ();
		}

		public virtual void LoadAd (bool position_changed, bool size_changed)
		{
			ad_loading = true;		
		}

		public virtual string GetMediationName ()
		{
			return string.Empty;
		}
	}
}
