using System;
using System.Globalization;
using UnityEngine;

namespace OBTAVEL
{
    public static class ConstSettings
    {
        /// <summary>
        /// The application's package id.
        /// </summary>
        public static string GetApplicationAlias()
        {
            return Application.identifier;
        }

        public static string GetApplicationMarketURL()
        {
            return GetMarketURL(GetApplicationAlias(), false);
        }

        /// <summary>
        /// Store page of the application: Google Play for an Android target, the App Store
        /// otherwise.
        /// </summary>
        static string GetMarketURL(string alias, bool marketScheme)
        {
            if (Utils.GetTargetPlatform() != RuntimePlatform.Android)
                return "https://itunes.apple.com/app/" + alias;
            return (marketScheme ? "market://details?id=" : "https://play.google.com/store/apps/details?id=") + alias;
        }

        /// <summary>
        /// Version as a number: major, minor and patch of "1.2.3", each below 1000, give 1002003;
        /// further parts are ignored. 0 if the text is not such a version.
        /// </summary>
        public static uint GetVersionNumber(string version)
        {
            if (string.IsNullOrEmpty(version))
                return 0;
            string[] parts = version.Trim().Split('.');
            uint result = 0;
            for (int i = 0; i < 3; i++)
            {
                uint part = 0;
                if (i < parts.Length && (!uint.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out part) || part > 999))
                    return 0;
                result = result * 1000 + part;
            }
            return result;
        }

        public static uint GetVersionNumber()
        {
            return GetVersionNumber(Application.version);
        }

        /// <summary>
        /// Store link to another application, tagged with where it was promoted from.
        /// </summary>
        public static string GetUTMLink(string alias, string source)
        {
            return GetUTMLink(alias, source, GetApplicationAlias(), null, null, false);
        }

        /// <summary>
        /// Store link to the application alias with the UTM referrer (source, ad type as medium,
        /// campaign, locale as content); marketScheme gives a market:// link on Android.
        /// </summary>
        public static string GetUTMLink(string alias, string source, string campaign, Enum adType, string locale, bool marketScheme)
        {
            string url = GetMarketURL(alias, marketScheme);
            if (Utils.GetTargetPlatform() != RuntimePlatform.Android)
                return url;
            string referrer = "utm_source=" + source + "&utm_medium=" + (adType == null ? "promo" : adType.ToString()) + "&utm_campaign=" + campaign;
            if (!string.IsNullOrEmpty(locale))
                referrer += "&utm_content=" + locale;
            return url + "&referrer=" + Uri.EscapeDataString(referrer);
        }
    }
}
