// Stand-in of the DOTween library (DG.Tweening): DOFade, DOSizeDelta and DORotate move their value
// linearly with the frame loop's scaled time, and OnComplete runs on a later frame than the call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal bool started;
        internal TweenCallback onComplete;
        /// <summary>Takes the start value and returns what sets the value at a progress 0..1.</summary>
        internal Func<Action<float>> begin;
        internal Action<float> apply;
    }

    public sealed class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Start(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            var tween = new Tweener { target = target, duration = duration, begin = begin };
            TweenRunner.Add(tween);
            return tween;
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Start(target, duration, () =>
            {
                float from = target.alpha;
                return t => target.alpha = from + (endValue - from) * t;
            });

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Start(target, duration, () =>
            {
                float from = target.color.a;
                return t =>
                {
                    Color c = target.color;
                    c.a = from + (endValue - from) * t;
                    target.color = c;
                };
            });

        public static Tweener DOFade(this Image target, float endValue, float duration) => DOFade((Graphic)target, endValue, duration);
        public static Tweener DOFade(this Text target, float endValue, float duration) => DOFade((Graphic)target, endValue, duration);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            Start(target, duration, () =>
            {
                Vector2 from = target.sizeDelta;
                return t => target.sizeDelta = from + (endValue - from) * t;
            });

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            Start(target, duration, () =>
            {
                Vector3 from = target.localEulerAngles;
                return t => target.localEulerAngles = from + (endValue - from) * t;
            });
    }

    /// <summary>Runs the tweens once a frame, after coroutines (EngineLoop calls it).</summary>
    internal static class TweenRunner
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween tween) => tweens.Add(tween);

        /// <summary>Moves the tweens that existed when it was called; tweens made meanwhile (by an
        /// OnComplete) start on the next call. A tween whose target was destroyed is dropped.</summary>
        internal static void Tick()
        {
            int count = tweens.Count;
            var running = tweens.GetRange(0, count);
            foreach (Tween tween in running)
            {
                if (tween.target == null) { tweens.Remove(tween); continue; }
                if (!tween.started)
                {
                    tween.started = true;
                    tween.apply = tween.begin();
                }
                else tween.elapsed += Time.deltaTime;
                bool done = tween.elapsed >= tween.duration;
                tween.apply(done ? 1 : tween.elapsed / tween.duration);
                if (!done) continue;
                tweens.Remove(tween);
                if (tween.onComplete == null) continue;
                try { tween.onComplete(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Clear() => tweens.Clear();
    }
}
