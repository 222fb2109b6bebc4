// Stand-in of DOTween (DG.Tweening): tweens, sequences and the DO* shortcut extensions the app calls.
// Tweens run on the engine's frame loop through a hidden DontDestroyOnLoad object; they move values to their end
// over the duration (eased), honour delays and loops (-1 = until killed), and call OnUpdate/OnComplete; Kill stops, Complete jumps to the end.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, delayLeft, elapsed;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = DOTween.defaultEase;
        internal bool isPlaying = true, active = true, started, isSequenced, completedOnce;
        internal TweenCallback onComplete, onUpdate;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * Math.Max(1, loops);

        internal abstract void Startup();
        internal abstract void Apply(float easedFraction);

        public bool IsActive() => active;

        public void Play() { if (active) isPlaying = true; }

        public void Complete()
        {
            if (!active || completedOnce) return;
            EnsureStarted();
            Apply(EaseFn(loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0 ? 0 : 1));
            Finish();
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { Complete(); if (!active) return; }
            active = false;
        }

        void EnsureStarted()
        {
            if (started) return;
            started = true;
            Startup();
        }

        void Finish()
        {
            completedOnce = true;
            isPlaying = false;
            onComplete?.Invoke();
            if (!isSequenced) Kill();
        }

        internal bool TargetDestroyed() => target is UnityEngine.Object o && o == null;

        // Called by the runner (or by a parent sequence with the time since this tween was placed).
        internal void Step(float dt)
        {
            if (!active || !isPlaying || completedOnce) return;
            if (TargetDestroyed()) { Kill(); return; }
            if (delayLeft > 0)
            {
                delayLeft -= dt;
                if (delayLeft > 0) return;
                dt = -delayLeft; delayLeft = 0;
            }
            EnsureStarted();
            elapsed += dt;
            Evaluate();
        }

        // Evaluates the tween at an absolute time (delay included) inside a sequence.
        internal void GotoFromSequence(float time)
        {
            if (!active) return;
            float t = time - delay;
            if (t < 0) return;
            EnsureStarted();
            if (completedOnce && t < elapsed) completedOnce = false;
            if (completedOnce) return;
            elapsed = t;
            Evaluate();
        }

        void Evaluate()
        {
            if (duration <= 0)
            {
                Apply(EaseFn(1));
                onUpdate?.Invoke();
                if (loops >= 0) Finish();
                return;
            }
            int loop = (int)Math.Floor(elapsed / duration);
            if (loops >= 0 && loop >= Math.Max(1, loops))
            {
                Apply(EaseFn(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1));
                onUpdate?.Invoke();
                Finish();
                return;
            }
            float frac = (elapsed - loop * duration) / duration;
            // Incremental is handled like Restart here, so each loop starts over from the first
            // start value. DOTween's Incremental adds the whole change again on each loop, so a
            // move of +1 run for three loops ends at +3.
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) frac = 1 - frac;
            Apply(EaseFn(frac));
            onUpdate?.Invoke();
        }

        internal float EaseFn(float t) => DOTween.Evaluate(ease, Mathf.Clamp01(t));
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;
        internal Action<object> setFrom;
        internal override void Startup() => startup?.Invoke();
        internal override void Apply(float f) => apply?.Invoke(f);

        public Tweener From(Vector3 fromValue) { setFrom?.Invoke(fromValue); return this; }

        internal static Tweener Create<T>(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            var tw = new Tweener { target = target, duration = duration };
            T start = default;
            bool fromSet = false;
            tw.startup = () => { if (!fromSet) start = getter(); };
            tw.apply = f => setter(lerp(start, end, f));
            tw.setFrom = v =>
            {
                start = Convert<T>(v, getter);
                fromSet = true;
                setter(start);
            };
            DOTween.Add(tw);
            return tw;
        }

        static T Convert<T>(object v, Func<T> current)
        {
            if (v is T t) return t;
            if (typeof(T) == typeof(Vector2) && v is Vector3 v3) return (T)(object)new Vector2(v3.x, v3.y);
            return current();
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();

        public Sequence() { ease = Ease.Linear; }
        internal override void Startup() { }

        internal override void Apply(float f)
        {
            float t = f * duration;
            foreach (var (at, tween) in items.ToArray())
                if (t >= at) tween.GotoFromSequence(Math.Min(t - at, tween.FullDuration));
        }

        Sequence Place(float at, Tween t)
        {
            if (t == null) return this;
            t.isSequenced = true;
            t.isPlaying = true;
            DOTween.Remove(t);
            items.Add((at, t));
            duration = Math.Max(duration, at + (float.IsInfinity(t.FullDuration) ? t.duration : t.FullDuration));
            return this;
        }

        public Sequence Append(Tween t) => Place(duration, t);
    }

    public static class DOTween
    {
        public static Ease defaultEase = Ease.OutQuad;
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        /// <summary>
        /// Both capacities are ignored here, so the tween list simply grows; DOTween uses them to
        /// size its pools of tweeners and sequences.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        /// <summary>
        /// Only tweens whose target is this exact object are killed. DOTween also matches a tween's
        /// id, and this stub has no way to set one.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false) => targetOrId == null ? 0 : ForTarget(targetOrId, t => t.Kill(complete));
        /// <summary>
        /// withCallbacks is ignored here, unlike DOTween, where it decides whether the internal
        /// callbacks of a sequence fire when the sequence is completed.
        /// </summary>
        public static int Complete(object targetOrId, bool withCallbacks = false) => targetOrId == null ? 0 : ForTarget(targetOrId, t => t.Complete());

        internal static int ForTarget(object target, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { action(t); n++; }
            return n;
        }

        internal static void Add(Tween t) { EnsureRunner(); tweens.Add(t); }
        internal static void Remove(Tween t) => tweens.Remove(t);

        static void EnsureRunner()
        {
            if (runner != null) return;
            var go = new GameObject("[DOTween]");
            runner = go.AddComponent<DOTweenComponent>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        // One frame of every running tween (called by the hidden runner).
        internal static void Update(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
                if (t.active)
                {
                    // Safe mode, as DOTween's: a tween that throws (its target gone) is killed and the others go on.
                    try { t.Step(deltaTime); }
                    catch (Exception e) { Debug.LogWarning("DOTween safe mode: a tween was killed: " + e.Message); t.Kill(); }
                }
            tweens.RemoveAll(t => !t.active);
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - Mathf.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
                case Ease.InQuart: return Mathf.Pow(t, 4);
                case Ease.OutQuart: return 1 - Mathf.Pow(1 - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8 * Mathf.Pow(t, 4) : 1 - Mathf.Pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return Mathf.Pow(t, 5);
                case Ease.OutQuint: return 1 - Mathf.Pow(1 - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16 * Mathf.Pow(t, 5) : 1 - Mathf.Pow(-2 * t + 2, 5) / 2;
                case Ease.InExpo: return t <= 0 ? 0 : Mathf.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
                case Ease.InCirc: return 1 - Mathf.Sqrt(1 - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InBack: return (s + 1) * t * t * t - s * t * t;
                case Ease.OutBack: return 1 + (s + 1) * Mathf.Pow(t - 1, 3) + s * Mathf.Pow(t - 1, 2);
                // Every ease without a case of its own falls back to InOutQuad here, including the
                // elastic, bounce and flash eases, InOutExpo, InOutCirc and InOutBack. For
                // example, InOutBounce at t = 0.25 gives 2 × 0.25² = 0.125. DOTween gives each of
                // these eases its own curve, with overshoot for elastic and bounces for bounce.
                default: return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
            }
        }
    }

    // Hidden object that steps the tweens every frame.
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update() => DOTween.Update(Time.deltaTime);
    }

    static class Lerp
    {
        public static float F(float a, float b, float f) => a + (b - a) * f;
        public static Vector2 V2(Vector2 a, Vector2 b, float f) => new Vector2(F(a.x, b.x, f), F(a.y, b.y, f));
        public static Vector3 V3(Vector3 a, Vector3 b, float f) => new Vector3(F(a.x, b.x, f), F(a.y, b.y, f), F(a.z, b.z, f));
        public static Color C(Color a, Color b, float f) => new Color(F(a.r, b.r, f), F(a.g, b.g, f), F(a.b, b.b, f), F(a.a, b.a, f));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) { t.delay = delay; t.delayLeft = delay; } return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { if (t != null) { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; } return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d) => Tweener.Create(target, get, set, end, d, Lerp.V3);
        static Tweener V2(object target, Func<Vector2> get, Action<Vector2> set, Vector2 end, float d) => Tweener.Create(target, get, set, end, d, Lerp.V2);
        static Tweener F(object target, Func<float> get, Action<float> set, float end, float d) => Tweener.Create(target, get, set, end, d, Lerp.F);
        static Tweener C(object target, Func<Color> get, Action<Color> set, Color end, float d) => Tweener.Create(target, get, set, end, d, Lerp.C);

        // Transform
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) => V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform target, float endValue, float duration) => DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleY(this Transform target, float endValue, float duration) => F(target, () => target.localScale.y, v => { var s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration);
        /// <summary>
        /// snapping is ignored here and in every other shortcut that takes it. When it is true,
        /// DOTween rounds each tweened value to a whole number.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) => V3(target, () => target.position, v => target.position = v, endValue, duration);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) => F(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) => V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) => V3(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);

        /// <summary>
        /// elasticity is ignored, and the punch is a sine that fades linearly back to the start
        /// value, with vibrato setting how often it swings. In DOTween, elasticity decides how far
        /// the punch swings past the start in the opposite direction.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var tw = Tweener.Create(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration, (Vector3 start, Vector3 _, float f) =>
                f >= 1 ? start : start + punch * (Mathf.Sin(f * Mathf.PI * Math.Max(1, vibrato) / 2f) * (1 - f)));
            tw.ease = Ease.Linear;
            return tw;
        }

        // RectTransform
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) => V2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) => V2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) => F(target, () => target.anchoredPosition.x, v => { var p = target.anchoredPosition; p.x = v; target.anchoredPosition = p; }, endValue, duration);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) => F(target, () => target.anchoredPosition.y, v => { var p = target.anchoredPosition; p.y = v; target.anchoredPosition = p; }, endValue, duration);

        // UI
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) => F(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        public static Tweener DOFade(this Graphic target, float endValue, float duration) => F(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration);
        public static Tweener DOColor(this Graphic target, Color endValue, float duration) => C(target, () => target.color, v => target.color = v, endValue, duration);
        public static Tweener DOFillAmount(this Image target, float endValue, float duration) => F(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration);

        // By target
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.Complete(target, withCallbacks);
    }
}
