using System.Collections.Generic;

namespace OBTAVEL.SceneManagement
{
    /// <summary>
    /// An interstitial while the screen is dark between scenes (or in a simulated transition),
    /// once the interstitial delay has passed, except when leaving one of the scenes in
    /// ScenesList. It has no scene of its own; a shown interstitial ends the asking of offers.
    /// </summary>
    public abstract class InterstitialAdsBaseOffer : ISceneOffer
    {
        public virtual int priority { get { return 0; } }

        /// <summary>
        /// The scenes after which no interstitial is shown.
        /// </summary>
        public abstract HashSet<string> ScenesList();
        ICollection<string> ISceneOffer.ScenesList() { return ScenesList(); }

        public bool IsValid() { return true; }
        public bool IsEmpty() { return false; }
        public string OfferScene() { return null; }

        public OfferReply TryShow(string current_scene, string target_scene)
        {
            if (ScenesList().Contains(current_scene))
                return OfferReply.goHead;
            return ManagerGoogle.ShowInterstitial(true, beforeLoad: true) ? OfferReply.OK : OfferReply.goHead;
        }
    }
}
