/*
 * Shows a localized quit confirmation when Escape is pressed while the component is enabled.
 * Accepting quits the application, and cancelling or clicking the fade closes the dialog. Pressing
 * Escape while the dialog is open hides it instead of opening another one.
 */
using System;
using UnityEngine;
using OBTAVEL.Localization;

namespace OBTAVEL
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Miscellaneous/Quit Dialog on scene")]
    public class QuitMenu : MonoBehaviour
    {
        [Header("Show Quit dialog on press Escape")]
        [LocalizedTextKey]
        public string localizationKey = "quit_dialogue";
        /// <summary>
        /// Text used when the localization key has no entry.
        /// </summary>
        public string defaultMessage = "Do you want to quit ?";

        [NonSerialized] private WarningPanel panel;
        protected void OnEnable()
        {
            KeyListener.AddKey(KeyCode.Escape, ShowQuitDialogue);
        }
        protected void OnDisable()
        {
            KeyListener.OnKeyPressed -= ShowQuitDialogue;
        }

        public void ShowQuitDialogue()
        {
            if (panel != null)
            {
                panel.HideMessage();
                return;
            }

            panel = WarningPanel.Show(LocalizationManager.GetString(localizationKey, defaultMessage), false)
                .OnAccept(Application.Quit, false)
                .OnCancel(null, true)
                .OnFadeClick(null, true);
        }

        /// <summary>
        /// Key handler registered for Escape. The check filters out other keys that arrive through
        /// the same event.
        /// </summary>
        private void ShowQuitDialogue(KeyCode key)
        {
            if (key == KeyCode.Escape)
            {
                ShowQuitDialogue();
            }
        }

        /// <summary>
        /// Clearing the reference makes the next ShowQuitDialogue build a new panel.
        /// </summary>
        public void HideDialogue()
        {
            if (panel != null)
            {
                panel.HideMessage();
                panel = null;
            }
        }
    }
}
