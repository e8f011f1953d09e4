/*
 * Hides the small banner on the menu, purchase, rate and home-ads scenes, and leaves every other
 * scene to the base lifecycle's rule.
 */
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.ADS;
using OBTAVEL.ADS.Core;

namespace OBTAVEL.ADS {
    public class SmallBannerLifecycle : SmallBannerAdLifecycle {
        private readonly HashSet<string> not_allowed_scenes = new HashSet<string> {
            Scenes.MainMenu.ToString(),
            Scenes.PurchaseMeNew.ToString(),
            Scenes.RateMeScene.ToString(),
            Scenes.HomeADSBox.ToString()
        };

        /// <summary>
        /// Marks this type's static setup as done and registers a fresh instance with ServiceFade.
        /// </summary>
        [AwakeStatic]
        public static void StaticAwake() {
            AwakeStatic.Done(typeof(SmallBannerLifecycle));
            ServiceFade.AddReceiver(new SmallBannerLifecycle());
        }
        protected override bool IsVisibleOnScene(string scene_name) {
            if (not_allowed_scenes.Contains(scene_name))
                return false;

            return base.IsVisibleOnScene(scene_name);
        }
    }
}
