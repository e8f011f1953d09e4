/*
 * Shows an update button only on Android, and only when CheckVersionModule knows of a newer store
 * version. Clicking the button logs the event and opens the store page.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace OBTAVEL
{
    [AddComponentMenu("UI/OBTAVEL/Update App Button")]
    [DisallowMultipleComponent]
    public class UpdateAppButton : MonoBehaviour, IPointerClickHandler
    {
        protected void Awake ()
        {
            // If an update is already stored, the button stays active. Otherwise it hides itself
            // and waits for OnVersionChecked to reactivate it; on other platforms it is hidden and
            // never listens.
            if (Application.platform == RuntimePlatform.Android)
            {
                if (CheckVersionModule.IsAvailableUpdateApp())
                    return;

                CheckVersionModule.OnVersionChecked += OnVersionChecked;
            }

            gameObject.SetActive(false);
        }

        protected void OnDestroy ()
        {
            // Removing the handler also runs when none was added, which has no effect.
            CheckVersionModule.OnVersionChecked -= OnVersionChecked;
        }

        void OnVersionChecked (uint newVersion)
        {
            if (CheckVersionModule.IsAvailableUpdateApp())
                gameObject.SetActive(true);
        }

        public void OnPointerClick (PointerEventData eventData = null)
        {
            AnalyticsManager.Log(AnalyticsEvents.UpdateApp, "Click Update button");
            Application.OpenURL(ConstSettings.GetApplicationMarketURL());
        }
    }
}
