using System;
using UnityEngine;

namespace OBTAVEL.ADS.TargetAd
{
    /// <summary>
    /// The block contains the parameters of the server to load the requested data.
    /// </summary>
    [Serializable]
    public sealed class ServerParams
    {
        public const int delayCloseSeconds = 5;
        public const string mainGroupName = "main";
        /// <summary>
        /// The server can set the group name to upload data.
        /// </summary>
        public string group;
        /// <summary>
        /// The server can double check the language and set it.
        /// </summary>
        public string locale;
        /// <summary>
        /// The delay to close an Interstitial ad in seconds.
        /// </summary>
        public int delay = delayCloseSeconds;
        /// <summary>
        /// The name of the Model to upload the Interstitial ad.
        /// </summary>
        public string model = "Low";
        /// <summary>
        /// The type of content to upload the Interstitial ad.
        /// </summary>
        public AdContent content = AdContent.Uncnow;

        /// <summary>
        /// Convert the server data to an object.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Object based on JSON data.</returns>
        public static ServerParams FromJson(string data)
        {
            // This never returns null. Empty, malformed or null JSON all give an instance with the
            // defaults: 5 second delay, model "Low", content Uncnow.
            ServerParams sp = null;
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    // JsonUtility leaves any field missing from the JSON at its initializer value,
                    // so partial server data keeps these defaults.
                    sp = JsonUtility.FromJson<ServerParams>(data);
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex, "OBTAVEL Target Ads LoadInterstitial server params");
                }
            }
            if (sp == null)
            {
                sp = new ServerParams();
            }
            return sp;
        }
    }

}
