namespace OBTAVEL.ADS.TargetAd {
    using UnityEngine;

    public static class ViewResources {

        /// <summary>
        /// Get text for market button.
        /// </summary>
        public static string GetMarketName() {
            // Returns null on other platforms, so no market label is added to the banner.
            switch(Utils.GetTargetPlatform()) {
                case RuntimePlatform.IPhonePlayer    : return "App Store"  ;
                case RuntimePlatform.Android         : return "Google Play";
                default                              : return null;
            }
        }
        /// <summary>
        /// Load install icon.
        /// </summary>
        /// <returns>The install icon.</returns>
        public static Sprite LoadInstallIcon() {
            // These sprites are loaded from Resources and return null if the asset is missing.
            return Resources.Load<Sprite>("HomeAds/installIcon");
        }
        /// <summary>
        /// Load restart icon.
        /// </summary>
        /// <returns>The restart icon.</returns>
        public static Sprite LoadRestartIcon() {
            return Resources.Load<Sprite>("HomeAds/btnPlay");
        }
        /// <summary>
        /// Load background of button.
        /// </summary>
        /// <returns>The background button icon.</returns>
        public static Sprite LoadBgButtonIcon() {
            return Resources.Load<Sprite>("HomeAds/btnBg");
        }
    }
}
