/*
 * Keeps an older panel name working: it adds nothing to DialoguePanel and forwards its old event
 * and method names to OnVisibleChanged and TogglePannel.
 */
using System;
using UnityEngine;
using OBTAVEL.Linker;

namespace OBTAVEL
{
    [AddComponentMenu("")]
    [Obsolete("Deprecated. Use DialoguePanel instead.")]
    public class SettingsPanel : DialoguePanel
    {
        [Obsolete("Renamed to OnVisibleChanged")]
        public static event Action<bool> OnSettingsShown
        {
            // Subscribers land on the shared static OnVisibleChanged, so they hear every
            // DialoguePanel, not only settings panels.
            add { OnVisibleChanged += value; }
            remove { OnVisibleChanged -= value; }
        }

        public LinkerWarning lw;

        [Obsolete("Renamed to TogglePannel()")]
        public void OpenSettingsPannel ()
        {
            TogglePannel();
        }
    }
}
