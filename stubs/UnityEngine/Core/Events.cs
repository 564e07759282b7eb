// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        /// <summary>
        /// Always 0 in this stub, unlike Unity, which counts the listeners set in the Inspector;
        /// only listeners added at runtime exist here.
        /// </summary>
        public int GetPersistentEventCount()
        {
            return 0;
        }

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                m_listeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            int i = m_listeners.LastIndexOf(d);
            if (i >= 0)
            {
                m_listeners.RemoveAt(i);
            }
        }

        // A listener that throws is logged and the others still run.
        protected void InvokeAll(Action<Delegate> call)
        {
            foreach (Delegate d in m_listeners.ToArray())
            {
                try
                {
                    call(d);
                }
                catch (Exception e) when (!EngineHost.ThrowExceptions)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }
        public void Invoke() { InvokeAll(d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }
        public void Invoke(T0 arg0) { InvokeAll(d => ((UnityAction<T0>)d)(arg0)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
    }
}
