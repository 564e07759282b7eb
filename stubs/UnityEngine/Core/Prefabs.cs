// The stand-in's prefab format (JSON, no Unity counterpart) and the blank placeholders that stand for the missing
// scene's art and serialized references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class Prefabs
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        private static readonly Dictionary<string, string> s_concrete = new Dictionary<string, string>
        {
            { "Renderer", "SpriteRenderer" }, { "Collider2D", "BoxCollider2D" }, { "Graphic", "Image" },
            { "MaskableGraphic", "Image" }, { "Selectable", "Button" }, { "Texture", "Texture2D" }
        };

        public static Type ResolveType(string name)
        {
            Type t;
            if (s_types.TryGetValue(name, out t))
            {
                return t;
            }
            string[] candidates = { name, "UnityEngine." + name, "UnityEngine.UI." + name, "UnityEngine.EventSystems." + name };
            foreach (string n in candidates)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = a.GetType(n, false);
                    if (t != null)
                    {
                        s_types[name] = t;
                        return t;
                    }
                }
            }
            return null;
        }

        // asset: the result stays hidden (a prefab asset); otherwise it joins the scene and wakes up.
        public static GameObject Build(JObject json, bool asset)
        {
            List<(GameObject, JObject)> nodes = new List<(GameObject, JObject)>();
            GameObject root = BuildNode(json, null, nodes);
            foreach ((GameObject g, JObject j) in nodes)
            {
                JArray comps = j["components"] as JArray;
                if (comps == null)
                {
                    continue;
                }
                foreach (JObject cj in comps.OfType<JObject>())
                {
                    Type t = ResolveType((string)cj["type"]);
                    Component c = t == typeof(RectTransform) || t == typeof(Transform) ? g.transform : g.GetComponent(t);
                    JObject fields = cj["fields"] as JObject;
                    if (c == null || fields == null)
                    {
                        continue;
                    }
                    foreach (JProperty p in fields.Properties())
                    {
                        SetMember(c, p.Name, p.Value, root);
                    }
                }
            }
            if (!asset)
            {
                Cloner.Publish(root);
            }
            return root;
        }

        private static GameObject BuildNode(JObject j, Transform parent, List<(GameObject, JObject)> nodes)
        {
            JArray comps = j["components"] as JArray ?? new JArray();
            List<Type> types = new List<Type>();
            foreach (JObject cj in comps.OfType<JObject>())
            {
                string tn = (string)cj["type"];
                Type t = ResolveType(tn);
                if (t == null || !typeof(Component).IsAssignableFrom(t))
                {
                    throw new ArgumentException("Prefab component type not found: " + tn);
                }
                types.Add(t);
            }
            GameObject g = new GameObject((string)j["name"] ?? "GameObject", true, types.ToArray());
            g.m_activeSelf = (bool?)j["active"] ?? true;
            g.layer = (int?)j["layer"] ?? 0;
            g.tag = (string)j["tag"];
            Transform tr = g.transform;
            tr.m_localPosition = ToVector(j["position"], Vector3.zero);
            tr.m_localRotation = Quaternion.Euler(ToVector(j["rotation"], Vector3.zero));
            tr.m_localScale = ToVector(j["scale"], Vector3.one);
            if (parent != null)
            {
                tr.m_parent = parent;
                parent.m_children.Add(tr);
            }
            nodes.Add((g, j));
            if (j["children"] is JArray children)
            {
                foreach (JObject c in children.OfType<JObject>())
                {
                    BuildNode(c, tr, nodes);
                }
            }
            return g;
        }

        private static Vector3 ToVector(JToken t, Vector3 def)
        {
            JArray a = t as JArray;
            if (a == null)
            {
                return def;
            }
            return new Vector3(a.Count > 0 ? (float)a[0] : 0f, a.Count > 1 ? (float)a[1] : 0f, a.Count > 2 ? (float)a[2] : def.z);
        }

        private static void SetMember(Component c, string name, JToken value, GameObject root)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Members);
                if (f != null)
                {
                    f.SetValue(c, Convert(value, f.FieldType, root, c, name));
                    return;
                }
                PropertyInfo p = t.GetProperty(name, Members);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(c, Convert(value, p.PropertyType, root, c, name));
                    return;
                }
            }
            Debug.LogError("Prefab: " + c.GetType().Name + " has no field " + name);
        }

        private static Type ElementOf(Type t)
        {
            if (t.IsArray)
            {
                return t.GetElementType();
            }
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        private static object Convert(JToken v, Type type, GameObject root, Component owner, string name)
        {
            if (v == null || v.Type == JTokenType.Null)
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type) && v.Type == JTokenType.String)
            {
                return Reference((string)v, type, root, owner, name);
            }
            Type elem = ElementOf(type);
            if (elem != null && v is JArray arr && (typeof(Object).IsAssignableFrom(elem) || IsVectorLike(elem)))
            {
                List<object> items = arr.Select(x => Convert(x, elem, root, owner, name)).ToList();
                if (type.IsArray)
                {
                    Array a = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        a.SetValue(items[i], i);
                    }
                    return a;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object o in items)
                {
                    list.Add(o);
                }
                return list;
            }
            if (v is JArray va && IsVectorLike(type))
            {
                float[] f = va.Select(x => (float)x).ToArray();
                float At(int i, float d) => i < f.Length ? f[i] : d;
                if (type == typeof(Vector2)) return new Vector2(At(0, 0f), At(1, 0f));
                if (type == typeof(Vector3)) return new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
                if (type == typeof(Vector4)) return new Vector4(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
                if (type == typeof(Quaternion)) return Quaternion.Euler(At(0, 0f), At(1, 0f), At(2, 0f));
                if (type == typeof(Color)) return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
            }
            return v.ToObject(type);
        }

        private static bool IsVectorLike(Type t)
        {
            return t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color);
        }

        private static Object Reference(string s, Type type, GameObject root, Component owner, string name)
        {
            if (s == "placeholder")
            {
                return CreatePlaceholder(type, name, owner.m_gameObject);
            }
            if (s.StartsWith("res:"))
            {
                return Resources.Load(s.Substring(4), type);
            }
            Transform t = s == "." ? root.transform : root.transform.Find(s);
            if (t == null)
            {
                Debug.LogError("Prefab " + root.name + ": no object at path " + s);
                return null;
            }
            if (type == typeof(GameObject))
            {
                return t.m_gameObject;
            }
            return t.m_gameObject.GetComponent(type);
        }

        private static Type Concrete(Type t)
        {
            if (!t.IsAbstract)
            {
                return t;
            }
            string n;
            Type c = s_concrete.TryGetValue(t.Name, out n) ? ResolveType(n) : null;
            if (c != null && t.IsAssignableFrom(c) && !c.IsAbstract)
            {
                return c;
            }
            return t.Assembly.GetTypes().Where(x => !x.IsAbstract && t.IsAssignableFrom(x)).OrderBy(x => x.Name).FirstOrDefault();
        }

        // A blank stand-in of type t. Components and GameObjects get a new GameObject, a child of parent if given.
        public static Object CreatePlaceholder(Type t, string name, GameObject parent)
        {
            Type c = Concrete(t);
            if (c == null)
            {
                Debug.LogError("No placeholder for abstract type " + t.Name);
                return null;
            }
            if (c == typeof(GameObject) || typeof(Component).IsAssignableFrom(c))
            {
                bool rect = c == typeof(RectTransform) || c.Namespace == "UnityEngine.UI"
                    || (parent != null && parent.transform is RectTransform);
                List<Type> types = new List<Type>();
                if (rect)
                {
                    types.Add(typeof(RectTransform));
                }
                if (c != typeof(GameObject) && c != typeof(Transform) && c != typeof(RectTransform))
                {
                    types.Add(c);
                }
                bool hidden = parent != null && parent.m_isAsset;
                GameObject g = new GameObject(null, true, null);
                g.name = name;
                if (parent != null)
                {
                    g.transform.m_parent = parent.transform;
                    parent.transform.m_children.Add(g.transform);
                }
                foreach (Type x in types)
                {
                    g.AddComponent(x);
                }
                if (!hidden)
                {
                    Cloner.Publish(g);
                }
                return c == typeof(GameObject) ? (Object)g : g.GetComponent(c);
            }
            Object o = (Object)Activator.CreateInstance(c, true);
            o.name = name;
            return o;
        }

        public static void FillPlaceholders(Component c)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = c.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Members))
                {
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType.Assembly != engine || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    if (Object.IsAlive(f.GetValue(c) as Object))
                    {
                        continue;
                    }
                    Object p = CreatePlaceholder(f.FieldType, f.Name, c.m_gameObject);
                    if (p != null)
                    {
                        f.SetValue(c, p);
                    }
                }
            }
        }
    }
}
