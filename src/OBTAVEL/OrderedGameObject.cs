/*
 * Registers this GameObject with OrderedViewsManager at its order while it is active, and removes
 * it when disabled or destroyed. When the manager shows or hides it through OnVisibilityChanged,
 * the flag makes the OnEnable or OnDisable raised by that SetActive call skip registration.
 */
using UnityEngine;

namespace OBTAVEL
{
    [AddComponentMenu("Miscellaneous/Ordered GameObject")]
    [DisallowMultipleComponent]
    public class OrderedGameObject : MonoBehaviour, IOrderedView
    {
        /// <summary>
        /// Read only in OnEnable, so a change takes effect at the next registration.
        /// </summary>
        public int order = 0;

        /// <summary>
        /// Set when the manager toggles this object, so the resulting OnEnable or OnDisable does
        /// not re-register or remove it.
        /// </summary>
        bool ignoreNext;

        public void OnVisibilityChanged (bool visible)
        {
            ignoreNext = true;
            gameObject.SetActive(visible);
        }

        protected void OnDestroy ()
        {
            // Runs regardless of ignoreNext, so an object the manager has hidden is still removed
            // when destroyed.
            OrderedViewsManager.RemoveView(this);
        }

        protected void OnEnable ()
        {
            if (ignoreNext)
            {
                ignoreNext = false;
                return;
            }
            
            OrderedViewsManager.AddView(this, order);
        }

        protected void OnDisable ()
        {
            if (ignoreNext)
            {
                ignoreNext = false;
                return;
            }

            OrderedViewsManager.RemoveView(this);
        }
    }
}
