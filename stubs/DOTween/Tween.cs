// Stand-in for DOTween (DG.Tweening): tweens advance each frame after LateUpdate, from UnityEngine.Player.LateTick.
// Scaled time unless ignoreTimeScale; a tween starts from the value it finds on its first update; default ease OutQuad.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        internal float duration, elapsed;
        internal bool ignoreTimeScale, active = true, complete, started;
        internal TweenCallback onComplete;
        internal Ease ease = Ease.OutQuad;
        internal object target;

        protected Tween(float duration, bool ignoreTimeScale)
        {
            this.duration = duration;
            this.ignoreTimeScale = ignoreTimeScale;
            if (!hooked) { hooked = true; Player.LateTick += TickAll; }
            running.Add(this);
        }

        /// <summary>Reads the start value, on the first update (tween kinds override it).</summary>
        protected virtual void Begin() { }

        /// <summary>Sets the tweened values at progress 0..1, eased, and at the linear time fraction t (tween kinds override it).</summary>
        protected virtual void Apply(float progress, float t) { }

        static void TickAll()
        {
            foreach (var t in running.ToArray())
                if (t.active) t.Advance(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
            running.RemoveAll(t => !t.active);
        }

        /// <summary>Tweens whose target is a destroyed object stop silently, as in DOTween's safe mode.</summary>
        bool TargetGone => target is Object o && o == null;

        void Advance(float delta)
        {
            if (TargetGone) { active = false; return; }
            if (!started) { started = true; Begin(); }
            elapsed += delta;
            if (elapsed < duration) { float t = elapsed / duration; Apply(Easing.Evaluate(ease, t), t); return; }
            Finish();
        }

        internal void Finish()
        {
            if (!started) { started = true; Begin(); }
            if (!TargetGone) Apply(1, 1);
            complete = true;
            active = false;
            onComplete?.Invoke();
        }

        internal static IEnumerable<Tween> Running => running;
    }

    sealed class DelayedCallTween : Tween
    {
        public DelayedCallTween(float delay, TweenCallback callback, bool ignoreTimeScale) : base(delay, ignoreTimeScale) { onComplete = callback; }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) => new DelayedCallTween(delay, callback, ignoreTimeScale);
        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            new Tweener<float>(() => from, v => onVirtualUpdate(v), to, duration, Mathf.LerpUnclamped);
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsComplete(this Tween t) => t != null && t.complete;
        /// <summary>complete: jumps to the end, with OnComplete, before the tween stops.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.IsActive()) return;
            if (complete) t.Finish();
            t.active = false;
        }
        public static float Duration(this Tween t, bool includeLoops = true) => t.duration;
        /// <summary>A yield instruction that waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitWhile(() => t.IsActive());
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
