// Stand-in for Unity's Animator and its clip data (AnimationClip, AnimationEvent, RuntimeAnimatorController):
// keeps the current state, its time and the parameters; nothing is animated, but a clip's events are sent
// to the Animator's GameObject when the state's time passes them, as Unity does.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> m_events = new List<AnimationEvent>();

        /// <summary>
        /// Settable here and one second by default; in Unity length is read-only and comes from the
        /// clip's curves.
        /// </summary>
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get { return m_events.ToArray(); } }

        public void AddEvent(AnimationEvent evt)
        {
            m_events.Add(evt);
        }
    }

    // In Unity an asset built in the editor; here the host builds it from clips named after the states.
    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController()
            : this(new AnimationClip[0])
        {
        }

        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            animationClips = clips;
        }

        public AnimationClip[] animationClips { get; private set; }
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;
        internal float m_time;
        internal float m_length;

        public float normalizedTime { get { return m_length > 0f ? m_time / m_length : 1f; } }
        public float length { get { return m_length; } }

        public bool IsName(string name)
        {
            return m_name == name;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        private readonly HashSet<string> m_triggers = new HashSet<string>();
        private string m_state = "";
        private float m_time;
        private bool m_fresh;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        private AnimationClip Clip(string state)
        {
            return runtimeAnimatorController?.animationClips?.FirstOrDefault(c => c != null && c.name == state);
        }

        // Like Unity: with no time given, playing the current state again does not restart it.
        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer)
        {
            Play(stateName, layer, float.NegativeInfinity);
        }

        /// <summary>
        /// The layer argument is ignored. Only one state is kept, whereas Unity keeps a state for
        /// each layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (stateName == m_state && float.IsNegativeInfinity(normalizedTime))
            {
                return;
            }
            AnimationClip clip = Clip(stateName);
            m_state = stateName;
            m_time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * (clip != null ? clip.length : 1f);
            m_fresh = true;
        }

        /// <summary>
        /// layerIndex is ignored, so every layer reports the single kept state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip clip = Clip(m_state);
            return new AnimatorStateInfo
            {
                m_name = m_state,
                m_time = m_time,
                m_length = clip != null ? clip.length : 0f
            };
        }

        /// <summary>
        /// Triggers and the other parameters are only stored. Unlike Unity, no controller
        /// transition reads them, so only Play changes the state.
        /// </summary>
        public void SetTrigger(string name) { m_triggers.Add(name); }
        public void ResetTrigger(string name) { m_triggers.Remove(name); }
        public void SetBool(string name, bool value) { m_params[name] = value; }
        public bool GetBool(string name) { return m_params.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { m_params[name] = value; }
        public int GetInteger(string name) { return m_params.TryGetValue(name, out object v) && v is int i ? i : 0; }
        public void SetFloat(string name, float value) { m_params[name] = value; }
        public float GetFloat(string name) { return m_params.TryGetValue(name, out object v) && v is float f ? f : 0f; }

        private void Update()
        {
            AnimationClip clip = Clip(m_state);
            if (clip == null)
            {
                return;
            }
            float from = m_time;
            bool fresh = m_fresh;
            m_fresh = false;
            m_time += Time.deltaTime * speed;
            string state = m_state;
            float to = clip.isLooping || clip.length <= 0f ? m_time : Mathf.Min(m_time, clip.length);
            if (!clip.isLooping && from >= clip.length && !fresh)
            {
                return;
            }
            foreach (AnimationEvent e in clip.events)
            {
                float t = e.time;
                bool due = clip.isLooping && clip.length > 0f
                    ? PassedLooping(from, to, t, clip.length, fresh)
                    : (fresh ? t >= from : t > from) && t <= to;
                if (due && m_state == state && gameObject.activeInHierarchy)
                {
                    gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (clip.isLooping && clip.length > 0f)
            {
                m_time %= clip.length;
            }
        }

        private static bool PassedLooping(float from, float to, float t, float length, bool fresh)
        {
            for (float k = Mathf.Floor(from / length) * length; k <= to; k += length)
            {
                float at = k + t;
                if ((fresh ? at >= from : at > from) && at <= to)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
