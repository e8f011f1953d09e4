/*
 * Routes UI pointer clicks to an abstract Click and skips them when a Selectable on the same
 * object is not interactable. Objects without a Selectable always pass clicks through.
 * PointerClickHandler forwards each click to its subscribed delegates, and OnClick returns the
 * component so calls can be chained.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OBTAVEL
{
    public abstract class PointerClickBase : MonoBehaviour, IPointerClickHandler
    {
        [NonSerialized] protected Selectable selectable;


        public abstract void Click(PointerEventData eventData = null);

        /// <summary>
        /// Cached once, so a Selectable added to the object later is never checked.
        /// </summary>
        protected void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (selectable == null || selectable.IsInteractable())
            {
                Click(eventData);
            }
        }
    }


    [DisallowMultipleComponent]
    [AddComponentMenu("Event/Pointer Click Handler")]
    public class PointerClickHandler : PointerClickBase
    {
        public event Action<PointerEventData> click;

        public PointerClickHandler OnClick(Action<PointerEventData> click)
        {
            this.click += click;
            return this;
        }

        public override void Click(PointerEventData eventData = null)
        {
            if (click != null) click(eventData);
        }
    }
}
