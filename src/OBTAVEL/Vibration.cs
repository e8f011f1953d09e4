/*
 * Keeps the flag as 1 or 0 under one PlayerPrefs key, and a missing key reads as 1. SetEnabled
 * writes it, calls NextFrameCall.SavePrefs, then tells OnVibroEnabled subscribers.
 */
using System;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// The player's vibration setting, kept in PlayerPrefs; on by default.
    /// </summary>
    public static class Vibration
    {
        const string enabled_pref = "VibrationEnabled";

        public static event Action<bool> OnVibroEnabled;

        public static bool IsEnabled()
        {
            // Any stored value other than 1 reads as off.
            return PlayerPrefs.GetInt(enabled_pref, 1) == 1;
        }

        public static void SetEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(enabled_pref, enabled ? 1 : 0);
            NextFrameCall.SavePrefs();
            if (OnVibroEnabled != null)
                OnVibroEnabled(enabled);
        }
    }
}
