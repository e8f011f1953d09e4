/*
 * Broadcasts through static events while it is enabled: OnCanvasLocked receives true on enable and
 * false on disable, and OnClick fires for every pointer click on the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace OBTAVEL
{
    [AddComponentMenu("UI/OBTAVEL/Canvas Blocker")]
    [DisallowMultipleComponent]
    public class CanvasBlocker : MonoBehaviour, IPointerClickHandler
    {
        public delegate void Callback (bool locked);
        public delegate void ActionCallback ();

        /// <summary>
        /// These events are static, so listeners hear every CanvasBlocker instance and must remove
        /// their own handlers.
        /// </summary>
        public static event Callback OnCanvasLocked; // Only global listener

        public static event ActionCallback OnClick;

        protected void OnEnable ()
        {
            if (OnCanvasLocked != null)
                OnCanvasLocked(true);
        }

        protected void OnDisable ()
        {
            if (OnCanvasLocked != null)
                OnCanvasLocked(false);
        }

        public void OnPointerClick (PointerEventData eventData)
        {
            if (OnClick != null)
                OnClick();
        }
    }
}
