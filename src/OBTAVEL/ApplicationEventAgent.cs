using System;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// The application's messages for code without a MonoBehaviour: a component on
    /// ServiceContainer's object, which survives scene loads, passes them on.
    /// </summary>
    public static class ApplicationEventAgent
    {
        static Action<bool> on_pause;
        static Agent agent;

        /// <summary>
        /// True when the application goes to the background, false when it comes back.
        /// </summary>
        public static event Action<bool> OnPause
        {
            add { CheckAgent(); on_pause += value; }
            remove { on_pause -= value; }
        }

        sealed class Agent : MonoBehaviour
        {
            void OnApplicationPause(bool pause)
            {
                if (on_pause != null)
                    on_pause(pause);
            }
        }

        static void CheckAgent()
        {
            if (agent == null)
                agent = ServiceContainer.gameObject.AddComponent<Agent>();
        }
    }
}
