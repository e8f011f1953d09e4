/*
 * Applies the small banner's scene and override rules to the native banner, sending show, hide and
 * refresh to ManagerGoogle's native banner calls instead.
 */
namespace OBTAVEL.ADS.Core
{
    /// <summary>
    /// The small banner's scene rules applied to the native banner (AdType.Native, 320x80).
    /// </summary>
    public class NativeBannerAdLifecycle : SmallBannerAdLifecycle
    {
        /// <summary>
        /// Runs from the base constructor, and replaces the base registration: an instance becomes
        /// native_banner_lifecycle if none is set, never small_banner_lifecycle.
        /// </summary>
        protected override void Register()
        {
            if (ManagerGoogle.native_banner_lifecycle == null)
                ManagerGoogle.native_banner_lifecycle = this;
        }

        public override AdSize GetSize()
        {
            return AdSize.Native_banner_minimal_320x80;
        }

        protected override void Show() { ManagerGoogle.ShowNativeBanner(); }
        protected override void Hide() { ManagerGoogle.HideNativeBanner(false); }
        protected override void Refresh(AdPosition position, AdSize size) { ManagerGoogle.RefreshNativeBanner(position, size); }
    }
}
