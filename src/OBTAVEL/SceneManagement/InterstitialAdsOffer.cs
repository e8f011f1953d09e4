/*
 * Supplies the base interstitial offer with five scene names: None, MainMenu, RateMeScene,
 * PurchaseMeNew and HomeADSBox. InterstitialAdsBaseOffer decides how the set is applied.
 */
using System.Collections.Generic;
using OBTAVEL.ADS.Core;
using OBTAVEL.SceneManagement;

namespace OBTAVEL.SceneManagement
{
    [InitializeSceneOffer]
    public class InterstitialAdsOffer : InterstitialAdsBaseOffer {
        readonly HashSet<string> not_allowed_interstitial = new HashSet<string> {
            Scenes.None.ToString(),
            Scenes.MainMenu.ToString(),
            Scenes.RateMeScene.ToString(),
            Scenes.PurchaseMeNew.ToString(),
            Scenes.HomeADSBox.ToString()
        };

        public override HashSet<string> ScenesList() {
            return not_allowed_interstitial;
        }
    }
}
