/*
 * Builds the overlay on first need: the first FadeScreen or ShowLoadingUI call creates the root
 * object, the full-screen image and the Fader that animates it, and later calls reuse them. Fade
 * starts from the image's current alpha, and the Fader's Update moves it toward the target each
 * frame. Receivers are told only when a fade leaves a fully clear screen or ends on one.
 */
using System;
using System.Collections.Generic;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

namespace OBTAVEL
{
    /// <summary>
    /// A black screen over every scene, on a canvas kept across loads, with a loading indicator.
    /// Fades run in unscaled time. Receivers hear when the screen goes black and when it clears.
    /// </summary>
    public static class ServiceFade
    {
        /// <summary>
        /// Set together with loading_ui in GetFader, so a non-null fader also means loading_ui
        /// exists.
        /// </summary>
        static Fader fader;
        static GameObject loading_ui;
        /// <summary>
        /// A receiver added twice is notified twice.
        /// </summary>
        static readonly List<IServiceFadeReceiver> receivers = new List<IServiceFadeReceiver>();

        public static void AddReceiver(IServiceFadeReceiver receiver)
        {
            receivers.Add(receiver);
        }

        /// <summary>
        /// Fades the screen from its alpha to the given one; complete runs at the end, or at once when a
        /// newer fade takes over.
        /// </summary>
        public static void FadeScreen(float alpha, float duration, Action complete = null)
        {
            // With duration 0 or less, the fade finishes inside this call and complete runs before
            // it returns.
            GetFader().Fade(alpha, duration, complete);
        }

        public static void ShowLoadingUI()
        {
            // Called only so that loading_ui exists before it is shown.
            GetFader();
            loading_ui.SetActive(true);
        }

        public static void HideLoadingUI()
        {
            // Before the first fade or show there is no indicator to hide.
            if (fader != null)
                loading_ui.SetActive(false);
        }

        static Fader GetFader()
        {
            if (fader != null)
                return fader;

            GameObject root = new GameObject("[ServiceFade]");
            UnityEngine.Object.DontDestroyOnLoad(root);
            Canvas canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // 32767, the largest sorting order, draws this canvas above overlay canvases with a
            // lower order.
            canvas.sortingOrder = short.MaxValue;

            Image image = CanvasConstructor.AddObject("Fader", root.transform, new Vector4(0, 0, 1, 1)).AddComponent<Image>();
            image.color = Color.clear;
            // Starts clear and disabled, so it neither draws nor catches clicks before the first
            // fade.
            image.enabled = false;
            fader = root.AddComponent<Fader>();
            fader.image = image;

            loading_ui = CanvasConstructor.AddObject("LoadingUI", root.transform, new Vector4(0.5f, 0.1f, 0.5f, 0.1f), new Rect(0, 0, 100, 100), 0.5f, 0.5f);
            loading_ui.AddComponent<Image>().color = Color.white;
            loading_ui.AddComponent<LoadingIndicator>();
            loading_ui.SetActive(false);
            return fader;
        }

        static void Notify(bool hidden)
        {
            string scene_name = SceneLoaderBase.GetCurrentSceneName();
            // Iterates over a copy, so a receiver can call AddReceiver while it is notified
            // without breaking the loop.
            foreach (IServiceFadeReceiver receiver in receivers.ToArray())
            {
                if (hidden) receiver.OnScreenHidden(scene_name);
                else receiver.OnScreenShown(scene_name);
            }
        }

        sealed class Fader : MonoBehaviour
        {
            public Image image;
            float from, to, duration, time;
            bool fading;
            Action complete;

            public void Fade(float alpha, float duration, Action complete)
            {
                // The old callback is detached before it runs, so Step will not run it a second
                // time.
                Action previous = this.complete;
                this.complete = complete;
                if (previous != null) previous();

                // An interrupted fade continues from where it stopped, e.g. from alpha 0.4 toward
                // 1 rather than from 0.
                from = image.color.a;
                to = alpha;
                this.duration = duration;
                time = 0;
                fading = true;
                image.enabled = true;
                // Only a fade from fully clear reports the screen as hidden; darkening from 0.4
                // sends nothing.
                if (from == 0 && to > 0)
                    Notify(true);
                // Applies the starting alpha at once instead of waiting for the next Update.
                Step(0);
            }

            void Update()
            {
                if (fading)
                    Step(Time.unscaledDeltaTime);
            }

            void Step(float delta)
            {
                time += delta;
                // For example, with duration 0.5 and time 0.25, progress is 0.5, so a fade from 0
                // to 1 shows alpha 0.5. A duration of 0 or less jumps to the end.
                float progress = duration > 0 ? Mathf.Clamp01(time / duration) : 1;
                image.color = new Color(0, 0, 0, Mathf.Lerp(from, to, progress));
                if (progress < 1)
                    return;

                fading = false;
                // A clear screen lets clicks through.
                image.enabled = to > 0;
                // A fade to 0 from a screen that is already clear sends no shown notice.
                if (to == 0 && from > 0)
                    Notify(false);
                // Cleared before the call, so a Fade started inside done does not pick up the same
                // callback as its previous one.
                Action done = complete;
                complete = null;
                if (done != null) done();
            }
        }
    }
}
