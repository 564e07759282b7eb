// Stand-in for Unity's coroutine scheduler, yield instructions and MonoBehaviour.Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;

        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_progress; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Routine, Async }

        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Wait m_wait;
        internal double m_until;
        internal int m_yieldFrame;
        internal long m_yieldFixed;
        internal Coroutine m_waitFor;
        internal AsyncOperation m_async;

        internal Coroutine()
        {
        }

        internal bool Ready(Wait phase)
        {
            switch (m_wait)
            {
                case Wait.EndOfFrame:
                    return phase == Wait.EndOfFrame;
                case Wait.Fixed:
                    return phase == Wait.Fixed && Time.s_fixedSteps > m_yieldFixed;
                case Wait.Seconds:
                    return phase == Wait.Frame && Time.frameCount > m_yieldFrame && Time.s_time >= m_until;
                case Wait.Routine:
                    return phase == Wait.Frame && m_waitFor.m_done;
                case Wait.Async:
                    return phase == Wait.Frame && Time.frameCount > m_yieldFrame && m_async.isDone;
                default:
                    return phase == Wait.Frame && Time.frameCount > m_yieldFrame;
            }
        }

        // Runs the coroutine until its next yield.
        internal void Step()
        {
            while (!m_done)
            {
                if (m_stack.Count == 0)
                {
                    m_done = true;
                    return;
                }
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    m_done = true;
                    if (EngineHost.ThrowExceptions)
                    {
                        throw;
                    }
                    Debug.LogException(e, m_owner);
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    continue;
                }
                object y = top.Current;
                m_yieldFrame = Time.frameCount;
                m_yieldFixed = Time.s_fixedSteps;
                if (y is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w)
                {
                    m_wait = Wait.Seconds;
                    m_until = Time.s_time + w.m_Seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    m_wait = Wait.EndOfFrame;
                }
                else if (y is WaitForFixedUpdate)
                {
                    m_wait = Wait.Fixed;
                }
                else if (y is Coroutine c)
                {
                    m_wait = Wait.Routine;
                    m_waitFor = c;
                }
                else if (y is AsyncOperation op)
                {
                    m_wait = Wait.Async;
                    m_async = op;
                }
                else
                {
                    m_wait = Wait.Frame;
                }
                return;
            }
        }
    }

    internal static class Coroutines
    {
        private static List<Coroutine> s_all = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!Object.IsAlive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (owner != null ? owner.name : "?") + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = owner, m_root = routine };
            c.m_stack.Push(routine);
            s_all.Add(c);
            c.Step();
            return c;
        }

        public static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_all)
            {
                if (c.m_owner == (object)owner && !c.m_done && match(c))
                {
                    c.m_done = true;
                }
            }
        }

        public static void Resume(Coroutine.Wait phase)
        {
            if (s_all.Count == 0)
            {
                return;
            }
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c.m_done)
                {
                    continue;
                }
                if (!Object.IsAlive(c.m_owner) || !c.m_owner.gameObject.activeInHierarchy)
                {
                    c.m_done = true;
                    continue;
                }
                if (c.Ready(phase))
                {
                    c.Step();
                }
            }
            s_all.RemoveAll(c => c.m_done);
        }

        public static void Clear()
        {
            foreach (Coroutine c in s_all)
            {
                c.m_done = true;
            }
            s_all = new List<Coroutine>();
        }
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Name;
            public double Due;
            public float Repeat;
            public bool Cancelled;
        }

        private static List<Entry> s_entries = new List<Entry>();

        public static void Add(MonoBehaviour owner, string name, float time, float repeat)
        {
            s_entries.Add(new Entry { Owner = owner, Name = name, Due = Time.s_time + time, Repeat = repeat });
        }

        public static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (Entry e in s_entries)
            {
                if (e.Owner == (object)owner && (name == null || e.Name == name))
                {
                    e.Cancelled = true;
                }
            }
        }

        public static bool IsInvoking(MonoBehaviour owner, string name)
        {
            return s_entries.Exists(e => !e.Cancelled && e.Owner == (object)owner && (name == null || e.Name == name));
        }

        public static void Run()
        {
            if (s_entries.Count == 0)
            {
                return;
            }
            foreach (Entry e in s_entries.ToArray())
            {
                if (e.Cancelled || e.Due > Time.s_time)
                {
                    continue;
                }
                if (!Object.IsAlive(e.Owner))
                {
                    e.Cancelled = true;
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Due += e.Repeat;
                }
                else
                {
                    e.Cancelled = true;
                }
                System.Reflection.MethodInfo m = Messages.FindNamed(e.Owner.GetType(), e.Name, -1);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
                    continue;
                }
                Messages.Send(e.Owner, m);
            }
            s_entries.RemoveAll(e => e.Cancelled);
        }

        public static void Clear()
        {
            s_entries = new List<Entry>();
        }
    }
}
