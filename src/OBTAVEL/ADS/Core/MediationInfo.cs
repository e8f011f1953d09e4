using System;
using OBTAVEL.Audio;
using UnityEngine;
using UnityEngine.Events;
using OBTAVEL.ADS.TargetAd;

namespace OBTAVEL.ADS.Core
{
    /// <summary>
    /// Represents info for specific mediation network
    /// Json class.
    /// </summary>
    [Serializable]
    public class MediationInfo : IEquatable<MediationInfo> {
        public string net;
        public string label;

        [TextArea(1, 5)]
        public string settings;

        public MediationInfo() {

        }

        public MediationInfo(string net) : this(net, string.Empty, string.Empty) {

        }

        public MediationInfo(string net, string label, string settings) {
            this.net = net;
            this.label = label;
            this.settings = settings;
        }

        public static MediationInfo CreateOBTAVELTargetLow() {
            return new MediationInfo("OBTAVELTarget", "Low", string.Empty);
        }

        /// <summary>
        /// identifier is a unique ID that gets constructed from the "net"_"label"
        /// </summary>
        public string identifier
        {
            get {
                // Net "OBTAVELTarget" with label "Low" gives "OBTAVELTarget_Low"; an empty or
                // null label gives just the net.
                return string.IsNullOrEmpty(label) ? net : net + "_" + label;
            }
        }

        // deprecated: use Equals with MediationInfo instead!
        [Obsolete("Use Equals with MediationInfo instead")]
        sealed public override bool Equals(object other) => Equals(other as MediationInfo);

        public bool Equals(MediationInfo other) {
            // A null label and an empty label compare unequal, though their identifiers match.
            return other != null &&
                   net == other.net &&
                   label == other.label;
        }

        public override int GetHashCode()
        {
            // Equal entries share net and label, so they share an identifier and a hash. A null
            // net with an empty label makes identifier null, and hashing then throws.
            return 1442482158 + identifier.GetHashCode();
        }
    }

}
