using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Runs coroutines for code without a MonoBehaviour of its own, on ServiceContainer's object,
    /// which survives scene loads.
    /// </summary>
    public static class CoroutineHandler
    {
        /// <summary>
        /// Seconds a routine started with redownloadAfterDelay waits before it starts.
        /// </summary>
        public const float redownload_delay = 20f;

        sealed class Runner : MonoBehaviour { }

        static Runner runner;

        static Runner GetRunner()
        {
            if (runner == null)
                runner = ServiceContainer.gameObject.AddComponent<Runner>();
            return runner;
        }

        public static Coroutine Start(IEnumerator routine)
        {
            return GetRunner().StartCoroutine(routine);
        }

        /// <summary>
        /// With redownloadAfterDelay the routine (a repeated download) starts after redownload_delay
        /// seconds of real time; otherwise at once.
        /// </summary>
        public static Coroutine Start(IEnumerator routine, bool redownloadAfterDelay)
        {
            return Start(redownloadAfterDelay ? Delayed(routine) : routine);
        }

        /// <summary>
        /// onDone is called when the routine ends by itself, not when it is stopped.
        /// </summary>
        public static Coroutine Start(IEnumerator routine, Action onDone)
        {
            return Start(Then(routine, onDone));
        }

        public static void Stop(Coroutine coroutine)
        {
            if (coroutine != null && runner != null)
                runner.StopCoroutine(coroutine);
        }

        static IEnumerator Delayed(IEnumerator routine)
        {
            yield return new WaitForSecondsRealtime(redownload_delay);
            yield return routine;
        }

        static IEnumerator Then(IEnumerator routine, Action onDone)
        {
            yield return routine;
            if (onDone != null)
                onDone();
        }

        /// <summary>
        /// Waits the delay, then calls the callback once. The delay counts from the first step, in
        /// game time or, with unscaled_time, in real time; with catch_exceptions an exception of
        /// the callback is logged instead of ending the coroutine.
        /// </summary>
        public class Wait : IEnumerator
        {
            readonly float delay;
            readonly Action callback;
            readonly bool unscaled_time;
            readonly bool catch_exceptions;
            float end;
            bool started;
            bool finished;

            public Wait(float delay, Action callback) : this(delay, callback, false, false) { }

            public Wait(float delay, Action callback, bool unscaled_time, bool catch_exceptions)
            {
                this.delay = delay;
                this.callback = callback;
                this.unscaled_time = unscaled_time;
                this.catch_exceptions = catch_exceptions;
            }

            public object Current { get { return null; } }

            public bool MoveNext()
            {
                if (finished)
                    return false;
                float now = unscaled_time ? Time.unscaledTime : Time.time;
                if (!started)
                {
                    started = true;
                    end = now + delay;
                    return true;
                }
                if (now < end)
                    return true;

                finished = true;
                if (callback == null)
                    return false;
                if (!catch_exceptions)
                    callback();
                else
                {
                    try { callback(); }
                    catch (Exception e) { e.LogException("CoroutineHandler.Wait"); }
                }
                return false;
            }

            public void Reset()
            {
                started = false;
                finished = false;
            }
        }
    }
}
