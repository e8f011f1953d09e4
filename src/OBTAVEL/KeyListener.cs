using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Raises OnKeyPressed on the frame a key added with AddKey goes down. The keys are read each
    /// frame by a component on ServiceContainer's object, which survives scene loads.
    /// </summary>
    public static class KeyListener
    {
        public static event Action<KeyCode> OnKeyPressed;

        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Listener listener;

        sealed class Listener : MonoBehaviour
        {
            void Update()
            {
                foreach (KeyCode key in new List<KeyCode>(keys))
                    if (Input.GetKeyDown(key) && OnKeyPressed != null)
                        OnKeyPressed(key);
            }
        }

        /// <summary>
        /// Listens to the key and subscribes the handler to OnKeyPressed; unsubscribe through the
        /// event.
        /// </summary>
        public static void AddKey(KeyCode key, Action<KeyCode> handler)
        {
            keys.Add(key);
            OnKeyPressed += handler;

            if (listener == null)
                listener = ServiceContainer.gameObject.AddComponent<Listener>();
        }
    }
}
