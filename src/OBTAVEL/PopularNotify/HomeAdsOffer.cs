/*
 * Offers the home-ads scene after the Game scene once the player has at least two successful
 * missions, with the interval fixed at float.MaxValue. ForceShowNextScene either flags the offer
 * already registered or registers a new one with is_force_show set.
 */
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.PopularNotify {
    [InitializeSceneOffer]
    public class HomeAdsOffer : HomeAdsBaseOffer {
        private readonly HashSet<string> home_ads_after_end = new HashSet<string>() {
            Scenes.Game.ToString()
        };

        public HomeAdsOffer () : base (false) { }
        public HomeAdsOffer(bool is_force_show) : base(is_force_show) {}

        public override HashSet<string> ScenesList () {
            return home_ads_after_end;
        }

        public override string OfferScene () {
            return Scenes.HomeADSBox.ToString ();
        }

        public override float Interval (string current_scene) {
            return float.MaxValue;
        }

        public override bool CanBeShown (string current_scene) {
            // SuccessfulMissionsCount must be 2 or more; a count of 1 fails.
            bool has_done_two_levels = BufferManager.GetVar<int> (BufferedData.SuccessfulMissionsCount.ToString ()) > 1;
            return has_done_two_levels && base.CanBeShown (current_scene);
        }

        public override OfferReply OnShow (string current_scene) {
            return base.OnShow (current_scene);
        }

        public static void ForceShowNextScene () {
            // Reuses the registered offer when one exists, so a second HomeAdsOffer is not added.
            HomeAdsOffer home_ads_offer = SceneLoaderBase.FindOffer<HomeAdsOffer> ();
            if (home_ads_offer == null) {
                SceneLoaderBase.AddOffer (new HomeAdsOffer (is_force_show: true));
            } else {
                home_ads_offer.is_force_show = true;
            }
        }

    }
}
