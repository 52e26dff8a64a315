// Stand-in for DOTween (DG.Tweening): tweens, sequences, eases and the shortcuts the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad, OutBack, OutBounce }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, LocalAxisAdd }

    public abstract class Tween {
        internal object target;
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative, started, complete, alive = true;
        internal TweenCallback onComplete;

        protected Tween() => DOTween.Add(this);

        // Time played after the delay, across all loops; setting it jumps the tween there.
        public float fullPosition {
            get => Math.Min(Math.Max(0f, elapsed - delay), FullDuration);
            set => Goto(delay + value);
        }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        // Length inside a sequence (infinite loops are played once there).
        internal float Span => delay + duration * Math.Max(loops, 1);

        // Moves the tween to a time counted from its creation (delay included) and applies the value.
        internal void Goto(float time) {
            elapsed = time;
            if (DOTween.IsDead(target))
                return;
            float pos = time - delay;
            if (pos < 0f && !started)
                return;
            if (!started) {
                started = true;
                Startup();
            }
            pos = Math.Max(pos, 0f);
            bool done = duration <= 0f || (loops >= 0 && pos >= duration * loops);
            int loop = done ? Math.Max(loops, 1) - 1 : (int)(pos / duration);
            Apply(loop, done ? duration : pos - loop * duration);
            bool wasComplete = complete;
            complete = done;
            if (done && !wasComplete && onComplete != null)
                onComplete();
        }

        internal void DoKill(bool completeFirst) {
            if (!alive)
                return;
            if (completeFirst && !complete && loops >= 0)
                Goto(delay + FullDuration);
            alive = false;
            DOTween.Remove(this);
        }

        protected abstract void Startup();
        protected abstract void Apply(int loop, float position);
    }

    public abstract class Tweener : Tween { }

    // A tween of any value made of floats: float, Vector2, Vector3 or Color.
    internal sealed class TweenerCore<T> : Tweener {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly T endValue;
        private float[] start, end;
        internal bool snapping, angles;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
            => (this.target, this.getter, this.setter, this.endValue, this.duration) = (target, getter, setter, endValue, duration);

        protected override void Startup() {
            start = ToArray(getter());
            end = ToArray(endValue);
            for (int i = 0; i < end.Length; i++) {
                if (isRelative)
                    end[i] += start[i];
                else if (angles)
                    end[i] = start[i] + DeltaAngle(start[i], end[i]);
            }
        }

        protected override void Apply(int loop, float position) {
            float f = duration > 0f ? position / duration : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                f = 1f - f;
            float e = DOTween.Evaluate(ease, f);
            var v = new float[start.Length];
            for (int i = 0; i < v.Length; i++) {
                v[i] = start[i] + (end[i] - start[i]) * e;
                if (snapping)
                    v[i] = (float)Math.Round(v[i]);
            }
            setter(FromArray(v));
        }

        private static float DeltaAngle(float from, float to) {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        private static float[] ToArray(T value) {
            object o = value;
            if (o is float f) return new[] { f };
            if (o is Vector2 v2) return new[] { v2.x, v2.y };
            if (o is Vector3 v3) return new[] { v3.x, v3.y, v3.z };
            var c = (Color)o;
            return new[] { c.r, c.g, c.b, c.a };
        }

        private static T FromArray(float[] v) {
            object o;
            if (typeof(T) == typeof(float)) o = v[0];
            else if (typeof(T) == typeof(Vector2)) o = new Vector2(v[0], v[1]);
            else if (typeof(T) == typeof(Vector3)) o = new Vector3(v[0], v[1], v[2]);
            else o = new Color(v[0], v[1], v[2], v[3]);
            return (T)o;
        }
    }

    // Plays its tweens on one timeline; they are driven by the sequence, not on their own.
    public sealed class Sequence : Tween {
        private readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        internal void Add(float at, Tween tween) {
            DOTween.Remove(tween);
            if (tween.loops < 0)
                tween.loops = 1;
            items.Add(new KeyValuePair<float, Tween>(at, tween));
            duration = Math.Max(duration, at + tween.Span);
        }

        protected override void Startup() { }

        protected override void Apply(int loop, float position) {
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                position = duration - position;
            foreach (var item in items) {
                if (item.Value.alive)
                    item.Value.Goto(position - item.Key);
            }
        }

        internal void KillChildren() => items.ForEach(item => item.Value.alive = false);
    }

    public static class DOTween {
        private static readonly List<Tween> active = new List<Tween>();

        static DOTween() {
            Engine.FrameUpdate += Update;
            Engine.Resetting += Clear;
        }

        internal static void Add(Tween tween) => active.Add(tween);

        internal static void Remove(Tween tween) {
            active.Remove(tween);
            var sequence = tween as Sequence;
            if (sequence != null && !tween.alive)
                sequence.KillChildren();
        }

        internal static bool IsDead(object target) {
            var unityObject = target as UnityEngine.Object;
            return !ReferenceEquals(unityObject, null) && unityObject == null;
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => new TweenerCore<Color>(null, getter, setter, endValue, duration);

        public static Sequence Sequence() => new Sequence();

        // Kills the running tweens of that target (not the ones inside sequences); returns how many.
        public static int Kill(object target, bool complete = false) {
            int count = 0;
            foreach (var tween in active.ToArray()) {
                if (tween.alive && ReferenceEquals(tween.target, target)) {
                    tween.DoKill(complete);
                    count++;
                }
            }
            return count;
        }

        private static void Update() {
            float deltaTime = Time.deltaTime;
            foreach (var tween in active.ToArray()) {
                if (!tween.alive)
                    continue;
                if (IsDead(tween.target)) {
                    tween.DoKill(false);
                    continue;
                }
                tween.Goto(tween.elapsed + deltaTime);
                if (tween.complete)
                    tween.DoKill(false);
            }
        }

        private static void Clear() {
            foreach (var tween in active)
                tween.alive = false;
            active.Clear();
        }

        internal static float Evaluate(Ease ease, float t) {
            switch (ease) {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }

    // A yield instruction that coroutines run as a nested enumerator: it waits while the tween plays.
    internal sealed class WaitForTween : YieldInstruction, IEnumerator {
        private readonly Tween tween;

        internal WaitForTween(Tween tween) => this.tween = tween;

        public object Current => null;
        public bool MoveNext() => tween.alive && !tween.complete;
        public void Reset() { }
    }

    public static class TweenExtensions {
        public static void Kill(this Tween tween, bool complete = false) => tween.DoKill(complete);

        public static YieldInstruction WaitForCompletion(this Tween tween) => new WaitForTween(tween);
    }

    public static class TweenSettingsExtensions {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween { tween.onComplete = action; return tween; }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween { tween.delay = delay; return tween; }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween { tween.ease = ease; return tween; }

        public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
            tween.loops = loops == 0 ? 1 : loops;
            tween.loopType = loopType;
            return tween;
        }

        // The end value becomes start + value, the start being read when the tween starts.
        public static T SetRelative<T>(this T tween, bool isRelative = true) where T : Tween { tween.isRelative = isRelative; return tween; }

        public static Sequence Append(this Sequence sequence, Tween tween) {
            sequence.Add(sequence.duration, tween);
            return sequence;
        }

        public static Sequence AppendInterval(this Sequence sequence, float interval) {
            sequence.duration += interval;
            return sequence;
        }

        public static Sequence Insert(this Sequence sequence, float atPosition, Tween tween) {
            sequence.Add(atPosition, tween);
            return sequence;
        }
    }

    public static class ShortcutExtensions {
        private static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, bool snapping = false)
            => new TweenerCore<T>(target, getter, setter, endValue, duration) { snapping = snapping };

        private static Tweener Rotate(Transform t, bool local, Vector3 endValue, float duration, RotateMode mode) {
            // For LocalAxisAdd, DOTween turns about the object's own axes. Here the delta is added
            // to the euler angles, which gives a different result once more than one axis turns.
            var tween = local
                ? new TweenerCore<Vector3>(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration)
                : new TweenerCore<Vector3>(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration);
            // LocalAxisAdd adds the euler delta; Fast turns the short way to the absolute angles.
            tween.isRelative = mode == RotateMode.LocalAxisAdd;
            tween.angles = true;
            return tween;
        }

        public static int DOKill(this Component target, bool complete = false)
            => DOTween.Kill(target, complete);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Make(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Make(target, () => target.position.y,
                v => target.position = new Vector3(target.position.x, v, target.position.z), endValue, duration, snapping);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Make(target, () => target.localPosition.y,
                v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration, snapping);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, false, endValue, duration, mode);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, true, endValue, duration, mode);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => Make(target, () => target.localScale.y,
                v => target.localScale = new Vector3(target.localScale.x, v, target.localScale.z), endValue, duration);

        public static Tweener DOMove(this Rigidbody target, Vector3 endValue, float duration, bool snapping = false)
            => Make(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping);

        public static Tweener DOColor(this Image target, Color endValue, float duration)
            => Make(target, () => target.color, v => target.color = v, endValue, duration);
    }
}
