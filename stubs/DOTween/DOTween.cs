// Stand-in for DOTween (DG.Tweening): a small tween engine run on the frame loop (StandIn.Frames.Tick).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, InBack, InOutCubic, InQuint, OutBack, OutBounce, OutCubic, OutElastic, OutQuad, OutQuart, OutQuint }
    public enum LoopType { Yoyo, Incremental }
    public enum RotateMode { Fast }
    public enum ScrambleMode { All, Numerals }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool unscaled, started, done, inSequence, fresh = true;
        internal TweenCallback call, onComplete;

        internal float Span => delay + duration * Math.Max(loops, 1);

        // Moves the tween to time t (delay included); returns true once it has finished.
        internal bool Goto(float t)
        {
            if (done) return true;
            elapsed = t;
            if (t < delay) return false;
            if (!started) { started = true; Begin(); }
            float d = t - delay;
            int loop = duration > 0 ? (int)(d / duration) : 0;
            if (duration <= 0 || (loops >= 0 && loop >= loops)) { Render(Math.Max(loops, 1) - 1, 1f, true); Finish(); return true; }
            Render(loop, d / duration - loop, false);
            return false;
        }

        internal void Finish()
        {
            done = true;
            call?.Invoke();
            onComplete?.Invoke();
        }

        internal virtual void Begin() { }
        internal abstract void Render(int loop, float p, bool end);
    }

    public class Tweener : Tween
    {
        internal Func<Action<float>> setup;   // captures the start value; returns the setter for a position (0 start, 1 end)
        Action<float> apply;

        internal override void Begin() { apply = setup?.Invoke(); }

        internal override void Render(int loop, float p, bool end)
        {
            if (apply == null || (target is UnityEngine.Object o && o == null)) return;
            float e = end ? 1f : Eases.Eval(ease, p);
            apply(loopType == LoopType.Incremental ? loop + e : (loop % 2 == 1 ? 1f - e : e));
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        internal float length, lastStart;

        public Sequence() { ease = Ease.Linear; }

        internal float Add(Tween t, float at)
        {
            DOTween.active.Remove(t);
            t.inSequence = true;
            items.Add(new KeyValuePair<float, Tween>(at, t));
            lastStart = at;
            length = Math.Max(length, at + t.Span);
            duration = length;
            return at;
        }

        internal override void Render(int loop, float p, bool end)
        {
            float t = end ? float.MaxValue : p * duration;
            foreach (var item in items.ToArray())
                if (t >= item.Key) item.Value.Goto(end ? item.Value.Span + 1 : t - item.Key);
        }
    }

    public interface IDOTweenInit { IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity); }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        class Settings : IDOTweenInit { public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) => this; }

        /// <summary>
        /// SetCapacity ignores both counts and only hands back the same settings object, so Init
        /// changes nothing here; in DOTween, SetCapacity sets how many tweeners and sequences are
        /// preallocated.
        /// </summary>
        public static IDOTweenInit Init() => new Settings();
        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T t) where T : Tween
        {
            active.Add(t);
            StandIn.Frames.Tick -= Update;
            StandIn.Frames.Tick += Update;
            return t;
        }

        internal static Tweener To(object target, float duration, Func<Action<float>> setup)
            => Play(new Tweener { target = target, duration = Math.Max(0f, duration), setup = setup });

        static void Update()
        {
            foreach (var t in active.ToArray())
            {
                if (t.done || !active.Contains(t)) continue;
                if (t.target is UnityEngine.Object o && o == null) { active.Remove(t); continue; }
                if (t.fresh) { t.fresh = false; continue; }   // time counts from the frame after creation
                float dt = t.unscaled ? Unscaled : Time.deltaTime;
                if (t.Goto(t.elapsed + dt)) active.Remove(t);
            }
        }

        // Time.unscaledDeltaTime, until the engine stand-in has it.
        static float Unscaled => Time.timeScale > 0 ? Time.deltaTime / Time.timeScale : 0f;

        // Kills the tweens of a target; with complete they first jump to their end (not infinite loops).
        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in active.ToArray())
            {
                if (!ReferenceEquals(t.target, target)) continue;
                active.Remove(t);
                n++;
                if (complete && t.loops >= 0 && !t.done) t.Goto(t.Span + 1);
                t.done = true;
            }
            return n;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            // The delay runs on scaled time here, because the tween is never set to unscaled;
            // DOTween's DelayedCall ignores the time scale by default.
            var t = DOTween.To(null, delay, null);
            t.call = callback;
            return t;
        }
    }

    static class Eases
    {
        public static float Eval(Ease e, float t)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            float u = 1 - t;
            switch (e)
            {
                case Ease.InBack: return t * t * (2.70158f * t - 1.70158f);
                case Ease.OutBack: return 1 - u * u * (2.70158f * u - 1.70158f);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * u * u * u;
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuad: return 1 - u * u;
                case Ease.OutCubic: return 1 - u * u * u;
                case Ease.OutQuart: return 1 - u * u * u * u;
                case Ease.OutQuint: return 1 - u * u * u * u * u;
                case Ease.OutElastic: return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops < 0 ? -1 : Math.Max(loops, 1); t.loopType = loopType; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.Add(t, s.length); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Add(t, s.lastStart); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.Add(new Tweener { call = callback }, s.length); return s; }
    }

    public static class TweenExtensions
    {
        // Yielded in coroutines: an enumerator that keeps running until the tween has finished or was killed.
        sealed class Wait : YieldInstruction, IEnumerator
        {
            readonly Tween t;
            public Wait(Tween t) { this.t = t; }
            public object Current => null;
            public bool MoveNext() => !t.done && (t.inSequence || DOTween.active.Contains(t));
            public void Reset() { }
        }

        public static YieldInstruction WaitForCompletion(this Tween t) => new Wait(t);
    }

    public static class ShortcutExtensions
    {
        static float L(float a, float b, float p) => p == 1f ? b : p == 0f ? a : a + (b - a) * p;

        static Func<Action<float>> V3(Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) => () =>
        {
            Vector3 a = get(), b = end(a);
            return p => set(new Vector3(L(a.x, b.x, p), L(a.y, b.y, p), L(a.z, b.z, p)));
        };

        static Func<Action<float>> Col(Func<Color> get, Action<Color> set, Func<Color, Color> end) => () =>
        {
            Color a = get(), b = end(a);
            return p => set(new Color(L(a.r, b.r, p), L(a.g, b.g, p), L(a.b, b.b, p), L(a.a, b.a, p)));
        };

        // Changes only the alpha of the current colour.
        static Func<Action<float>> Alpha(Func<Color> get, Action<Color> set, float end) => () =>
        {
            float a = get().a;
            return p => { Color c = get(); c.a = L(a, end, p); set(c); };
        };

        // Shakes around the start value, fading out, and ends on it.
        static Func<Action<float>> Shake(Func<Vector3> get, Action<Vector3> set, float strength, int vibrato, bool fadeOut) => () =>
        {
            Vector3 a = get();
            return p =>
            {
                float k = p >= 1f || p <= 0f ? 0f : strength * (fadeOut ? 1 - p : 1) * (float)Math.Sin(p * Math.Max(vibrato, 1) * Math.PI);
                set(new Vector3(a.x + k, a.y + k * 0.5f, a.z));
            };
        };

        static Vector3 X(Vector3 v, float x) => new Vector3(x, v.y, v.z);
        static Vector3 Y(Vector3 v, float y) => new Vector3(v.x, y, v.z);

        /// <summary>
        /// The snapping argument is ignored here and in the other move shortcuts, so values are
        /// never rounded; in DOTween, snapping rounds each value to a whole number.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(target, duration, V3(() => target.position, v => target.position = v, a => endValue));
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, duration, V3(() => target.position, v => target.position = v, a => X(a, endValue)));
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, duration, V3(() => target.position, v => target.position = v, a => Y(a, endValue)));
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.To(target, duration, V3(() => target.localPosition, v => target.localPosition = v, a => endValue));
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, duration, V3(() => target.localPosition, v => target.localPosition = v, a => X(a, endValue)));
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, duration, V3(() => target.localPosition, v => target.localPosition = v, a => Y(a, endValue)));
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(target, duration, V3(() => target.localScale, v => target.localScale = v, a => endValue));
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => DOTween.To(target, duration, V3(() => target.localScale, v => target.localScale = v, a => Y(a, endValue)));
        /// <summary>
        /// The mode is ignored and the Euler angles are blended component by component, so 350 to
        /// 10 degrees turns back through 180; DOTween's RotateMode.Fast takes the shortest way
        /// round.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
            => DOTween.To(target, duration, V3(() => target.eulerAngles, v => target.eulerAngles = v, a => endValue));
        /// <summary>
        /// The randomness argument is ignored here and in DOShakePosition. The offset is a fixed
        /// sine added in full to x and half to y, with z untouched, where DOTween shakes in random
        /// directions.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut = true)
            => DOTween.To(target, duration, Shake(() => target.localScale, v => target.localScale = v, strength, vibrato, fadeOut));
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => DOTween.To(target, duration, Shake(() => target.localPosition, v => target.localPosition = v, strength, vibrato, fadeOut));
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static Tweener DOFade(this Material target, float endValue, float duration)
            => DOTween.To(target, duration, Alpha(() => target.color, c => target.color = c, endValue));
        public static Tweener DOColor(this Material target, Color endValue, float duration)
            => DOTween.To(target, duration, Col(() => target.color, c => target.color = c, a => endValue));
        // The engine's SpriteRenderer has no colour of its own: the fade only keeps its timing.
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) => DOTween.To(target, duration, null);
        public static Tweener DOFade(this UnityEngine.UI.Image target, float endValue, float duration)
            => DOTween.To(target, duration, Alpha(() => target.color, c => target.color = c, endValue));
        // Types the end text in over the duration (no scrambling) and ends exactly on it.
        public static Tweener DOText(this UnityEngine.UI.Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.All)
            => DOTween.To(target, duration, () => p =>
            {
                string s = endValue ?? "";
                target.text = p >= 1f ? s : s.Substring(0, Math.Clamp((int)(s.Length * p), 0, s.Length));
            });
    }
}
namespace DG.Tweening.Core { internal sealed class NamespaceAnchor { } }   // `using DG.Tweening.Core;` only
