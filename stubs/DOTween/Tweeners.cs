// Stand-in for DOTween's tweeners, eases, settings and shortcut extensions (transforms, UI graphics, DOTween.To): only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InCubic, OutCubic, InBack, OutBack, OutBounce }
    public enum PathType { Linear }
    public enum PathMode { Ignore, Full3D }

    static class Easing
    {
        public static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
                case Ease.InQuad: return t * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1; return u * u * u + 1; }
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: { float u = t - 1; return u * u * ((s + 1) * u + s) + 1; }
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return -t * (t - 2); // OutQuad, DOTween's default
            }
        }
    }

    /// <summary>A value moved from where it is at the first update to an end value.</summary>
    public class Tweener<T> : Tween
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        T start;

        internal Tweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp) : base(duration, false)
        {
            this.getter = getter; this.setter = setter; this.end = end; this.lerp = lerp;
        }
        protected override void Begin() => start = getter();
        protected override void Apply(float progress, float t) => setter(lerp(start, end, progress));
    }

    /// <summary>Follows the waypoints at constant speed along their length, from where the target is at the first update.</summary>
    sealed class PathTweener : Tween
    {
        readonly Transform tf;
        readonly Vector3[] waypoints;
        Vector3[] points;
        float[] lengths;

        internal PathTweener(Transform tf, Vector3[] waypoints, float duration) : base(duration, false) { this.tf = tf; this.waypoints = waypoints; target = tf; }
        protected override void Begin()
        {
            points = new[] { tf.position }.Concat(waypoints).ToArray();
            lengths = new float[points.Length];
            for (int i = 1; i < points.Length; i++) lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
        }
        protected override void Apply(float progress, float t)
        {
            float d = lengths[lengths.Length - 1] * progress;
            int i = 1;
            while (i < points.Length - 1 && lengths[i] < d) i++;
            float seg = lengths[i] - lengths[i - 1];
            tf.position = seg <= 0 ? points[i] : Vector3.LerpUnclamped(points[i - 1], points[i], (d - lengths[i - 1]) / seg);
        }
    }

    /// <summary>Punch and shake: an offset around the start value that dies out and ends at the start.</summary>
    sealed class VibrateTweener : Tween
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly Vector3 strength;
        readonly int vibrato;
        readonly bool shake;
        Vector3 start;

        internal VibrateTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 strength, float duration, int vibrato, bool shake) : base(duration, false)
        {
            this.getter = getter; this.setter = setter; this.strength = strength; this.vibrato = Math.Max(1, vibrato); this.shake = shake;
            ease = Ease.Linear;
        }
        protected override void Begin() => start = getter();
        protected override void Apply(float progress, float t)
        {
            if (t >= 1) { setter(start); return; }
            float decay = 1 - t;
            Vector3 offset = shake
                ? Vector3.Scale(UnityEngine.Random.insideUnitSphere, strength) * decay
                : strength * (Mathf.Sin(t * vibrato * Mathf.PI) * decay);
            setter(start + offset);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        internal static T Target<T>(this T t, object target) where T : Tween { t.target = target; return t; }
    }

    public static class DOTween
    {
        public static Tweener<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new Tweener<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        public static Tweener<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            new Tweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped);
        /// <summary>Kills every tween of the target; complete: jumps to the end first.</summary>
        public static int Kill(object target, bool complete = false)
        {
            var found = Tween.Running.Where(t => t.active && ReferenceEquals(t.target, target)).ToList();
            foreach (var t in found) t.Kill(complete);
            return found.Count;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener<Vector3> Move(Transform t, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration) =>
            new Tweener<Vector3>(get, set, end, duration, Vector3.LerpUnclamped).Target(t);
        static Tweener<Quaternion> Turn(Transform t, DOGetter<Quaternion> get, DOSetter<Quaternion> set, Vector3 endEuler, float duration) =>
            new Tweener<Quaternion>(get, set, Quaternion.Euler(endEuler), duration, Quaternion.SlerpUnclamped).Target(t);

        /// <summary>
        /// snapping is ignored here and in the other shortcuts that take it; in DOTween it rounds
        /// the tweened values to whole numbers.
        /// </summary>
        public static Tweener<Vector3> DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Move(t, () => t.position, v => t.position = v, endValue, duration);
        public static Tweener<float> DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            new Tweener<float>(() => t.position.x, v => t.position = new Vector3(v, t.position.y, t.position.z), endValue, duration, Mathf.LerpUnclamped).Target(t);
        public static Tweener<float> DOMoveZ(this Transform t, float endValue, float duration, bool snapping = false) =>
            new Tweener<float>(() => t.position.z, v => t.position = new Vector3(t.position.x, t.position.y, v), endValue, duration, Mathf.LerpUnclamped).Target(t);
        public static Tweener<float> DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            new Tweener<float>(() => t.localPosition.x, v => t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z), endValue, duration, Mathf.LerpUnclamped).Target(t);
        public static Tweener<float> DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            new Tweener<float>(() => t.localPosition.y, v => t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z), endValue, duration, Mathf.LerpUnclamped).Target(t);
        public static Tweener<float> DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false) =>
            new Tweener<float>(() => t.localPosition.z, v => t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, v), endValue, duration, Mathf.LerpUnclamped).Target(t);
        public static Tweener<Quaternion> DORotate(this Transform t, Vector3 endValue, float duration) =>
            Turn(t, () => t.rotation, q => t.rotation = q, endValue, duration);
        public static Tweener<Quaternion> DOLocalRotate(this Transform t, Vector3 endValue, float duration) =>
            Turn(t, () => t.localRotation, q => t.localRotation = q, endValue, duration);
        public static Tweener<Vector3> DOScale(this Transform t, Vector3 endValue, float duration) =>
            Move(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        public static Tweener<Vector3> DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        /// <summary>
        /// elasticity is ignored here, and the offset is a sine along the punch vector that shrinks
        /// linearly to zero; in DOTween elasticity sets how far the bounce goes back past the
        /// starting value.
        /// </summary>
        public static Tween DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) =>
            new VibrateTweener(() => t.localScale, v => t.localScale = v, punch, duration, vibrato, false).Target(t);
        /// <summary>
        /// randomness, snapping and fadeOut are ignored: every update takes a new random point in a
        /// sphere scaled by strength, and the shake always fades out, while DOTween with fadeOut
        /// false keeps its full strength to the end.
        /// </summary>
        public static Tween DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            new VibrateTweener(() => t.position, v => t.position = v, Vector3.one * strength, duration, vibrato, true).Target(t);
        /// <summary>
        /// pathType, pathMode, resolution and gizmoColor are ignored, and the target always moves
        /// along straight segments between the points; the PathType here has only Linear.
        /// </summary>
        public static Tween DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) =>
            new PathTweener(t, path, duration);
        public static Tweener<Vector2> DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            new Tweener<Vector2>(() => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped).Target(t);
        public static Tweener<float> DOFade(this Graphic g, float endValue, float duration) =>
            new Tweener<float>(() => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, endValue, duration, Mathf.LerpUnclamped).Target(g);
        /// <summary>Kills the tweens started on this component (or, for a Transform, on it).</summary>
        public static int DOKill(this Component c, bool complete = false) => DOTween.Kill(c, complete);
    }
}
