// Stand-in for the HOTween tweening library (Holoville.HOTween): tweens a property or field of any
// object, found by name, over the frame loop. A hidden runner object steps every tween each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
    public static class HOTween
    {
        internal const EaseType DefaultEase = EaseType.EaseOutQuad;

        private static readonly List<ABSTweenComponent> s_running = new List<ABSTweenComponent>();
        private static GameObject s_runner;

        static HOTween()
        {
            EngineHost.OnReset += () => s_running.Clear();
        }

        public static Tweener To(object target, float duration, string propertyName, object endValue)
        {
            return To(target, duration, new TweenParms().Prop(propertyName, endValue));
        }

        public static Tweener To(object target, float duration, string propertyName, object endValue,
            bool isRelative, EaseType easeType, float delay)
        {
            return To(target, duration,
                new TweenParms().Prop(propertyName, endValue, isRelative).Ease(easeType).Delay(delay));
        }

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            Tweener tweener = new Tweener(target, duration, parms);
            if (target == null)
            {
                Debug.LogWarning("HOTween: tween with a null target ignored");
                tweener.Kill();
                return tweener;
            }
            Add(tweener);
            return tweener;
        }

        public static int Kill(object target)
        {
            int count = 0;
            foreach (ABSTweenComponent tween in s_running.ToArray())
            {
                count += tween.KillTarget(target);
            }
            return count;
        }

        public static bool IsTweening(object target)
        {
            foreach (ABSTweenComponent tween in s_running)
            {
                if (!tween.isPaused && !tween.isComplete && !tween.killed && tween.HasTarget(target))
                {
                    return true;
                }
            }
            return false;
        }

        internal static void Add(ABSTweenComponent tween)
        {
            if (!s_running.Contains(tween))
            {
                s_running.Add(tween);
            }
            if (s_runner == null)
            {
                s_runner = new GameObject("HOTween");
                s_runner.AddComponent<HOTweenRunner>();
                Object.DontDestroyOnLoad(s_runner);
            }
        }

        internal static void Remove(ABSTweenComponent tween)
        {
            s_running.Remove(tween);
        }

        internal static void Step(float deltaTime)
        {
            foreach (ABSTweenComponent tween in s_running.ToArray())
            {
                if (!tween.killed)
                {
                    tween.Step(deltaTime);
                }
            }
        }
    }

    internal sealed class HOTweenRunner : MonoBehaviour
    {
        private void Update()
        {
            HOTween.Step(Time.deltaTime);
        }
    }
}
