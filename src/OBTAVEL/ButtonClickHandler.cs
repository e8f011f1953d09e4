/*
 * Base class for button components. Awake routes the Button's clicks to the abstract OnButtonClick
 * and switches any attached Animator to unscaled time, so the Animator keeps running when
 * Time.timeScale is 0. It can also centre the pivot.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace OBTAVEL
{
    [RequireComponent(typeof(Button))]
    public abstract class ButtonClickHandler : MonoBehaviour
    {
        public bool center_pivot = true;

        protected Button button;
        protected RectTransform rectTransform;

        protected abstract void OnButtonClick ();

        /// <summary>
        /// Subclasses that override Awake must call this base method, or clicks are never
        /// delivered.
        /// </summary>
        protected virtual void Awake ()
        {
            rectTransform = GetComponent<RectTransform>();
            button = GetComponent<Button>();
            button.onClick.AddListener(OnButtonClick);

            Animator anim = GetComponent<Animator>();
            if (anim)
                anim.updateMode = AnimatorUpdateMode.UnscaledTime;

            if (center_pivot)
                RectTransformUtils.CenterPivot(rectTransform);
        }
    }
}
