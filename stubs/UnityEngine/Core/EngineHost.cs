// The engine stand-in's own hooks (no Unity counterpart): the host program drives frames, builds scenes and sets
// paths here; the rest of the stand-in keeps its registry of live objects and the object life cycle here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        // ---- settings and hooks ----
        public static Action<string> SceneBuilder;
        public static float FrameTime = 1f / 30f;
        public static Action PhysicsStep;
        public static event Action<float> OnFrameEnd;
        public static event Action OnReset;
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string DeviceId;
        public static SystemLanguage SystemLanguage = SystemLanguage.English;
        public static List<string> SceneNames = new List<string>();
        public static bool Verbose;
        public static bool ThrowExceptions;
        public static bool QuitRequested;
        public static List<string> OpenedUrls = new List<string>();
        // Set, a frame waits for the real clock as the engine's do (see Frame) and this lets the seconds it waits
        // pass: the host sleeps, a test moves its clocks on (SkipRealTime and its server's). Unset, frames do not wait.
        public static Action<double> PassRealTime;
        private static double s_lastFrameEnd;
        private static string s_persistentDataPath;

        public static string PersistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    s_persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data");
                }
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            set
            {
                s_persistentDataPath = value;
                PlayerPrefs.Drop();
            }
        }

        // ---- registry ----
        private static List<GameObject> s_objects = new List<GameObject>();
        private static List<Component> s_components = new List<Component>();
        private static List<(Object obj, double due)> s_destroys = new List<(Object, double)>();
        private static bool s_dirty;

        internal static string s_loadedLevelName = "";
        private static string s_pendingScene;
        private static AsyncOperation s_pendingOp;
        private static int s_pendingFrame;

        public static IEnumerable<GameObject> Objects
        {
            get { return s_objects.Where(g => !g.m_destroyed).ToList(); }
        }

        // Live scene components of type T (active or not).
        public static IEnumerable<T> All<T>()
        {
            return s_components.Where(c => !c.m_destroyed).OfType<T>().ToList();
        }

        internal static void Register(GameObject g)
        {
            s_objects.Add(g);
        }

        internal static void RegisterComponent(Component c)
        {
            s_components.Add(c);
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            if (type == typeof(GameObject))
            {
                return s_objects.Where(g => !g.m_destroyed && g.activeInHierarchy).ToList();
            }
            return s_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c) && c.m_gameObject.activeInHierarchy).ToList();
        }

        internal static int RootIndex(Transform t)
        {
            return s_objects.Where(g => !g.m_destroyed && g.transform.parent == null).ToList().IndexOf(t.gameObject);
        }

        // ---- life cycle ----

        internal static void AwakeAndEnable(Component c)
        {
            MessageTable m = Messages.Table(c.GetType());
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Messages.Send(c, m.Awake);
            }
            if (!c.m_destroyed && !c.m_enabledState && c.IsEnabledFlag && c.m_gameObject.activeInHierarchy)
            {
                c.m_enabledState = true;
                Messages.Send(c, m.OnEnable);
            }
        }

        private static void Disable(Component c)
        {
            if (c.m_enabledState)
            {
                c.m_enabledState = false;
                Messages.Send(c, Messages.Table(c.GetType()).OnDisable);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.m_destroyed || !b.m_awoken || b.m_gameObject == null || !b.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.m_enabled)
            {
                AwakeAndEnable(b);
            }
            else
            {
                Disable(b);
            }
        }

        internal static void OnActivationChanged(GameObject g, bool wasActive)
        {
            bool now = g.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            foreach (GameObject x in Subtree(g, true))
            {
                foreach (Component c in x.m_components.ToArray())
                {
                    if (c.m_destroyed)
                    {
                        continue;
                    }
                    if (now)
                    {
                        if (x.activeInHierarchy)
                        {
                            AwakeAndEnable(c);
                        }
                    }
                    else
                    {
                        Disable(c);
                        if (c is MonoBehaviour mb)
                        {
                            Coroutines.Stop(mb, co => true);
                        }
                    }
                }
            }
        }

        // g and its descendants, pre-order; activeOnly: skip children whose activeSelf is false.
        private static List<GameObject> Subtree(GameObject g, bool activeOnly)
        {
            List<GameObject> list = new List<GameObject>();
            Stack<Transform> stack = new Stack<Transform>();
            stack.Push(g.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t.m_gameObject);
                for (int i = t.m_children.Count - 1; i >= 0; i--)
                {
                    if (!activeOnly || t.m_children[i].m_gameObject.m_activeSelf)
                    {
                        stack.Push(t.m_children[i]);
                    }
                }
            }
            return list;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_destroys.Add((obj, Time.s_time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            GameObject g = obj as GameObject;
            Component comp = obj as Component;
            if (g != null)
            {
                List<GameObject> all = Subtree(g, false);
                foreach (GameObject x in all)
                {
                    foreach (Component c in x.m_components.ToArray())
                    {
                        Disable(c);
                    }
                    foreach (Component c in x.m_components.ToArray())
                    {
                        if (c.m_awoken && !c.m_destroyed)
                        {
                            Messages.Send(c, Messages.Table(c.GetType()).OnDestroy);
                        }
                    }
                }
                if (g.m_destroyed)
                {
                    return;
                }
                Transform parent = g.transform.m_parent;
                if (parent != null)
                {
                    parent.m_children.Remove(g.transform);
                    g.transform.m_parent = null;
                }
                foreach (GameObject x in all)
                {
                    x.m_destroyed = true;
                    foreach (Component c in x.m_components)
                    {
                        c.m_destroyed = true;
                        if (c is MonoBehaviour mb)
                        {
                            Coroutines.Stop(mb, co => true);
                            Invokes.Cancel(mb, null);
                        }
                    }
                }
                s_dirty = true;
            }
            else if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
                    return;
                }
                Disable(comp);
                if (comp.m_awoken)
                {
                    Messages.Send(comp, Messages.Table(comp.GetType()).OnDestroy);
                }
                comp.m_destroyed = true;
                comp.m_gameObject.m_components.Remove(comp);
                if (comp is MonoBehaviour mb)
                {
                    Coroutines.Stop(mb, co => true);
                    Invokes.Cancel(mb, null);
                }
                s_dirty = true;
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        // ---- frames ----

        private static void CallAll(Func<MessageTable, System.Reflection.MethodInfo> pick)
        {
            foreach (Component c in s_components.ToArray())
            {
                System.Reflection.MethodInfo m = pick(Messages.Table(c.GetType()));
                if (m != null && c.m_started && !c.m_destroyed && c.IsEnabledFlag && c.m_gameObject.activeInHierarchy)
                {
                    Messages.Send(c, m);
                }
            }
        }

        private static void RunStarts()
        {
            foreach (Component c in s_components.ToArray())
            {
                if (!c.m_started && c.m_awoken && !c.m_destroyed && c.IsEnabledFlag && c.m_gameObject.activeInHierarchy)
                {
                    c.m_started = true;
                    Messages.Send(c, Messages.Table(c.GetType()).Start);
                }
            }
        }

        // Moves the real clock (Time.realtimeSinceStartup) on at once, as if that many seconds had passed.
        public static void SkipRealTime(double seconds)
        {
            Time.s_realSkipped += seconds;
        }

        public static void Frame()
        {
            try
            {
                // Unlike Unity, where deltaTime measures the real length of the last frame, every
                // frame here advances game time by exactly FrameTime, however long it really took.
                float dt = FrameTime;
                // A frame starts FrameTime of real time after the last one ended at the earliest: the game's time
                // never runs ahead of the clock, which the server's timers keep.
                double early = s_lastFrameEnd + dt - Time.RealSeconds;
                if (PassRealTime != null && early > 0)
                {
                    PassRealTime(early);
                }
                Time.frameCount++;
                Time.s_unscaledDeltaTime = dt;
                Time.s_unscaledTime += dt;
                Time.s_deltaTime = dt * Time.timeScale;
                Time.s_smoothDeltaTime = Time.s_smoothDeltaTime == 0f ? Time.s_deltaTime : Time.s_smoothDeltaTime * 0.8f + Time.s_deltaTime * 0.2f;
                Time.s_time += Time.s_deltaTime;

                RunStarts();
                while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-7)
                {
                    Time.s_fixedTime += Time.fixedDeltaTime;
                    Time.s_fixedSteps++;
                    Time.s_inFixedStep = true;
                    CallAll(m => m.FixedUpdate);
                    PhysicsStep?.Invoke();
                    Coroutines.Resume(Coroutine.Wait.Fixed);
                    Time.s_inFixedStep = false;
                }
                RunStarts();
                CallAll(m => m.Update);
                Invokes.Run();
                Coroutines.Resume(Coroutine.Wait.Frame);
                CallAll(m => m.LateUpdate);
                Coroutines.Resume(Coroutine.Wait.EndOfFrame);
                ProcessDestroys();
                ProcessSceneLoad();
                OnFrameEnd?.Invoke(dt);
            }
            finally
            {
                Time.s_inFixedStep = false;
                Compact();
                s_lastFrameEnd = Time.RealSeconds;
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        public static void RunSeconds(float seconds)
        {
            RunFrames(Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)));
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            double end = Time.s_unscaledTime + maxSeconds;
            while (!done())
            {
                if (Time.s_unscaledTime >= end - 1e-6)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        private static void ProcessDestroys()
        {
            // OnDestroy may destroy more objects: those go in the same pass.
            for (int pass = 0; pass < 10 && s_destroys.Count > 0; pass++)
            {
                List<(Object obj, double due)> due = s_destroys.Where(d => d.due <= Time.s_time + 1e-7).ToList();
                if (due.Count == 0)
                {
                    return;
                }
                s_destroys.RemoveAll(d => d.due <= Time.s_time + 1e-7);
                foreach ((Object obj, double _) in due)
                {
                    DestroyNow(obj);
                }
            }
        }

        private static void Compact()
        {
            if (s_dirty)
            {
                s_dirty = false;
                s_objects.RemoveAll(g => g.m_destroyed);
                s_components.RemoveAll(c => c.m_destroyed);
                s_destroys.RemoveAll(d => d.obj.m_destroyed);
            }
        }

        // ---- scenes ----

        internal static void RequestLoad(string name, AsyncOperation op)
        {
            s_pendingScene = name;
            s_pendingOp = op;
            s_pendingFrame = Time.frameCount;
        }

        private static void ProcessSceneLoad()
        {
            if (s_pendingScene == null)
            {
                return;
            }
            AsyncOperation op = s_pendingOp;
            if (op != null && (Time.frameCount <= s_pendingFrame || !op.allowSceneActivation))
            {
                op.m_progress = 0.9f;
                return;
            }
            string name = s_pendingScene;
            s_pendingScene = null;
            s_pendingOp = null;
            foreach (GameObject g in s_objects.ToArray())
            {
                if (!g.m_destroyed && g.transform.parent == null && !g.m_dontDestroyOnLoad)
                {
                    DestroyNow(g);
                }
            }
            s_destroys.RemoveAll(d => d.obj.m_destroyed);
            Compact();
            s_loadedLevelName = name;
            Time.s_levelLoadTime = Time.s_time;
            SceneBuilder?.Invoke(name);
            if (op != null)
            {
                op.m_progress = 1f;
                op.m_isDone = true;
            }
        }

        // ---- application messages (the host calls these) ----

        public static void SendApplicationPause(bool paused)
        {
            foreach (Component c in s_components.ToArray())
            {
                System.Reflection.MethodInfo m = Messages.Table(c.GetType()).OnApplicationPause;
                if (m != null && !c.m_destroyed && c.m_gameObject.activeInHierarchy)
                {
                    Messages.Send(c, m, m.GetParameters().Length == 1 ? new object[] { paused } : null);
                }
            }
        }

        public static void SendApplicationQuit()
        {
            foreach (Component c in s_components.ToArray())
            {
                System.Reflection.MethodInfo m = Messages.Table(c.GetType()).OnApplicationQuit;
                if (m != null && !c.m_destroyed && c.m_gameObject.activeInHierarchy)
                {
                    Messages.Send(c, m);
                }
            }
            // Then the player unloads the scene: every object is destroyed (OnDisable, OnDestroy).
            foreach (GameObject g in Objects.Where(g => g.transform.parent == null))
            {
                DestroyNow(g);
            }
        }

        // ---- reset ----

        public static void Reset()
        {
            foreach (GameObject g in s_objects)
            {
                g.m_destroyed = true;
                foreach (Component c in g.m_components)
                {
                    c.m_destroyed = true;
                }
            }
            s_objects = new List<GameObject>();
            s_components = new List<Component>();
            s_destroys = new List<(Object, double)>();
            s_dirty = false;
            s_pendingScene = null;
            s_pendingOp = null;
            s_loadedLevelName = "";
            Coroutines.Clear();
            Invokes.Clear();
            Time.Reset();
            s_lastFrameEnd = 0.0;
            PlayerPrefs.Drop();
            Resources.ClearCache();
            QuitRequested = false;
            OpenedUrls.Clear();
            OnReset?.Invoke();
        }

        // ---- building objects (prefab JSON) and placeholders ----

        public static GameObject BuildObject(string prefabJson)
        {
            return BuildObject(JObject.Parse(prefabJson));
        }

        public static GameObject BuildObject(JObject prefab)
        {
            return Prefabs.Build(prefab, false);
        }

        // A hidden prefab asset: not in the scene; Instantiate makes live copies.
        public static GameObject BuildAsset(JObject prefab)
        {
            return Prefabs.Build(prefab, true);
        }

        public static Object CreatePlaceholder(Type t, string name)
        {
            return Prefabs.CreatePlaceholder(t, name, null);
        }

        public static void FillPlaceholders(Component c)
        {
            Prefabs.FillPlaceholders(c);
        }
    }
}
