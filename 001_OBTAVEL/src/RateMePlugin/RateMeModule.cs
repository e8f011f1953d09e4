using System;
using OBTAVEL;
using UnityEngine;

namespace RateMePlugin
{
    /// <summary>
    /// The rate-the-game dialogue. In this form it is only logged and closes on the next frame without a rating.
    /// </summary>
    public static class RateMeModule
    {
        public static event Action<bool> OnCloseDialogue;

        public static void ShowDialogue(bool showRate, bool showLater, bool showNever)
        {
            Debug.Log("RateMeModule: dialogue shown");
            NextFrameCall.Add(() =>
            {
                if (OnCloseDialogue != null)
                {
                    OnCloseDialogue(false);
                }
            });
        }
    }
}
