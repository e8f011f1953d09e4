/*
 * Keeps a global pause flag and drives Time.timeScale from it. Explicit SetPause calls record the
 * game's own pause state. Application pause and ad show or close events pause and resume only
 * while the game itself is not paused. Every change notifies OnPause listeners, and while paused a
 * fixed-update coroutine keeps forcing timeScale back to 0. Subscribe hooks up the ad and
 * application events.
 */
using System.Collections;
using UnityEngine;
using OBTAVEL.ADS;
using System;

namespace OBTAVEL
{
    public static class PauseManager
    {
        private static SafeEvent<System.Action<bool>> pauseEvent = new SafeEvent<System.Action<bool>>();
        public static event System.Action<bool> OnPause
        {
            add { pauseEvent += value; }
            remove { pauseEvent -= value; }
        }

        static bool game_paused = false;
        /// <summary>
        /// game_paused is the state requested through the public API. paused is the effective
        /// state, which ads and application pauses can also change.
        /// </summary>
        static bool paused = false;

        [OBTAVEL.AwakeStatic(false)]
        public static void Subscribe()
        {
            AwakeStatic.Done(typeof(PauseManager));

            AdsInterop.OnInterstitialShown += AdShown;
            AdsInterop.OnRewardedShown += AdShown;

            AdsInterop.OnInterstitialClosed += AdClosed;
            AdsInterop.OnRewardedClosed += AdClosed;

            ApplicationEventAgent.OnPause += OnApplicationPause;
        }
        static void OnApplicationPause(bool pause)
        {
            // Ignored while an ad is on screen, so returning to the app does not unpause the game
            // under the ad.
            if (!game_paused && !AdsInterop.interstitial_shown && !AdsInterop.rewarded_shown)
                SetPause(pause, false);
        }
        static void AdShown()
        {
            if (!game_paused) SetPause(true, false);
        }
        static void AdClosed()
        {
            if (!game_paused) SetPause(false, false);
        }
        public static bool IsPaused()
        {
            return paused;
        }
        public static void TogglePause()
        {
            SetPause(!IsPaused());
        }
        public static void SetPause(bool pause)
        {
            SetPause(pause, true);
        }

        /// <summary>
        /// Only an actual change applies and fires the event. The automatic sources pass save_state
        /// false, so they cannot overwrite the game's own choice.
        /// </summary>
        static void SetPause(bool pause, bool save_state)
        {
            // check if there is change
            if (pause != paused)
            {
                paused = pause;

                if(save_state) game_paused = pause;

                Time.timeScale = (pause ? 0 : 1);

                // The coroutine ends by itself at the first fixed step after unpausing, because
                // MoveNext then returns false.
                if (pause) CoroutineHandler.Start(new UpdateTimeScale(), false);

                pauseEvent.Invoke(pause);
            }
        }

        class UpdateTimeScale : IEnumerator
        {
            readonly WaitForFixedUpdate fixedDelay = new WaitForFixedUpdate();

            public object Current
            {
                get { return fixedDelay; }
            }

            /// <summary>
            /// While paused, this resets timeScale to 0 on each fixed step, so other code that
            /// changes timeScale cannot resume time.
            /// </summary>
            public bool MoveNext()
            {
                if (paused)
                {
                    Time.timeScale = 0;
                    return true;
                }

                return false;
            }

            public void Reset() { }
        }

        static void DebugLog(string message)
        {
            Debug.Log("PauseManager: " + message);
        }
    }
}
