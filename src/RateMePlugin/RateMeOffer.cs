/*
 * Registers the rate-me offer whose OfferScene is RateMeScene; its scene set starts empty, and
 * ScenesList returns it as it is.
 */
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.SceneManagement;

namespace RateMePlugin
{
    [InitializeSceneOffer]
    public class RateMeOffer : RataMeBaseOffer {
        // здесь указываем сцены, после каких должны показываться попапы RateMe
        private readonly HashSet<string> rate_me_after_end = new HashSet<string>() {
        };

        public override HashSet<string> ScenesList() {
            return rate_me_after_end;
        }

        public override string OfferScene() {
            return Scenes.RateMeScene.ToString();
        }

    }
}
