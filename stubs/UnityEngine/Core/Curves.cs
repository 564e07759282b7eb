// Stand-in for Unity's AnimationCurve (Hermite keys) and Gradient (colour and alpha keys).
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            // Unlike Unity, this setter sorts the keys by time and sets no smooth tangents; a
            // duplicate time is kept rather than refused.
            set { m_keys = value.OrderBy(k => k.time).ToArray(); }
        }

        public int length { get { return m_keys.Length; } }
        public Keyframe this[int index] { get { return m_keys[index]; } }

        /// <summary>
        /// Unlike Unity, which returns -1 and adds nothing when a key already sits at that time,
        /// this stub adds the duplicate and returns the index of the first key at that time.
        /// </summary>
        public int AddKey(float time, float value)
        {
            keys = m_keys.Concat(new[] { new Keyframe(time, value) }).ToArray();
            return Array.FindIndex(m_keys, k => k.time == time);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // Clamped outside the keys; cubic Hermite between them.
        public float Evaluate(float time)
        {
            if (m_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= m_keys[0].time)
            {
                return m_keys[0].value;
            }
            Keyframe last = m_keys[m_keys.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 1;
            while (m_keys[i].time < time)
            {
                i++;
            }
            Keyframe a = m_keys[i - 1], b = m_keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f)
            {
                return b.value;
            }
            float t = (time - a.time) / dt;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            // Unlike Unity, where this getter returns a copy, this gives the stored array itself,
            // so writing into it changes the gradient.
            get { return m_colorKeys; }
            set { m_colorKeys = value.OrderBy(k => k.time).ToArray(); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return m_alphaKeys; }
            set { m_alphaKeys = value.OrderBy(k => k.time).ToArray(); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// This stub always blends between keys; Unity's GradientMode.Fixed is not imitated.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Interpolate(m_colorKeys, k => k.time, time, (a, b, t) => Color.Lerp(a.color, b.color, t), Color.white);
            c.a = Interpolate(m_alphaKeys, k => k.time, time, (a, b, t) => Mathf.Lerp(a.alpha, b.alpha, t), 1f);
            return c;
        }

        private static R Interpolate<K, R>(K[] keys, Func<K, float> timeOf, float time, Func<K, K, float, R> lerp, R empty)
        {
            if (keys.Length == 0)
            {
                return empty;
            }
            if (time <= timeOf(keys[0]))
            {
                return lerp(keys[0], keys[0], 0f);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= timeOf(keys[i]))
                {
                    float span = timeOf(keys[i]) - timeOf(keys[i - 1]);
                    return lerp(keys[i - 1], keys[i], span > 0f ? (time - timeOf(keys[i - 1])) / span : 1f);
                }
            }
            return lerp(keys[keys.Length - 1], keys[keys.Length - 1], 0f);
        }
    }
}
