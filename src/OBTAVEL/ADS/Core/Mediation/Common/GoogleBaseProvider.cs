/*
 * Base for the AdMob-backed providers. Its constructor initializes the Mobile Ads SDK from the app
 * id in AdsSettings, and a static flag keeps that from happening twice. ProcessParams turns the
 * provider's JSON settings into GoogleAdsParams, or uses the subclass's demo values when the
 * string equals demo_id. TrySetAdParams copies the content settings, ad unit and consent onto an
 * agent. The base itself returns null for each agent and false for each listener setter, so a
 * subclass supplies agents by overriding those members.
 */
using GoogleMobileAds.Api;
using OBTAVEL.ADS.Core.Mediation.Agents;
using OBTAVEL.ADS.Core.Mediation.Common;
using System;
using UnityEngine;

namespace OBTAVEL.ADS.Core.Mediation.Common
{
    public abstract class GoogleBaseProvider : AdProviderBase
    {
        protected GoogleAdsParams settings;
        /// <summary>
        /// Static, so it is shared by every subclass. The first constructor that finds a non-empty
        /// app id initializes the SDK, and later ones skip it. With an empty id the flag stays
        /// false and each new provider tries again.
        /// </summary>
        private static bool initialized;
        protected abstract GoogleAdsParams GetDemoParams();
        private static string APP_ID = string.Empty;
        /// <summary>
        /// Test app id chosen by platform; any platform other than Android, including the editor,
        /// gets the second id.
        /// </summary>
        protected string demo_app_id
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                    return "ca-app-pub-3940256099942544~1458002511";
                else
                    return "ca-app-pub-3940256099942544~3347511713";
            }
        }
        protected GoogleBaseProvider()
        {
            if (!initialized)
            {
                APP_ID = AdsSettings.settings.admob_app_id;
                if (!string.IsNullOrEmpty(APP_ID))
                {
                    GoogleMobileAds.Api.MobileAds.Initialize(APP_ID);
                    initialized = true;
                }
                // Sits inside the flag check but outside the app-id test, so it runs again for
                // each new provider until initialization succeeds.
                GoogleMobileAds.Api.MobileAds.SetiOSAppPauseOnBackground(true);
            }
        }
        protected override void ProcessParams(string json_settings)
        {
            LogMessage("processing JSON params");
            // json_settings must not be null, since Equals is called on it before anything else.
            settings = json_settings.Equals(demo_id) ? GetDemoParams() : JsonUtility.FromJson<GoogleAdsParams>(json_settings);
            LogMessage("processing params " + settings.GetNotEmptyParams());
        }
        protected override void UpdateConsent()
        {
            base.UpdateConsent();
        }
        protected override Agents.IBannerAgent GetBannerAgent() { return null; }
        protected override Agents.IInterstitialAgent GetInterstitialAgent() { return null; }
        protected override Agents.IRewardedAgent GetReweardedAgent() { return null; }

        /// <summary>
        /// Returns false only when the agent is null. The ad unit is not checked, so an empty unit
        /// still counts as success.
        /// </summary>
        protected bool TrySetAdParams(GoogleAdAgent agent, string ad_unit)
        {
            if (agent != null)
            {
                agent.SetAdContentSettings(ad_content_settings);
                agent.SetAdUnit(ad_unit);
                agent.SetConsent(consent);
                return true;
            }
            return false;
        }
        public override bool TrySetBannerListener(IBannerListener listener)
        {
            return false;
        }
        public override bool TrySetInterListener(IInterstitialListener listener)
        {
            return false;
        }
        public override bool TrySetRewardedListener(IRewardedListener listener)
        {
            return false;
        }
        /// <summary>
        /// Any exception from the base lookup is swallowed. A null or empty name falls back to
        /// GetNetwork, e.g. "AdMob" for the banner and interstitial provider.
        /// </summary>
        public override string GetMediationName(AdType type)
        {
            string mediation_name = string.Empty;
            try
            {
                mediation_name = base.GetMediationName(type);
            }
            catch { }
            if (string.IsNullOrEmpty(mediation_name))
                mediation_name = GetNetwork().ToString();
            return mediation_name;
        }
        /// <summary>
        /// Serializable so JsonUtility can fill it, and the field names are the JSON keys it reads.
        /// </summary>
        [Serializable]
        public class GoogleAdsParams
        {
            public string AppID = string.Empty;
            public string banner_AdUnit = string.Empty;
            public string inter_AdUnit = string.Empty;
            public string reward_AdUnit = string.Empty;
            public GoogleAdsParams() { }
            public GoogleAdsParams(string AppID, string banner_AdUnit, string inter_AdUnit, string reward_AdUnit)
            {
                this.AppID = AppID;
                this.banner_AdUnit = banner_AdUnit;
                this.inter_AdUnit = inter_AdUnit;
                this.reward_AdUnit = reward_AdUnit;
            }
            /// <summary>
            /// Lists the names of the set fields, not their values, for logging. With only banner
            /// and inter set it returns "[ banner_AdUnit  inter_AdUnit ]".
            /// </summary>
            public string GetNotEmptyParams()
            {
                string str = "[";
                if (!string.IsNullOrEmpty(AppID))
                    str += " AppID ";
                if (!string.IsNullOrEmpty(banner_AdUnit))
                    str += " banner_AdUnit ";
                if (!string.IsNullOrEmpty(inter_AdUnit))
                    str += " inter_AdUnit ";
                if (!string.IsNullOrEmpty(reward_AdUnit))
                    str += " reward_AdUnit ";
                str += "]";
                return str;
            }
        }
        /// <summary>
        /// Stores the ad unit and content settings that TrySetAdParams pushes in and that each
        /// concrete agent's LoadAd reads when it builds a request. Values set after a load take
        /// effect only on the next load.
        /// </summary>
        protected abstract class GoogleAdAgent : AdAgent
        {
            protected string ad_unit;
            protected AdContentSettings ad_content_settings;
            public GoogleAdAgent(IBannerListener listener) : base(listener)
            {

            }
            public virtual void SetAdUnit(string ad_unit)
            {
                this.ad_unit = ad_unit;
            }
            public virtual void SetAdContentSettings(AdContentSettings ad_content_settings)
            {
                this.ad_content_settings = ad_content_settings;
            }
        }
    }
}
