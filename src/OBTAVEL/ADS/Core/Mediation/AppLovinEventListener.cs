/*
 * Receives AppLovin SDK event strings on a scene object, works out the ad type and zone from each
 * one, and hands the event to the matching static AppLovinProvider handler.
 */
using System;
using UnityEngine;

namespace OBTAVEL.ADS.Core.Mediation
{
	public class AppLovinEventListener : MonoBehaviour
	{

		/// <summary>
		/// The first match wins; text that matches none gives (AdType)255, for which GetAgent finds
		/// no agent.
		/// </summary>
		private AdType GetAdType(string ev)
		{
			if (ev.Contains ("INTER")) return AdType.INTERSTITIAL;
			if (ev.Contains ("REWARD")) return AdType.REWARDED;
			if (ev.Contains ("BANNER")) return AdType.BANNER;
			return (AdType)255;
		}

		private string GetZoneID(string ev)
		{
			// Takes the text after the last '|': for "A|B" sep is 2 and the result is "B"; with no
			// '|' sep is 0 and the whole string comes back.
			int sep = 1 + ev.LastIndexOf ('|');
			return sep > ev.Length ? string.Empty : ev.Substring (sep);
		}

		private void onAppLovinEventReceived(string ev)
		{
			string zone_id = GetZoneID (ev);
			Debug.Log("onAppLovinEventReceived :: " + ev);

			// Keywords are tested in this order and only the first match is dispatched; a LOAD
			// event counts as ready unless it also contains FAIL.
			if (ev.Contains ("DISPLAYED")) {
				AppLovinProvider.OnAdShown (GetAdType (ev), zone_id);
			}
			else if (ev.Contains ("HIDDEN")) {
				AppLovinProvider.OnAdClosed (GetAdType (ev), zone_id);
			}
			else if (ev.Contains ("LOAD")) {
				bool is_ad_ready = !ev.Contains("FAIL");
				AppLovinProvider.OnAdReadyChanged (GetAdType (ev), zone_id, is_ad_ready, string.Empty);
			}
			else if (ev.Contains ("APPROVED")) {
				AppLovinProvider.OnAdCompleted (GetAdType (ev), zone_id);
			}
			else if (ev.Contains ("CLICKED")) {
				AppLovinProvider.OnAdClicked (GetAdType (ev), zone_id);
			}
		}
	}
}
