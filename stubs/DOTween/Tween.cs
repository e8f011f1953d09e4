// Stand-in for DOTween (DG.Tweening): tweens advance each frame after LateUpdate, from UnityEngine.Player.LateTick.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        static readonly List<Tween> running = new List<Tween>();
        static bool hooked;

        internal float duration, elapsed;
        internal bool ignoreTimeScale, active = true, complete;
        internal TweenCallback onComplete;

        protected Tween(float duration, bool ignoreTimeScale)
        {
            this.duration = duration;
            this.ignoreTimeScale = ignoreTimeScale;
            if (!hooked) { hooked = true; Player.LateTick += TickAll; }
            running.Add(this);
        }

        /// <summary>Sets the tweened values at progress 0..1 (tween kinds override it).</summary>
        protected virtual void Apply(float progress) { }

        static void TickAll()
        {
            foreach (var t in running.ToArray())
                if (t.active) t.Advance(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
            running.RemoveAll(t => !t.active);
        }

        void Advance(float delta)
        {
            elapsed += delta;
            if (elapsed < duration) { Apply(elapsed / duration); return; }
            Finish();
        }

        internal void Finish()
        {
            Apply(1);
            complete = true;
            active = false;
            onComplete?.Invoke();
        }
    }

    sealed class DelayedCallTween : Tween
    {
        public DelayedCallTween(float delay, TweenCallback callback, bool ignoreTimeScale) : base(delay, ignoreTimeScale) { onComplete = callback; }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) => new DelayedCallTween(delay, callback, ignoreTimeScale);
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsComplete(this Tween t) => t != null && t.complete;
        public static bool IsPlaying(this Tween t) => t.IsActive();
        /// <summary>complete: jumps to the end, with OnComplete, before the tween stops.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.IsActive()) return;
            if (complete) t.Finish();
            t.active = false;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
