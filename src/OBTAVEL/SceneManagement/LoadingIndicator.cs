/*
 * Fills an Image to show scene-loading progress. While enabled, it listens to the loader's
 * progress event and sets the fill amount, starting from empty on each enable.
 */
using OBTAVEL.SceneManagement;

using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL.SceneManagement
{
	[RequireComponent(typeof(Image))]
    public class LoadingIndicator : MonoBehaviour
    {
        private Image indicator;

        private void Awake()
        {
			indicator = GetComponent<Image>();
        }

        private void UpdateIndicator(float progress)
        {
            indicator.fillAmount = progress;
        }

		private void OnEnable()
		{
			UpdateIndicator(0.0f);
			SceneLoaderBase.OnLoadProgressChange += UpdateIndicator;
		}

		private void OnDisable()
		{
			// Unsubscribing here matches the subscription in OnEnable, so a disabled indicator
			// stops receiving updates.
			SceneLoaderBase.OnLoadProgressChange -= UpdateIndicator;
		}
	}
}
