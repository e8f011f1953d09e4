/*
 * Sets the shared show rules for home-screen ad offers. A static constructor reads the launch
 * intent once per run, and when the game was opened from the ads push, every new offer starts
 * force-shown. CanBeShown needs AdMob, then either the force flag or the base schedule, plus the
 * older overridable hooks and the session gate. Closing an offer clears the force flag and,
 * outside children mode, tries an interstitial, asking for a forced scene load when one is shown.
 */
using OBTAVEL.Audio;
using OBTAVEL.BasementService;
using OBTAVEL.SceneManagement;
using OBTAVEL.Tools;
using System;
using UnityEngine;

namespace OBTAVEL.PopularNotify {
    public abstract class HomeAdsBaseOffer : SceneOfferBase {
        #region Constants
        public const string ACTION_OPEN_NOTIFY = "NotificationPushAds";
        #endregion

        private bool field_force_show = false;
        /// <summary>
        /// Setting true also pushes last_show_time to float.MinValue, so a check of time since the
        /// last showing sees it as long past; setting false leaves that time as it was.
        /// </summary>
        public bool is_force_show {
            get { return field_force_show; }
            set {
                field_force_show = value;

                if (value) {
                    last_show_time = float.MinValue;
                }
            }
        }

        public override int priority { get { return -100; } }
        /// <summary>
        /// Runs once before the first use of the type, so the launch intent is read and logged a
        /// single time per run.
        /// </summary>
        static HomeAdsBaseOffer() {
            isSkipInterOnSession = true;
            nextShowByOpenNotify = NativeNotifications.GetLaunchIntent() == ACTION_OPEN_NOTIFY;

            if (nextShowByOpenNotify) {
                AnalyticsManager.Log(AnalyticsEvents.OBTAVEL_NOTIFICATIONS, "Open game by Push ads");
            }
        }

        public HomeAdsBaseOffer(bool is_force_show = false) {
            this.is_force_show = is_force_show || nextShowByOpenNotify;
        }

        public override OfferReply OnClose() {
            base.OnClose();

            is_force_show = false;
            // Children-mode games never get an interstitial here; otherwise a true result from
            // ShowInterstitial turns the reply into FORCE_LOAD_SCENE.
            return (HomeChildrenAdsData.isChildrenGame == false &&
                ManagerGoogle.ShowInterstitial(true, beforeLoad: true)) ? OfferReply.FORCE_LOAD_SCENE : OfferReply.OK;
        }

        public override bool CanBeShown(string current_scene) {
            if (!ManagerGoogle.IsAdmobEnabled())
                return false;

            // The force flag only replaces the base check; the hooks and the session gate still
            // apply. With isSkipInterOnSession true, only children-mode games pass.
            return (is_force_show || base.CanBeShown(current_scene)) &&
                IsCanBeShown(current_scene) &&
                ExtraConditions(current_scene, target_scene) &&
                (!isSkipInterOnSession || HomeChildrenAdsData.isChildrenGame);
        }
        /// <summary>
        /// The scene argument is dropped: the value comes from Interval(), which by default asks
        /// the base with a null scene.
        /// </summary>
        public override float Interval(string current_scene) { return Interval(); }
        /// <summary>
        /// On iPhone player this always reports empty, whatever the scene.
        /// </summary>
        public override bool IsEmpty() { return Application.platform == RuntimePlatform.IPhonePlayer || IsInvalidOfferScene(OfferScene()); }
        public override bool IsValid() { return is_force_show || !IsInvalidScenesList(ScenesList()); }

        [ObsoleteAttribute("Better use IsCanBeShown() instead! Will be deleted in the future!")]
        protected virtual bool ExtraConditions(string current_scene, string target_scene) { return true; }


        /// <summary>
        /// Задержка между показами офферов (в секундах).
        /// </summary>
        [ObsoleteAttribute("Deprecated. Use Interval(string) instead! Will be deleted in the future!")]
        public virtual float Interval() { return base.Interval(null); }
        /// <summary>
        /// Проверяет, можно ли показать данный оффер, когда наступит очередь показа.
        /// </summary>
        [ObsoleteAttribute("Deprecated. Use override CanBeShown() instead! Will be deleted in the future!")]
        public virtual bool IsCanBeShown(string current_scene) { return true; }

        // Одноразовый флаг. Сбрасывается после использования
        public static bool nextShowByOpenNotify = false;

        public static bool isSkipInterOnSession = true;
    }
}
