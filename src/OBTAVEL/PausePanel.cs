/*
 * Ties a DialoguePanel to PauseManager: the panel follows the pause state, Escape toggles pause,
 * and clicking the blocker unpauses instead of just hiding. While the panel is visible it also
 * switches the sleep timeout through SleeplessSceneBaseOffer.
 */
using UnityEngine;

namespace OBTAVEL
{
    [AddComponentMenu("UI/OBTAVEL/Pause Panel")]
    [DisallowMultipleComponent]
    public class PausePanel : DialoguePanel
    {
        [SerializeField]
        private bool show_on_esc = true;
        public bool ignore_application_pause = true;

        SceneManagement.SleeplessSceneBaseOffer sleeplessScene;

        protected override void Start ()
        {
            base.Start();

            // Start runs after the first OnEnable, so the ShowPannel call made there finds
            // sleeplessScene still null and skips the sleep handling.
            sleeplessScene = SceneManagement.SceneLoaderBase.FindOffer<SceneManagement.SleeplessSceneBaseOffer>();
        }

        protected override void OnEnable ()
        {
            base.OnEnable();

            ShowPannel(PauseManager.IsPaused());
            PauseManager.OnPause += OnPause;

            if (show_on_esc)
                KeyListener.AddKey(KeyCode.Escape, KeyListener_OnKeyPressed);
        }

        protected override void OnDisable ()
        {
            base.OnDisable();

            PauseManager.OnPause -= OnPause;
            // Disabling the panel unpauses the game, so the game cannot stay paused with no panel
            // to leave the pause.
            if (PauseManager.IsPaused())
                PauseManager.SetPause(false);

            if (show_on_esc)
                KeyListener.OnKeyPressed -= KeyListener_OnKeyPressed;
        }

        void KeyListener_OnKeyPressed (KeyCode key)
        {
            if (key == KeyCode.Escape)
                PauseManager.TogglePause();
        }

        void OnPause (bool pause)
        {
            // Pause changes during an interstitial or rewarded ad neither show nor hide the panel.
            if (!ADS.AdsInterop.interstitial_shown && !ADS.AdsInterop.rewarded_shown)
                ShowPannel(pause);
        }

        protected override void OnBlockerClick ()
        {
            // Replaces the base hide with an unpause, keeping the panel tied to the pause state.
            PauseManager.SetPause(false);
        }

        protected override void ShowPannel (bool param, bool use_tween = true)
        {
            base.ShowPannel(param, use_tween);

            // While shown, SetSleepTimeout gets false; when hidden, it gets the offer's IsNotSleep
            // result for the current scene name.
            if (sleeplessScene != null)
            {
                if (param)
                    SceneManagement.SleeplessSceneBaseOffer.SetSleepTimeout(false);
                else
                    SceneManagement.SleeplessSceneBaseOffer.SetSleepTimeout(sleeplessScene.IsNotSleep(SceneManagement.SceneLoaderBase.GetCurrentSceneName()));
            }
        }

        protected void OnApplicationPause (bool pause)
        {
            // Only the application going to the background pauses the game, and only when
            // ignore_application_pause is off; returning does not unpause.
            if (!ignore_application_pause & pause)
                PauseManager.SetPause(true);
        }

        public void IgnoreApplicationPause (bool param)
        {
            ignore_application_pause = param;
        }
    }
}
