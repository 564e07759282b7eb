// Stand-in for Unity's GameObject: components, activation, tags, layers and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroyOnLoad;
        private string m_tag = "Untagged";

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(name, false, null)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, false, components)
        {
        }

        // asset: built hidden (a prefab): not in the scene, never active in hierarchy.
        internal GameObject(string name, bool asset, Type[] components)
        {
            this.name = name;
            m_isAsset = asset;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            Transform t = rect ? new RectTransform() : new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
            if (!asset)
            {
                EngineHost.Register(this);
            }
            if (components != null)
            {
                foreach (Type c in components)
                {
                    AddComponent(c);
                }
            }
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and logs an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_isAsset || m_destroyed)
                {
                    return false;
                }
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return m_tag; }
            // Any non-empty string is stored as the tag here, while Unity throws for a tag that is
            // not defined in the project's tag list.
            set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string t)
        {
            // This is a plain string comparison, while Unity also logs an error when the tag is
            // not defined.
            return m_tag == t;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            EngineHost.OnActivationChanged(this, was);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return transform;
            }
            if (type == typeof(RectTransform))
            {
                return MakeRectTransform();
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && r != type && GetComponent(r) == null)
                    {
                        AddComponent(r);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (!m_isAsset)
            {
                EngineHost.RegisterComponent(c);
            }
            if (activeInHierarchy)
            {
                EngineHost.AwakeAndEnable(c);
            }
            return c;
        }

        private RectTransform MakeRectTransform()
        {
            Transform old = transform;
            RectTransform rt = old as RectTransform;
            if (rt != null)
            {
                return rt;
            }
            rt = new RectTransform();
            rt.m_gameObject = this;
            rt.TakeOver(old);
            m_components[0] = rt;
            old.m_destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
            {
                for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                {
                    if ((t.Name == type || t.FullName == type) && !c.m_destroyed)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transform.m_children.ToArray())
            {
                foreach (GameObject g in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return g;
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject g in SelfAndDescendants(includeInactive))
            {
                T c = g.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            List<T> list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_destroyed)
                {
                    MethodInfo m = Messages.FindNamed(c.GetType(), methodName, value != null ? 1 : -1);
                    if (m != null)
                    {
                        found = true;
                        Messages.Invoke(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
                    }
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null);
        }

        public void BroadcastMessage(string methodName, object value)
        {
            foreach (GameObject g in SelfAndDescendants(false).ToList())
            {
                g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject g in EngineHost.Objects)
            {
                if (!g.activeInHierarchy)
                {
                    continue;
                }
                if (slash < 0)
                {
                    if (g.name == name)
                    {
                        return g;
                    }
                }
                else if (g.name == first && (name[0] != '/' || g.transform.parent == null))
                {
                    Transform t = g.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An unknown tag simply finds nothing here, while Unity throws for a tag that is not
            // defined.
            return EngineHost.Objects.FirstOrDefault(g => g.activeInHierarchy && g.CompareTag(tag));
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.Objects.Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();
        }
    }
}
