/*
 * Shows a full-panel picture for a police mission: at the start, with an alarm sound; at the end,
 * after a delay, with a camera sound. Both paths choose the sprite by mission type and pass it to
 * Show. Show and HideAfter share _hideCoroutine, so each new picture restarts the showTime
 * countdown and an older timer cannot hide it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    /// <summary>
    /// The police mission's picture cutscenes: at the start, what the criminals did (with an alarm); at the end, the
    /// caught criminals photographed.
    /// </summary>
    public class PoliceCutsceneController : MonoBehaviour
    {
        public GameObject cutscenePanel;
        public Image cutsceneImage;
        /// <summary>
        /// Seconds each picture stays up. It is also how long the finish camera sound plays and how
        /// long PlayFinishCutScene keeps its caller waiting.
        /// </summary>
        public float showTime = 3f;

        [Header("Start pictures")]
        public Sprite carStealingSprite;
        public Sprite criminalsCatchSprite;
        public Sprite moneyGatheringSprite;

        [Header("Finish pictures")]
        public Sprite carStealingFinishSprite;
        public Sprite criminalsCatchFinishSprite;
        public Sprite moneyGatheringFinishSprite;

        /// <summary>
        /// The running hide timer, or null when none is running. Show stops it before starting
        /// another, so a stale timer cannot switch off a newer picture.
        /// </summary>
        private Coroutine _hideCoroutine;

        public void PlayStartCutScene(MissionsController.PoliceMissionType missionType)
        {
            switch (missionType)
            {
                case MissionsController.PoliceMissionType.MoneyGathering:
                    AudioHandler.PlayBankAlarmSound();
                    Show(moneyGatheringSprite);
                    break;
                case MissionsController.PoliceMissionType.CriminalsCatch:
                    AudioHandler.PlayAlarmSound();
                    Show(criminalsCatchSprite);
                    break;
                // None and CarStealing both land here and get the car-stealing picture.
                default:
                    AudioHandler.PlayAlarmSound();
                    Show(carStealingSprite);
                    break;
            }
        }

        /// <summary>
        /// Waits `delay` seconds, then shows the caught criminals for showTime while the camera clicks.
        /// </summary>
        public IEnumerator PlayFinishCutScene(MissionsController.PoliceMissionType missionType, float delay)
        {
            yield return new WaitForSeconds(delay);
            AudioHandler.PlayCameraSoundForSeconds(showTime);
            switch (missionType)
            {
                case MissionsController.PoliceMissionType.MoneyGathering:
                    Show(moneyGatheringFinishSprite);
                    break;
                case MissionsController.PoliceMissionType.CriminalsCatch:
                    Show(criminalsCatchFinishSprite);
                    break;
                default:
                    Show(carStealingFinishSprite);
                    break;
            }
            // Yielding this holds the caller until about when the picture hides, so whatever the
            // caller does next follows the cutscene.
            yield return new WaitForSeconds(showTime);
        }

        void Show(Sprite picture)
        {
            cutsceneImage.sprite = picture;
            cutscenePanel.SetActive(true);
            if (_hideCoroutine != null)
            {
                StopCoroutine(_hideCoroutine);
            }
            _hideCoroutine = StartCoroutine(HideAfter(showTime));
        }

        IEnumerator HideAfter(float time)
        {
            yield return new WaitForSeconds(time);
            cutscenePanel.SetActive(false);
            // Cleared so a later Show does not stop a coroutine that has already finished.
            _hideCoroutine = null;
        }
    }
}
