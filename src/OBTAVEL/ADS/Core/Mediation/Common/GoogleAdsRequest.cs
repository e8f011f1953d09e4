/*
 * Turns the ad content settings and the consent flag into a Google Mobile Ads AdRequest. Every
 * banner, interstitial and rewarded load in these providers sends the request built here to the
 * plugin.
 */
using GoogleMobileAds.Api;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core.Mediation.Common;
using UnityEngine;

namespace OBTAVEL.ADS.Core.Mediation.Common
{
    public class GoogleAdsRequest
    {
        public GoogleAdsRequest()
        {
        }

        /// <summary>
        /// Content settings are added only when they exist; the non-personalized flag ("npa"=1) is
        /// set whenever consent is missing.
        /// </summary>
        public static AdRequest Build(AdContentSettings ad_content_settings, bool consent)
        {
            AdRequest.Builder request_builder = new AdRequest.Builder();
            if (ad_content_settings != null)
            {
                if (ad_content_settings.tagged_for_children)
                    request_builder = request_builder.TagForChildDirectedTreatment(true);

                // None means no rating limit. Any other value is sent under its enum member name,
                // so renaming a ContentRating member changes the string the request carries.
                if (ad_content_settings.content_rating != AdContentSettings.ContentRating.None)
                    request_builder = request_builder.AddExtra("max_ad_content_rating", ad_content_settings.content_rating.ToString());

                if (ad_content_settings.is_designed_for_families)
                    request_builder = request_builder.AddExtra("is_designed_for_families", "true");
            }
            if (!consent)
                request_builder = request_builder.AddExtra("npa", "1");
            return request_builder.Build();

        }
    }
}
