using UnityEngine;
using UnityEngine.UI;

namespace Platformer.UI
{
    /// <summary>
    /// Graphics quality slider, levels 0 to 2. A level the player picks is applied and saved under
    /// Constants.GraphicsQuality.
    /// </summary>
    [RequireComponent(typeof(Slider))]
    public class UISettingsSlider : MonoBehaviour
    {
        Slider _slider;

        Slider Slider
        {
            get
            {
                if (_slider == null)
                    _slider = GetComponent<Slider>();
                return _slider;
            }
        }

        /// <summary>
        /// The listener is added here, after every Awake, so the level set from the menu's Awake is
        /// applied but not saved.
        /// </summary>
        void Start()
        {
            Slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        public void SetSliderValue(int level)
        {
            QualitySettings.SetQualityLevel(level);
            Slider.value = level;
        }

        void OnSliderValueChanged(float value)
        {
            int level = Mathf.RoundToInt(value);
            QualitySettings.SetQualityLevel(level);
            PlayerPrefs.SetInt(Constants.GraphicsQuality, level);
            PlayerPrefs.Save();
        }
    }
}
