/*
 * Manages one shared popup, the agent, loaded from a prefab path and set up through chained calls
 * that return the same instance: message, title, toggle, image, buttons, fade click and progress
 * indicator. When the prefab cannot be set up, a bare instance flagged is_empty_prefab is
 * returned, and most setters then do nothing. Hiding plays the Hide animation, destroys the object
 * half a second later and unregisters it from ExternalLinksManager, which can also show it again
 * through IExternalLinkView.Show. A click on the panel area runs the fade-click callbacks, and a
 * click on the image presses the accept button.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using OBTAVEL.Localization;

namespace OBTAVEL
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class WarningPanel : AgentObject<WarningPanel>, IExternalLinkView, IPointerClickHandler
    {
        /// <summary>
        /// Uses Unity's bool conversion, so it is true only while an agent exists and has not been
        /// destroyed.
        /// </summary>
        public static bool IsShown { get { return agent; } }

        protected const string prefab_path = "WarningPanel";

        [Header("Call triggers: Show, Hide")]
        [SerializeField] protected Animator animator;
        [Header("UI Elements")]
        [SerializeField] protected RectTransform panel;
        [SerializeField] protected Text tigle_text;
        [SerializeField] protected Text warning_text;
        [SerializeField] protected Toggle toggle;
        [SerializeField] protected Text toggle_text;
        [SerializeField] protected Image image;
        [SerializeField] protected Image process_indicator;
        [Header("Controls")]
        [SerializeField] protected Button accept_button;
        [SerializeField] protected Button cancel_button;

        protected Action click_on_fade;

        /// <summary>
        /// Setters that touch serialized UI fields check this flag and return unchanged.
        /// </summary>
        private bool is_empty_prefab; 

        public static WarningPanel Show(bool layer_above_fade, bool externalLink = true)
        {
            // Forgets the current panel without hiding it, so the call below starts with no agent.
            // The old panel stays until its own HideMessage runs.
            if (agent) agent = null;

            if (CheckUIAgent(prefab_path, !layer_above_fade))
            {
                if(externalLink) ExternalLinksManager.AddLink(agent);
                if (agent.animator) agent.animator.SetTrigger("Show");
                return agent;
            }
            else
            {
                // The instance from CheckAgent is flagged, so setters that need prefab UI skip it.
                CheckAgent();                
                agent.is_empty_prefab = true;
                return agent;
            }
        }
        public static WarningPanel Show(string message, bool layer_above_fade, bool externalLink = true)
        {
            return Show(layer_above_fade, externalLink).SetMessage(message);
        }
        public static WarningPanel ShowUpdateApplication()
        {
            string message, title;
            if (Languages.GetLanguage() == Languages.Language.Russian)
            {
                message = "Пожалуйста обновите игру!";
                title = "Вышло важное обновление!";
            }
            else
            {
                message = "Please update!";
                title = "Update is available!";
            }
            // agent is read after Show has set it, so it is the panel just shown. Accept does not
            // auto-close: on Android the panel stays open after the store opens, and on other
            // platforms OnAcceptUpdate hides it.
            return Show(true).SetMessage(message).SetTitle(title).OnAccept(agent.OnAcceptUpdate, false);
        }
        public static WarningPanel ShowWarningTryLater(bool layer_above_fade = true, bool externalLink = true)
        {
            // Returns any panel already on screen unchanged, so this warning never replaces an
            // existing message.
            if (agent) return agent;

            string warning;
            if (Languages.GetLanguage() == Languages.Language.Russian)
            {
                warning = "Ой, что-то сломалось. Пожалуйста, повторите попытку позже.";
            }
            else
            {
                warning = "Oh, something broken. Please try again later.";
            }
            return Show(layer_above_fade, externalLink).SetMessage(warning);
        }
        public static WarningPanel ShowPleaseWait(bool layer_above_fade = true, bool externalLink = true)
        {
            string warning;

            switch (Languages.GetLanguage())
            {
                case Languages.Language.Chines: warning = "请耐心等待"; break;
                case Languages.Language.German: warning = "Warten Sie mal";break;
                case Languages.Language.French: warning = "S'il vous plaît, attendez"; break;
                case Languages.Language.Italian: warning = "attendere prego"; break;
                case Languages.Language.Polish: warning = "Proszę czekać"; break;
                case Languages.Language.Rimian: warning = "Proszę czekać"; break;
                case Languages.Language.Russian: warning = "Пожалуйста, подождите"; break;
                case Languages.Language.Spain: warning = "por favor espera"; break;
                case Languages.Language.Arabian: warning = "ارجوك انتظر"; break;
                default: warning = "Please wait"; break;

            }
            // Adds an endless indicator and a fade click that only closes the panel. No buttons
            // are enabled here.
            return WarningPanel.Show(layer_above_fade, externalLink).SetMessage(warning).SetEndlessProgress().OnFadeClick(null, true);
        }
        /// <summary>
        /// For the bare instance it returns false and leaves value untouched, so the caller keeps
        /// its current value.
        /// </summary>
        public bool TryGetToggleValue(ref bool value)
        {
            if (!is_empty_prefab)
            {
                value = toggle.isOn;
                return true;
            }

            return false;
        }

        [Obsolete("Not recommended. Better buffer self panel and call HideMessage() instead.")]
        public static void Hide()
        {
            if (agent)
                agent.HideMessage();
        }

        public WarningPanel SetTitle(string message)
        {
            if (!is_empty_prefab)
            {
                tigle_text.gameObject.SetActive(true);
                tigle_text.text = message;
            }

            return this;
        }
        public WarningPanel SetMessage(string message)
        {
            if (!is_empty_prefab)
            {
                warning_text.gameObject.SetActive(true);
                warning_text.text = message;
            }

            return this;
        }
        public WarningPanel SetToggle(string toggle_message, UnityAction<bool> on_toggle = null, bool def_value = true)
        {
            if (is_empty_prefab) return this;

            // An empty or null message hides the toggle instead of showing a blank one.
            if (string.IsNullOrEmpty(toggle_message))
            {
                toggle.gameObject.SetActive(false);
            }
            else
            {
                toggle.gameObject.SetActive(true);
                toggle_text.text = toggle_message;
                // Listeners are cleared before isOn is set, so def_value does not fire an earlier
                // callback. The new callback is added afterwards, so it is not called for
                // def_value either.
                toggle.onValueChanged.RemoveAllListeners();

                toggle.isOn = def_value;

                if (on_toggle != null) toggle.onValueChanged.AddListener(on_toggle);
            }
            return this;
        }

        public WarningPanel SetImage(Sprite sprite)
        {
            if (!is_empty_prefab)
            {
                GameObject img = image.gameObject;
                img.SetActive(true);
                image.sprite = sprite;
                // Reuses an existing handler, but OnImageClick is subscribed again on every call.
                PointerClickHandler handler = img.GetComponent<PointerClickHandler>();
                if (!handler)
                {
                    handler = img.AddComponent<PointerClickHandler>();
                }
                handler.OnClick(OnImageClick);
            }

            return this;
        }

        public WarningPanel OnAccept(UnityAction on_accept, bool close_on_accept = true)
        {
            if (is_empty_prefab) return this;

            accept_button.gameObject.SetActive(true);
            // Listeners add up across calls. Each call adds on_accept and, when requested, another
            // HideMessage.
            if (on_accept != null)
                accept_button.onClick.AddListener(on_accept);

            if (close_on_accept)
                accept_button.onClick.AddListener(HideMessage);

            return this;
        }
        public WarningPanel OnCancel(UnityAction on_cancel, bool cloase_on_cancel = true)
        {
            if (is_empty_prefab) return this;

            cancel_button.gameObject.SetActive(true);
            if (on_cancel != null)
                cancel_button.onClick.AddListener(on_cancel);

            if (cloase_on_cancel)
            {
                // Removing first keeps at most one HideMessage listener across repeated calls.
                // RemoveListener does nothing when the listener is absent.
                cancel_button.onClick.RemoveListener(HideMessage);
                cancel_button.onClick.AddListener(HideMessage);
            }

            return this;
        }

        public WarningPanel OnFadeClick(Action on_fade_click, bool close_on_click)
        {
            // Removes one HideMessage before adding, so repeated calls keep it at most once.
            // Earlier callbacks stay subscribed, and a null on_fade_click adds nothing.
            if (click_on_fade != null) click_on_fade -= HideMessage;
            click_on_fade += on_fade_click;
            if (close_on_click) click_on_fade += HideMessage;

            return this;
        }
        /// <summary>
        /// The flag stops repeated calls from stacking rotation components and coroutines. Without
        /// an assigned indicator the call does nothing.
        /// </summary>
        public WarningPanel SetEndlessProgress(bool with_rotation = true)
        {
            if (!endless_process_enabled && process_indicator)
            {
                process_indicator.gameObject.SetActive(true);
                if(with_rotation) process_indicator.gameObject.AddComponent<EndlessRotation>();
                StartCoroutine(new EndlessIndicatorAction(process_indicator));
                endless_process_enabled = true;
            }
            return this;
        }

        public void HideProgressIndicator()
        {
            if (!process_indicator)
                return;

            if (endless_process_enabled)
            {
                Destroy(process_indicator.GetComponent<EndlessRotation>());
                // StopAllCoroutines also stops any other coroutine running on this panel.
                StopAllCoroutines();
                endless_process_enabled = false;
            }
            process_indicator.gameObject.SetActive(false);
        }
        /// <summary>
        /// percent goes straight into fillAmount, so it is a 0 to 1 fraction: 0.25 fills a quarter.
        /// Errors, such as a missing indicator, are logged and not thrown.
        /// </summary>
        public void SetProgress(float percent)
        {
            try
            {
                if (endless_process_enabled)
                {
                    Destroy(process_indicator.GetComponent<EndlessRotation>());
                    StopAllCoroutines();
                    endless_process_enabled = false;
                }
                process_indicator.gameObject.SetActive(true);
                process_indicator.fillAmount = percent;
            }
            catch (Exception e)
            {
                Utils.LogException(e, "Warning Panel progress");
            }
        }

        /// <summary>
        /// Only stores the delay, and Update counts it down in unscaled time, so it still runs
        /// while timeScale is 0. For example, 2 hides the panel on the first frame after two
        /// seconds. Values at or below -10 schedule nothing.
        /// </summary>
        public WarningPanel HideMessage(float delay)
        {
            close_delay = delay;
            return this;
        }
        public void HideMessage()
        {
            if (disposed)
                return;

            // The bare instance has no animation, so only this component is destroyed, right away.
            if (is_empty_prefab)
            {
                ExternalLinksManager.DeleteLink(this);
                Destroy(this);
            }
            else
            {
                if(animator)
                    animator.SetTrigger("Hide");

                // Destroys the GameObject 0.5 seconds later, which leaves time for the Hide
                // animation.
                DelayedCallHandler.Invoke(this, DestroySelf, 0.5f, true, true);
            }

            // Set before the delayed destroy happens, so repeated calls from a button, a fade
            // click or the Update countdown do nothing.
            disposed = true;

            // Clears the shared reference only if it still points here, so hiding an older panel
            // leaves a newer one in place.
            if (agent == this)
                agent = null;
        }
        private void DestroySelf()
        {
            ExternalLinksManager.DeleteLink(this);
            Destroy(gameObject);
        }

        protected void OnAcceptUpdate()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL(ConstSettings.GetApplicationMarketURL());
            }
            else
            {
                HideMessage();
            }
        }

        /// <summary>
        /// -20 is below the -10 threshold checked in Update and means no close is scheduled. After
        /// a scheduled close fires, the countdown keeps running until it passes -10, and the extra
        /// HideMessage calls return early.
        /// </summary>
        private float close_delay = -20;
        protected void Update()
        {
            if (close_delay > -10)
            {
                if (close_delay < 0) HideMessage();
                close_delay -= Time.unscaledDeltaTime;
            }
        }

        bool IExternalLinkView.IsStatic { get { return false; } }
        /// <summary>
        /// Lets ExternalLinksManager toggle visibility. Showing makes this panel the agent again.
        /// If the panel was inactive, it replays Show and restarts the indicator coroutine, since
        /// deactivation stopped it.
        /// </summary>
        void IExternalLinkView.Show(bool param)
        {
            // Unity's destroyed-object check, so a destroyed panel is ignored.
            if (this != null)
            {
                bool prev = gameObject.activeSelf;
                gameObject.SetActive(param);
                if (param)
                {
                    agent = this;

                    if (!prev)
                    {
                        if (agent.animator) agent.animator.SetTrigger("Show");
                        if (endless_process_enabled) StartCoroutine(new EndlessIndicatorAction(process_indicator));
                    }
                }
            }
        }

        /// <summary>
        /// A coroutine that never ends and moves the fill back and forth. It runs until
        /// StopAllCoroutines is called or the object is deactivated.
        /// </summary>
        private class EndlessIndicatorAction : IEnumerator
        {
            private Image fillImage;
            public EndlessIndicatorAction(Image fillImage)
            {
                this.fillImage = fillImage;
            }
            public bool MoveNext()
            {
                // PingPong over one second: at time 0.3 the fill is 0.3, and at time 1.3 it is
                // 0.7.
                var position = Mathf.PingPong(Time.unscaledTime, 1f);
                fillImage.fillAmount = position;
                // The horizontal scale is flipped while the fill runs back, once per end reached
                // whatever the frame rate, so the fill appears to reverse. Y and z are reset to 1.
                float scaleX = Mathf.Abs(fillImage.transform.localScale.x);
                fillImage.transform.localScale = new Vector3(Mathf.Repeat(Time.unscaledTime, 2f) < 1f ? scaleX : -scaleX, 1, 1);

                return true;
            }

            public void Reset()
            {
                
            }
            public object Current
            {
                get { return null; }
            }
        }
        private bool endless_process_enabled = false;
        private bool disposed = false;

        /// <summary>
        /// Runs on clicks that land on the panel's own raycast area and not on a child control. The
        /// callbacks set through OnFadeClick run here.
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (click_on_fade != null) click_on_fade();
        }
        /// <summary>
        /// Clicking the image acts as the accept button and runs all its listeners, including any
        /// HideMessage.
        /// </summary>
        private void OnImageClick(PointerEventData eventData)
        { 
            accept_button.onClick.Invoke();
        }

       
    }
}
