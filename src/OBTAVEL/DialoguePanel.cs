/*
 * Shows and hides a modal panel with a click-catching blocker behind it, scaling the panel between
 * zero and one over anim_duration of unscaled time. ShowPannel is the single entry point: it
 * records the state, holds off blocker clicks, and either tweens through DoSmoothInstruction or
 * switches at once. Activation registers the panel with OrderedViewsManager when
 * contains_external_links is set, and deactivation removes it. The static OnVisibleChanged reports
 * every activation change of any panel, and subclasses customise behaviour through the virtual
 * show, tween and blocker-click methods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL
{
    [AddComponentMenu("UI/OBTAVEL/Dialogue Panel", 200)]
    public class DialoguePanel : MonoBehaviour, IOrderedView
    {
        public float anim_duration = .2f;
        public bool disable_on_overlap_view = true;

        public RectTransform pannel;
        public GameObject blocker;

        public bool contains_external_links = false;
        public int order_of_view = 0;

        public static event Action<bool> OnVisibleChanged;

        protected bool pannel_shown;
        protected PointerClickHandler blocker_handler;
        float timeAllowBlocker;

        protected virtual void Awake ()
        {
            // Reuses a PointerClickHandler already on the blocker or adds one, so the blocker
            // needs no setup of its own.
            blocker_handler = blocker.GetComponent<PointerClickHandler>();
            if (!blocker_handler)
                blocker_handler = blocker.AddComponent<PointerClickHandler>();
        }

        protected virtual void Start ()
        {
            // Starts hidden without a tween: scale zero, with panel and blocker inactive.
            ShowPannel(false, false);
        }

        protected virtual void OnEnable ()
        {
            blocker_handler.click += BlockerClick;
        }

        protected virtual void OnDisable ()
        {
            blocker_handler.click -= BlockerClick;

            if (pannel_shown) // destroy the link if panel is visible
                DestroyLink();
        }

        void BlockerClick (UnityEngine.EventSystems.PointerEventData data)
        {
            if(timeAllowBlocker < Time.unscaledTime)
                OnBlockerClick();
        }

        protected virtual void OnBlockerClick ()
        {
            ShowPannel(false);
        }

        public void TogglePannel ()
        {
            ShowPannel(!pannel_shown);
        }

        protected virtual void ShowPannel (bool param, bool use_tween = true)
        {
            pannel_shown = param;// ignore used states

            // Blocker clicks are ignored until the animation plus one frame has passed. For
            // example, a call at unscaled time 10 with anim_duration 0.2 accepts clicks only after
            // 10.2 plus the last frame's delta.
            timeAllowBlocker = Time.unscaledTime + anim_duration + Time.unscaledDeltaTime;

            // Stops a running tween so a quick toggle never leaves two coroutines driving the
            // scale; this also drops the pending DeactivateView of an interrupted hide.
            StopAllCoroutines();

            if (use_tween)
            {
                if (param)
                {// Tween show!
                    // Objects are activated before scaling up so the growth is visible; on hide
                    // they are deactivated only in the tween's completion callback.
                    ActivateView();
                    TweenAnimation(true, null);
                }
                else
                { // Tween hide
                    TweenAnimation(false, DeactivateView);
                }
            }
            else
                NoTweenAction(param);
        }

        protected virtual void TweenAnimation (bool show, Action complete)
        {
            StartCoroutine(
                new DoSmoothInstruction(
                    pannel.localScale, show ? Vector3.one : Vector3.zero,
                    anim_duration, scale => pannel.localScale = scale
                ).SetUnscaleTime(true).OnComplete(complete)
            );
        }

        protected virtual void NoTweenAction (bool show)
        {
            if (show)
            {
                pannel.localScale = Vector3.one;
                ActivateView();
            }
            else
            {
                pannel.localScale = Vector3.zero;
                DeactivateView();
            }
        }

        protected virtual void ActivatePanelObjects (bool param)
        {
            pannel.gameObject.SetActive(param);
            blocker.SetActive(param);

            if (OnVisibleChanged != null)
                OnVisibleChanged(param);
        }

		protected void DeactivateView () { 
			DestroyLink ();
			ActivatePanelObjects (false);
		}
		private void ActivateView () { 
			CreateLink ();
			ActivatePanelObjects (true);
		}

        void IOrderedView.OnVisibilityChanged (bool visible)
        {
            // With disable_on_overlap_view set, being covered by another view closes the panel
            // through ShowPannel. Otherwise only the objects are switched and pannel_shown keeps
            // its value.
            if (disable_on_overlap_view)
            {
                if (!visible)
                    ShowPannel(false);
            }
            else
                ActivatePanelObjects(visible);
        }

        public void CreateLink ()
        {
            // Only panels marked contains_external_links are registered, with order_of_view as
            // their ordering value.
            if (contains_external_links)
                OrderedViewsManager.AddView (this, order_of_view);
        }

        public void DestroyLink ()
        {
            if (contains_external_links)
                OrderedViewsManager.RemoveView (this);
        }
    }
}
