// Stand-in for Unity's message dispatch: finds message methods (Awake, Update ...) by reflection and calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class MessageTable
    {
        public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
        public MethodInfo OnApplicationPause, OnApplicationQuit;
    }

    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, MessageTable> s_tables = new Dictionary<Type, MessageTable>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_named = new Dictionary<(Type, string, int), MethodInfo>();

        public static MessageTable Table(Type t)
        {
            MessageTable m;
            if (!s_tables.TryGetValue(t, out m))
            {
                m = new MessageTable
                {
                    Awake = Find(t, "Awake", 0),
                    OnEnable = Find(t, "OnEnable", 0),
                    Start = Find(t, "Start", 0),
                    Update = Find(t, "Update", 0),
                    FixedUpdate = Find(t, "FixedUpdate", 0),
                    LateUpdate = Find(t, "LateUpdate", 0),
                    OnDisable = Find(t, "OnDisable", 0),
                    OnDestroy = Find(t, "OnDestroy", 0),
                    OnApplicationPause = Find(t, "OnApplicationPause", 1) ?? Find(t, "OnApplicationPause", 0),
                    OnApplicationQuit = Find(t, "OnApplicationQuit", 0),
                };
                s_tables[t] = m;
            }
            return m;
        }

        // The most derived method of that name with argc parameters, declared below Component.
        private static MethodInfo Find(Type t, string name, int argc)
        {
            for (Type c = t; c != null && c != typeof(Component) && c != typeof(Object); c = c.BaseType)
            {
                foreach (MethodInfo m in c.GetMethods(Flags))
                {
                    if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        // argc -1: no argument given (prefer no parameter); 1: one argument (prefer one parameter).
        public static MethodInfo FindNamed(Type t, string name, int argc)
        {
            MethodInfo m;
            if (!s_named.TryGetValue((t, name, argc), out m))
            {
                m = argc == 1 ? Find(t, name, 1) ?? Find(t, name, 0) : Find(t, name, 0) ?? Find(t, name, 1);
                s_named[(t, name, argc)] = m;
            }
            return m;
        }

        public static object Invoke(object target, MethodInfo m, object[] args)
        {
            if (m == null)
            {
                return null;
            }
            if (args == null && m.GetParameters().Length == 1)
            {
                args = new object[] { null };
            }
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e) when (!EngineHost.ThrowExceptions)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
        }

        // Calls a message; a Start returning IEnumerator runs as a coroutine.
        public static void Send(Component c, MethodInfo m, object[] args = null)
        {
            if (m == null)
            {
                return;
            }
            object r = Invoke(c, m, args);
            System.Collections.IEnumerator e = r as System.Collections.IEnumerator;
            if (e != null && c is MonoBehaviour mb)
            {
                Coroutines.Start(mb, e);
            }
        }
    }
}
