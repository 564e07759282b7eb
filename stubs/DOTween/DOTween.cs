// Stand-in for the DOTween tweening library (DG.Tweening): DOTween.To and the shortcut extensions the
// game calls. Tweens ease out (quadratic) from the value at their first frame; a hidden runner object
// steps them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Every tween is added by Start to one static list, which the single runner object walks each
    /// frame through a copy, so tweens may start or end during a step. A tween leaves the list once
    /// it reaches its end, is killed, its Unity target is destroyed or applying it throws, and
    /// EngineHost.OnReset empties the list.
    /// </summary>
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public class Tweener
    {
        private readonly UnityEngine.Object m_target;
        private readonly float m_duration;
        private readonly Func<Action<float>> m_begin;
        private Action<float> m_apply;
        private float m_elapsed;
        internal bool killed;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            m_target = target;
            m_duration = duration;
            m_begin = begin;
        }

        /// <summary>
        /// Kill takes no argument here, whereas DOTween's Kill(bool complete = false) can first
        /// jump the tween to its end value.
        /// </summary>
        public void Kill()
        {
            killed = true;
        }

        // Returns false once the tween is over.
        internal bool Step(float deltaTime)
        {
            if (killed || (!ReferenceEquals(m_target, null) && m_target == null))
            {
                return false;
            }
            try
            {
                if (m_apply == null)
                {
                    m_apply = m_begin();
                }
                m_elapsed += deltaTime;
                float t = m_duration <= 0f ? 1f : Math.Min(1f, m_elapsed / m_duration);
                m_apply(1f - (1f - t) * (1f - t));
                return t < 1f;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: tween killed after an error: " + e.Message);
                return false;
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tweener> s_tweens = new List<Tweener>();
        private static GameObject s_runner;

        static DOTween()
        {
            EngineHost.OnReset += () => s_tweens.Clear();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Start(null, duration, () =>
            {
                float from = getter();
                return t => setter(from + (endValue - from) * t);
            });
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            return Start(null, duration, () =>
            {
                long from = getter();
                return t => setter((long)Math.Round(from + (endValue - from) * (double)t));
            });
        }

        internal static Tweener Start(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            Tweener tweener = new Tweener(target, duration, begin);
            s_tweens.Add(tweener);
            if (s_runner == null)
            {
                s_runner = new GameObject("DOTween");
                s_runner.AddComponent<DOTweenRunner>();
                UnityEngine.Object.DontDestroyOnLoad(s_runner);
            }
            return tweener;
        }

        internal static void Step(float deltaTime)
        {
            foreach (Tweener tweener in s_tweens.ToArray())
            {
                if (!tweener.Step(deltaTime))
                {
                    tweener.killed = true;
                    s_tweens.Remove(tweener);
                }
            }
        }
    }

    internal sealed class DOTweenRunner : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Step(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Color from = target.color;
                return t => target.color = Color.LerpUnclamped(from, endValue, t);
            });
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Color from = target.color;
                return t => target.color = Color.LerpUnclamped(from, endValue, t);
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                float from = target.alpha;
                return t => target.alpha = from + (endValue - from) * t;
            });
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Vector2 from = target.sizeDelta;
                return t => target.sizeDelta = Vector2.LerpUnclamped(from, endValue, t);
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Start(target, duration, () =>
            {
                Vector2 from = target.anchoredPosition;
                return t => target.anchoredPosition = Vector2.LerpUnclamped(from, endValue, t);
            });
        }
    }
}
