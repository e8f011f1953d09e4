using System;
using OBTAVEL;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RateMePlugin
{
    /// <summary>
    /// The rate-the-game dialogue, the RateMeScene (RateMeDialogue). ShowDialogue loads it over the running scene with the
    /// buttons asked for; as an offer it is loaded in place of the next scene instead. Rate opens the game's store page,
    /// Later closes the dialogue, Never closes it for good; a game rated or refused is not asked again.
    /// OnCloseDialogue tells whether the game was rated.
    /// </summary>
    public static class RateMeModule
    {
        const string DONE_KEY = "RateMeDone";

        public static event Action<bool> OnCloseDialogue;

        internal static bool showRate = true;
        internal static bool showLater = true;
        internal static bool showNever = true;

        internal static bool IsDone()
        {
            return PlayerPrefs.GetInt(DONE_KEY, 0) == 1;
        }

        public static void ShowDialogue(bool showRate, bool showLater, bool showNever)
        {
            if (IsDone())
            {
                // Nothing to ask: the caller, which subscribes after this call, hears the close on the next frame.
                NextFrameCall.Add(() => Closed(false));
                return;
            }
            RateMeModule.showRate = showRate;
            RateMeModule.showLater = showLater;
            RateMeModule.showNever = showNever;
            SceneManager.LoadScene(Scenes.RateMeScene.ToString(), LoadSceneMode.Additive);
        }

        internal static void Rate()
        {
            Application.OpenURL(ConstSettings.GetApplicationMarketURL());
            CloseDialogue(true, true);
        }

        internal static void CloseDialogue(bool rated, bool forGood)
        {
            if (forGood)
            {
                PlayerPrefs.SetInt(DONE_KEY, 1);
                PlayerPrefs.Save();
            }

            string suspended = SceneLoaderBase.GetSuspendedSceneName();
            if (suspended != null && SceneLoaderBase.GetCurrentSceneName() == Scenes.RateMeScene.ToString())
            {
                // Shown as an offer: the player goes on to the scene it stood in for.
                SceneLoaderBase.SwitchToScene(suspended);
            }
            else
            {
                SceneManager.UnloadSceneAsync(Scenes.RateMeScene.ToString());
            }
            Closed(rated);
        }

        static void Closed(bool rated)
        {
            if (OnCloseDialogue != null)
            {
                OnCloseDialogue(rated);
            }
        }
    }
}
