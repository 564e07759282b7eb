// Stand-in for HOTween's TweenParms and EaseType: the settings of one tween, chained.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    /// <summary>
    /// HOTween also has Elastic, Back and Bounce eases, which this stub lacks.
    /// </summary>
    public enum EaseType
    {
        Linear,
        EaseInSine, EaseOutSine, EaseInOutSine,
        EaseInQuad, EaseOutQuad, EaseInOutQuad,
        EaseInCubic, EaseOutCubic, EaseInOutCubic,
        EaseInQuart, EaseOutQuart, EaseInOutQuart,
        EaseInQuint, EaseOutQuint, EaseInOutQuint,
        EaseInExpo, EaseOutExpo, EaseInOutExpo,
        EaseInCirc, EaseOutCirc, EaseInOutCirc
    }

    /// <summary>
    /// Only properties, ease, delay and start and complete callbacks can be set here, while
    /// HOTween's TweenParms also offers options such as Loops and OnUpdate.
    /// </summary>
    public class TweenParms
    {
        internal readonly List<PropTween> props = new List<PropTween>();
        internal EaseType ease = HOTween.DefaultEase;
        internal float delay;
        internal TweenDelegate.TweenCallback onStart;
        internal TweenDelegate.TweenCallback onComplete;

        public TweenParms Prop(string propertyName, object endValue)
        {
            return Prop(propertyName, endValue, false);
        }

        public TweenParms Prop(string propertyName, object endValue, bool isRelative)
        {
            props.Add(new PropTween(propertyName, endValue, isRelative));
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            ease = easeType;
            return this;
        }

        public TweenParms Delay(float seconds)
        {
            delay = seconds;
            return this;
        }

        public TweenParms OnStart(TweenDelegate.TweenCallback callback)
        {
            onStart = callback;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
        {
            onComplete = callback;
            return this;
        }
    }

    internal static class Easing
    {
        // Enum layout: Linear, then (In, Out, InOut) per family in the order of In() below.
        internal static float Evaluate(EaseType ease, float t)
        {
            int index = (int)ease - 1;
            if (index < 0)
            {
                return t;
            }
            int family = index / 3;
            switch (index % 3)
            {
                case 0:
                    return In(family, t);
                case 1:
                    return 1f - In(family, 1f - t);
                default:
                    return t < 0.5f ? In(family, 2f * t) * 0.5f : 1f - In(family, 2f - 2f * t) * 0.5f;
            }
        }

        private static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - (float)System.Math.Cos(t * System.Math.PI * 0.5);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : (float)System.Math.Pow(2.0, 10.0 * (t - 1.0));
                case 6: return 1f - (float)System.Math.Sqrt(System.Math.Max(0.0, 1.0 - t * t));
                default: return t;
            }
        }
    }
}
