/*
 * Base class for components driven by a Toggle. Awake routes every value change to the abstract
 * OnValueChanged, runs any attached Animator on unscaled time, and can centre the pivot.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace OBTAVEL
{
    [RequireComponent(typeof(Toggle))]
    public abstract class ToggleButton : MonoBehaviour
    {
        protected Toggle toggle;
        protected RectTransform rectTransform;
        public bool center_pivot = true;

        protected abstract void OnValueChanged (bool val);

        protected virtual void Awake ()
        {
            rectTransform = GetComponent<RectTransform>();
            toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(OnValueChanged);

            Animator anim = GetComponent<Animator>();
            if (anim != null)
                anim.updateMode = AnimatorUpdateMode.UnscaledTime;

            if (center_pivot)
                RectTransformUtils.CenterPivot(rectTransform);
        }

        protected void SetToggle (bool param)
        {
            // Setting isOn to a different value raises onValueChanged, so OnValueChanged also runs
            // for changes made from code.
            toggle.isOn = param;
        }
    }
}
