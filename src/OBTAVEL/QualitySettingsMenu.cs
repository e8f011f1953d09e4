/*
 * Lets the player step through Unity quality levels with two buttons, showing the level name and a
 * fill bar. StaticAwake reapplies the saved level at startup, and SetLevel saves every change to
 * PlayerPrefs at once. The level is applied to QualitySettings only when the menu is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace OBTAVEL
{
    [AddComponentMenu("UI/OBTAVEL/Quality Settings Menu")]
    [DisallowMultipleComponent]
    public class QualitySettingsMenu : MonoBehaviour
    {
        const string settingLevelPref = "QualitySettingsLevel";

        public Text levelName;
        public RectTransform fillProgress;

        public PointerClickHandler increaseLevel;
        public PointerClickHandler decreaseLevel;

        public int targetLevel { get; set; }

        protected int levelCount;

        [AwakeStatic(false)]
        public static void StaticAwake ()
        {
            AwakeStatic.Done(typeof(QualitySettingsMenu));

            int currentLevel = QualitySettings.GetQualityLevel();
            // Defaults to the current level, so nothing changes when no level is saved; false
            // skips the expensive changes at startup.
            int savedLevel = PlayerPrefs.GetInt(settingLevelPref, currentLevel);

            if (savedLevel != currentLevel)
                QualitySettings.SetQualityLevel(savedLevel, false);
        }

        protected void Awake ()
        {
            // Holds the highest level index, not the number of levels.
            levelCount = QualitySettings.names.Length - 1;
            increaseLevel.click += IncreaseLevel;
            decreaseLevel.click += DecreseLevel;
        }

        protected void OnEnable ()
        {
            SetLevel(QualitySettings.GetQualityLevel());
        }

        protected void OnDisable ()
        {
            QualitySettings.SetQualityLevel(targetLevel);
        }

        public virtual string GetLevelName (int level)
        {
            return QualitySettings.names[level];
        }

        public void SetLevel (int level)
        {
            targetLevel = level;

            // The fill width is the level's fraction of the highest index. For example, with six
            // levels levelCount is 5, and level 2 gives an anchorMax x of 0.4.
            fillProgress.anchorMax = new Vector2((float)targetLevel / levelCount, 1);
            levelName.text = GetLevelName(targetLevel);

            PlayerPrefs.SetInt(settingLevelPref, targetLevel);
        }

        public void IncreaseLevel (PointerEventData data = null)
        {
            // Both step methods stop at the ends of 0..levelCount; the unused event argument lets
            // them serve as click handlers or be called directly.
            if (targetLevel < levelCount)
                SetLevel(targetLevel + 1);
        }

        public void DecreseLevel (PointerEventData data = null)
        {
            if (targetLevel > 0)
                SetLevel(targetLevel - 1);
        }
    }
}
