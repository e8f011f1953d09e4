using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Delayed and repeated calls on CoroutineHandler. The owner may be any object; a destroyed
    /// UnityEngine.Object owner gets no more calls. Stop a call with CoroutineHandler.Stop.
    /// </summary>
    public static class DelayedCallHandler
    {
        /// <summary>
        /// Calls the action once after delay seconds of game time, or of real time with
        /// unscaled_time; with catch_exceptions an exception of the action is only logged.
        /// </summary>
        public static Coroutine Invoke(object owner, Action action, float delay, bool unscaled_time = false, bool catch_exceptions = false)
        {
            return CoroutineHandler.Start(new CoroutineHandler.Wait(delay, OwnerCall(owner, action), unscaled_time, catch_exceptions));
        }

        /// <summary>
        /// Calls the action every interval seconds, the first time after one interval.
        /// </summary>
        public static Coroutine InvokeRepeating(object owner, Action action, float interval, bool unscaled_time = false, bool catch_exceptions = false)
        {
            return CoroutineHandler.Start(Repeat(owner, OwnerCall(owner, action), interval, unscaled_time, catch_exceptions));
        }

        /// <summary>
        /// Calls the action once after delay seconds of real time.
        /// </summary>
        public static Coroutine DelayedCall(Action action, float delay)
        {
            return Invoke(null, action, delay, true, true);
        }

        static IEnumerator Repeat(object owner, Action call, float interval, bool unscaled_time, bool catch_exceptions)
        {
            while (IsAlive(owner))
                yield return new CoroutineHandler.Wait(interval, call, unscaled_time, catch_exceptions);
        }

        static Action OwnerCall(object owner, Action action)
        {
            return () => { if (action != null && IsAlive(owner)) action(); };
        }

        static bool IsAlive(object owner)
        {
            UnityEngine.Object unity_owner = owner as UnityEngine.Object;
            return (object)unity_owner == null || unity_owner;
        }
    }
}
