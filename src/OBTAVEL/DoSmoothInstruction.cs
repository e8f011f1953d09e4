/*
 * Moves a float or a Vector3 toward a target at constant speed, as an enumerator that a coroutine
 * steps once per frame. Each MoveNext advances current by the frame's delta time times multiplier,
 * passes the new value to the change callback, and on reaching the target runs complete and ends.
 * A float is carried in the x component of the vectors. OnComplete, SetUnscaleTime and From are
 * chained before the instance is handed to StartCoroutine.
 */
using UnityEngine;
using System;
using System.Collections;

namespace OBTAVEL
{
    public sealed class DoSmoothInstruction : IEnumerator
    {
        public Vector3 current;
        public Vector3 target;
        public readonly float multiplier;
        /// <summary>
        /// True only for the Vector3 constructor with a positive duration; it selects straight-line
        /// motion instead of Mathf.MoveTowards on x.
        /// </summary>
        readonly bool likeVector;

        public bool unscaledTime = false;
        public Action complete;
        public Action<float> changeFloat;
        public Action<Vector3> changeVector;

        public DoSmoothInstruction (float current, float target, float duration, Action<float> onChange)
        {
            this.target = new Vector3(target, 0, 0);
            changeFloat = onChange;

            // With a zero or negative duration, current starts at target and multiplier stays 0,
            // so the first MoveNext reports the target, runs complete and ends.
            if (duration > 0)
            {
                this.current = new Vector3(current, 0, 0);
                multiplier = Utils.CalcMultiplier(current, target, duration);
            }
            else
            {
                this.current = this.target;
            }
        }

        public DoSmoothInstruction (Vector3 current, Vector3 target, float duration, Action<Vector3> onChange)
        {
            this.target = target;
            changeVector = onChange;

            if (duration > 0)
            {
                this.current = current;
                multiplier = Utils.CalcMultiplier(current, target, duration);
                likeVector = true;
            }
            else
            {
                this.current = target;
            }
        }

        /// <summary>
        /// Appends rather than replaces, so several completion actions can be chained.
        /// </summary>
        public DoSmoothInstruction OnComplete (Action complete)
        {
            if (this.complete == null)
                this.complete = complete;
            else
                this.complete += complete;

            return this;
        }

        public DoSmoothInstruction SetUnscaleTime (bool unscale = true)
        {
            unscaledTime = unscale;
            return this;
        }

        /// <summary>
        /// Swaps the endpoints so the value animates back from the target to the start; multiplier
        /// is kept as already computed.
        /// </summary>
        public DoSmoothInstruction From ()
        {
            var temp = current;
            current = target;
            target = temp;

            return this;
        }

        #region Yield Instruction

        object IEnumerator.Current
        {
            get
            {
                // Yielding null makes Unity resume the coroutine on the next frame.
                return null;
            }
        }

        bool IEnumerator.MoveNext ()
        {
            if (multiplier != 0)
            {
                float s = (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * multiplier;

                if (likeVector)
                {
                    Vector3 dif = target - current;
                    float dist = dif.magnitude;

                    // Snaps to the target once the remaining distance fits in this step, so the
                    // equality test below is reached exactly. Example: with a step of 0.1 and 0.05
                    // left, current becomes target instead of overshooting.
                    if (dist <= s || dist < float.Epsilon)
                        current = target;
                    else
                        current += dif / dist * s;
                }
                else
                {
                    current.x = Mathf.MoveTowards(current.x, target.x, s);
                }
            }

            if (changeFloat != null)
                changeFloat(current.x);

            if (changeVector != null)
                changeVector(current);

            if (current == target)
            {
                if (complete != null)
                    complete();
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Does nothing, so a finished instance stays at its target and cannot be replayed.
        /// </summary>
        void IEnumerator.Reset () { }

        #endregion
    }
}
