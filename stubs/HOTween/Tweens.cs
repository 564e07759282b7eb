// Stand-in for HOTween's Tweener and Sequence: a tweener moves named members of one target from their
// value at start (after the delay) to the end value; a sequence plays tweeners on its own timeline.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public abstract class ABSTweenComponent
    {
        internal bool killed;
        internal Sequence owner;

        public bool isPaused { get; protected set; }
        public bool isComplete { get; protected set; }
        public abstract float duration { get; }

        public void Play()
        {
            if (killed || isComplete)
            {
                return;
            }
            isPaused = false;
            if (owner == null)
            {
                HOTween.Add(this);
            }
        }

        public void Pause()
        {
            isPaused = true;
        }

        public void Kill()
        {
            killed = true;
            HOTween.Remove(this);
        }

        internal abstract void Step(float deltaTime);
        internal abstract bool HasTarget(object target);
        internal abstract int KillTarget(object target);
    }

    public class Tweener : ABSTweenComponent
    {
        private readonly object m_target;
        private readonly float m_duration;
        private readonly float m_delay;
        private readonly EaseType m_ease;
        private readonly List<PropTween> m_props;
        private readonly TweenDelegate.TweenCallback m_onStart;
        private readonly TweenDelegate.TweenCallback m_onComplete;
        private float m_position;
        private bool m_started;
        private bool m_completeFired;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            m_target = target;
            m_duration = duration;
            m_delay = parms.delay;
            m_ease = parms.ease;
            m_props = new List<PropTween>(parms.props);
            m_onStart = parms.onStart;
            m_onComplete = parms.onComplete;
        }

        public object target
        {
            get { return m_target; }
        }

        public override float duration
        {
            get { return m_duration; }
        }

        internal float fullDuration
        {
            get { return m_delay + m_duration; }
        }

        internal override void Step(float deltaTime)
        {
            if (isPaused || isComplete || killed)
            {
                return;
            }
            GoTo(m_position + deltaTime);
            if (m_completeFired && !killed)
            {
                isComplete = true;
                HOTween.Remove(this);
            }
        }

        // Moves to a time counted from creation, delay included: starts, applies and completes.
        internal void GoTo(float time)
        {
            if (killed)
            {
                return;
            }
            if (m_target is UnityEngine.Object unityObject && unityObject == null)
            {
                Kill();
                return;
            }
            m_position = time;
            if (time < m_delay)
            {
                return;
            }
            if (!m_started)
            {
                m_started = true;
                foreach (PropTween prop in m_props)
                {
                    prop.Capture(m_target);
                }
                if (m_onStart != null)
                {
                    m_onStart();
                }
                if (killed)
                {
                    return;
                }
            }
            float fraction = m_duration <= 0f ? 1f : Math.Min(1f, (time - m_delay) / m_duration);
            float eased = Easing.Evaluate(m_ease, fraction);
            foreach (PropTween prop in m_props)
            {
                prop.Apply(m_target, eased);
            }
            if (fraction >= 1f && !m_completeFired)
            {
                m_completeFired = true;
                if (m_onComplete != null)
                {
                    m_onComplete();
                }
            }
        }

        internal void Rewind()
        {
            m_position = 0f;
            m_completeFired = false;
        }

        internal override bool HasTarget(object target)
        {
            return !killed && ReferenceEquals(m_target, target);
        }

        internal override int KillTarget(object target)
        {
            if (!HasTarget(target))
            {
                return 0;
            }
            Kill();
            return 1;
        }
    }

    public class Sequence : ABSTweenComponent
    {
        private readonly List<KeyValuePair<float, Tweener>> m_items = new List<KeyValuePair<float, Tweener>>();
        private float m_duration;
        private float m_position;
        private int m_loopsDone;

        public Sequence()
        {
            isPaused = true;
            loops = 1;
        }

        // Number of plays; a negative value loops forever.
        public int loops { get; set; }

        public override float duration
        {
            get { return m_duration; }
        }

        public float Append(Tweener tweener)
        {
            return Insert(m_duration, tweener);
        }

        public float AppendInterval(float seconds)
        {
            m_duration += seconds;
            return m_duration;
        }

        public float Insert(float time, Tweener tweener)
        {
            HOTween.Remove(tweener);
            tweener.owner = this;
            m_items.Add(new KeyValuePair<float, Tweener>(time, tweener));
            m_duration = Math.Max(m_duration, time + tweener.fullDuration);
            return m_duration;
        }

        internal override void Step(float deltaTime)
        {
            if (isPaused || isComplete || killed)
            {
                return;
            }
            m_position += deltaTime;
            while (true)
            {
                float local = Math.Min(m_position, m_duration);
                foreach (KeyValuePair<float, Tweener> item in m_items.ToArray())
                {
                    if (local >= item.Key)
                    {
                        item.Value.GoTo(local - item.Key);
                    }
                    if (killed)
                    {
                        return;
                    }
                }
                if (m_position < m_duration)
                {
                    return;
                }
                m_loopsDone++;
                if ((loops >= 0 && m_loopsDone >= Math.Max(1, loops)) || m_duration <= 0f)
                {
                    isComplete = true;
                    HOTween.Remove(this);
                    return;
                }
                // Each new loop restarts from the beginning, whereas HOTween can also play loops
                // back and forth with LoopType.Yoyo, which this stub does not support.
                m_position -= m_duration;
                foreach (KeyValuePair<float, Tweener> item in m_items)
                {
                    item.Value.Rewind();
                }
            }
        }

        internal override bool HasTarget(object target)
        {
            foreach (KeyValuePair<float, Tweener> item in m_items)
            {
                if (item.Value.HasTarget(target))
                {
                    return true;
                }
            }
            return false;
        }

        internal override int KillTarget(object target)
        {
            int count = 0;
            foreach (KeyValuePair<float, Tweener> item in m_items)
            {
                count += item.Value.KillTarget(target);
            }
            return count;
        }
    }

    // One tweened member: found by name (property or field, any visibility, base types included).
    internal sealed class PropTween
    {
        private readonly string m_name;
        private readonly object m_endValue;
        private readonly bool m_relative;
        private PropertyInfo m_property;
        private FieldInfo m_field;
        private object m_from;
        private object m_to;

        internal PropTween(string name, object endValue, bool relative)
        {
            m_name = name;
            m_endValue = endValue;
            m_relative = relative;
        }

        internal void Capture(object target)
        {
            m_property = null;
            m_field = null;
            m_to = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = target.GetType(); type != null && m_property == null && m_field == null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(m_name, flags);
                if (property != null && property.CanRead && property.CanWrite)
                {
                    m_property = property;
                }
                else
                {
                    m_field = type.GetField(m_name, flags);
                }
            }
            if (m_property == null && m_field == null)
            {
                Debug.LogWarning("HOTween: " + target.GetType().Name + " has no property or field '" + m_name + "'");
                return;
            }
            Type valueType = m_property != null ? m_property.PropertyType : m_field.FieldType;
            m_from = m_property != null ? m_property.GetValue(target) : m_field.GetValue(target);
            object end = ConvertTo(m_endValue, valueType);
            if (end == null || m_from == null && valueType != typeof(string))
            {
                Debug.LogWarning("HOTween: cannot tween '" + m_name + "' of type " + valueType.Name);
                return;
            }
            m_to = m_relative ? Add(m_from, end) : end;
        }

        internal void Apply(object target, float t)
        {
            if (m_to == null)
            {
                return;
            }
            object value = Interpolate(m_from, m_to, t);
            if (m_property != null)
            {
                m_property.SetValue(target, value);
            }
            else
            {
                m_field.SetValue(target, value);
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (value is Vector3 v3 && type == typeof(Vector2))
            {
                return (Vector2)v3;
            }
            if (value is Vector2 v2 && type == typeof(Vector3))
            {
                return (Vector3)v2;
            }
            if (value is IConvertible && (type == typeof(float) || type == typeof(double) || type == typeof(int) || type == typeof(long)))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return null;
        }

        private static object Add(object a, object b)
        {
            switch (a)
            {
                case float f: return f + (float)b;
                case double d: return d + (double)b;
                case int i: return i + (int)b;
                case long l: return l + (long)b;
                case Vector2 v2: return v2 + (Vector2)b;
                case Vector3 v3: return v3 + (Vector3)b;
                case Color c: return c + (Color)b;
                case string s: return s + (string)b;
                default: return b;
            }
        }

        private static object Interpolate(object from, object to, float t)
        {
            switch (to)
            {
                case float f: return (float)from + (f - (float)from) * t;
                case double d: return (double)from + (d - (double)from) * t;
                case int i: return (int)Math.Round((int)from + (i - (int)from) * (double)t);
                case long l: return (long)Math.Round((long)from + (l - (long)from) * (double)t);
                case Vector2 v2: return Vector2.LerpUnclamped((Vector2)from, v2, t);
                case Vector3 v3: return Vector3.LerpUnclamped((Vector3)from, v3, t);
                case Color c: return Color.LerpUnclamped((Color)from, c, t);
                case string s:
                    // Types the end text over the start text, one character at a time.
                    string start = (string)from ?? string.Empty;
                    int shown = (int)Math.Round(s.Length * Math.Min(1f, Math.Max(0f, t)));
                    return s.Substring(0, shown) + (start.Length > shown ? start.Substring(shown) : string.Empty);
                // A type with no case above, such as Quaternion, Rect or Vector4, keeps its start
                // value and then jumps to the end value when the tween ends, whereas HOTween has
                // plugins that tween these types smoothly.
                default:
                    return t >= 1f ? to : from;
            }
        }
    }
}
