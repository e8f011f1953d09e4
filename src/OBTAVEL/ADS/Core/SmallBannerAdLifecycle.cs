using OBTAVEL.SceneManagement;

namespace OBTAVEL.ADS.Core
{
    /// <summary>
    /// Keeps the small banner to the scenes that allow it. ServiceFade tells it when the screen goes
    /// black (the banner is hidden) and when a scene is shown (the banner is shown there if
    /// IsVisibleOnScene allows it). OverrideSettings puts a visibility and a place over the scene rule.
    /// The first instance made is the one ManagerGoogle hands out.
    /// </summary>
    public class SmallBannerAdLifecycle : IServiceFadeReceiver
    {
        bool? visible_override;
        AdPosition position_override = AdPosition.Undefined;

        public SmallBannerAdLifecycle()
        {
            Register();
        }

        protected virtual void Register()
        {
            if (ManagerGoogle.small_banner_lifecycle == null)
                ManagerGoogle.small_banner_lifecycle = this;
        }

        protected virtual bool IsVisibleOnScene(string scene_name)
        {
            return true;
        }

        public virtual AdSize GetSize()
        {
            return AdSize.Standard_banner_320x50;
        }

        public virtual AdPosition GetPosition()
        {
            return position_override != AdPosition.Undefined ? position_override : AdPosition.Bottom;
        }

        /// <summary>
        /// visible: shown (true) or hidden (false) whatever the scene, or null to follow the scene
        /// again. position: where the banner goes; Undefined and Hidden leave it where it is.
        /// </summary>
        public void OverrideSettings(bool? visible, AdPosition position)
        {
            visible_override = visible;
            if (position != AdPosition.Undefined && position != AdPosition.Hidden && position != GetPosition())
            {
                position_override = position;
                Refresh(position, GetSize());
            }
            UpdateVisible(SceneLoaderBase.GetCurrentSceneName());
        }

        public void OnScreenHidden(string scene_name)
        {
            Hide();
        }

        public void OnScreenShown(string scene_name)
        {
            UpdateVisible(scene_name);
        }

        void UpdateVisible(string scene_name)
        {
            bool visible = visible_override.HasValue ? visible_override.Value : IsVisibleOnScene(scene_name);
            if (visible) Show();
            else Hide();
        }

        protected virtual void Show() { ManagerGoogle.ShowSmallBanner(); }
        protected virtual void Hide() { ManagerGoogle.HideSmallBanner(); }
        protected virtual void Refresh(AdPosition position, AdSize size) { ManagerGoogle.RefreshSmallBanner(position, size); }
    }
}
