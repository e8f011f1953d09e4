using System;

namespace OBTAVEL.ADS.TargetAd
{
    /// <summary>
    /// The block contains the filter parameters to display the ad model.
    /// </summary>
    [Serializable]
    public sealed class Model
    {
        /// <summary>
        /// The name of the unit model used for analytics.
        /// </summary>
        public string name;
        /// <summary>
        /// The number of hits is determined by the server to load the model.
        /// </summary>
        public int hits;
        /// <summary>
        /// The content filter to upload the model.
        /// </summary>
        public AdContent content;
        /// <returns>Model support the content <paramref name="target"/></returns>
        public bool IsSupported(AdContent target)
        {
            // Uncnow on the request side, or Any on the model, matches everything. Otherwise the
            // two values must be equal, so a VideoOnly model never matches a StaticOnly request.
            if (target == AdContent.Uncnow ||
                content == AdContent.Any ||
                target == content)
                return true;
            return false;
        }
    }
}
