// Stand-in for Unity's Resources and TextAsset: loads from the folder EngineHost.ResourcesPath. Text files become
// TextAssets, "<name>.prefab.json" files become (hidden) prefab GameObjects, art types get blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            m_bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes, string name)
        {
            m_bytes = bytes;
            this.name = name;
        }

        public byte[] bytes { get { return m_bytes; } }

        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        private const string PrefabExt = ".prefab.json";
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        internal static void ClearCache()
        {
            s_cache.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/').Trim('/');
            string key = type.FullName + "|" + path;
            Object cached;
            if (s_cache.TryGetValue(key, out cached) && Object.IsAlive(cached))
            {
                return cached;
            }
            // A prefab is built once per path: every type asked for is a component of that one object.
            string full = Path.Combine(EngineHost.ResourcesPath, path);
            if (IsPrefabWanted(type) && File.Exists(full + PrefabExt))
            {
                string prefabKey = "prefab|" + path;
                if (!s_cache.TryGetValue(prefabKey, out cached) || !Object.IsAlive(cached))
                {
                    cached = Prefabs.Build(JObject.Parse(File.ReadAllText(full + PrefabExt)), true);
                    s_cache[prefabKey] = cached;
                }
                GameObject g = (GameObject)cached;
                return type == typeof(Object) || type == typeof(GameObject) ? g : (Object)g.GetComponent(type);
            }
            Object o = LoadUncached(Path.Combine(EngineHost.ResourcesPath, path), type);
            if (o != null)
            {
                s_cache[key] = o;
            }
            return o;
        }

        private static bool IsPrefabWanted(Type type)
        {
            return type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
        }

        private static Object LoadUncached(string full, Type type)
        {
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                string file = FindFile(full);
                return file != null ? new TextAsset(File.ReadAllBytes(file), Path.GetFileName(full)) : null;
            }
            if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            string nameOnly = Path.GetFileName(full);
            // A Sprite is returned as a blank placeholder even when no file or folder exists at
            // that path, where Unity would return null. Other art types get a blank only when a
            // matching file or folder exists.
            if (type.Name == "Sprite" || Directory.Exists(full) || FindFile(full) != null)
            {
                return Prefabs.CreatePlaceholder(type, nameOnly, null);
            }
            return null;
        }

        // The file at that path with any extension (an exact name first), not a prefab.
        private static string FindFile(string full)
        {
            if (File.Exists(full))
            {
                return full;
            }
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            return Directory.GetFiles(dir)
                .Where(f => !f.EndsWith(PrefabExt) && !f.EndsWith(".meta") && Path.GetFileNameWithoutExtension(f) == name)
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static Object[] LoadAll(string path, Type type)
        {
            path = path.Replace('\\', '/').Trim('/');
            string dir = Path.Combine(EngineHost.ResourcesPath, path);
            // A path that names a single file rather than a folder gives an empty array here.
            // Unity's LoadAll returns that file's asset in that case.
            if (!Directory.Exists(dir))
            {
                return new Object[0];
            }
            List<Object> result = new List<Object>();
            foreach (string f in Directory.GetFiles(dir).OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            {
                string file = Path.GetFileName(f);
                if (file.EndsWith(".meta"))
                {
                    continue;
                }
                bool prefab = file.EndsWith(PrefabExt);
                string name = prefab ? file.Substring(0, file.Length - PrefabExt.Length) : Path.GetFileNameWithoutExtension(file);
                string rel = path.Length > 0 ? path + "/" + name : name;
                Object o = null;
                if (prefab && IsPrefabWanted(type))
                {
                    o = Load(rel, type);
                }
                else if (!prefab && (type == typeof(Object) || type == typeof(TextAsset)))
                {
                    string key = typeof(TextAsset).FullName + "|" + rel + "|" + file;
                    Object cached;
                    if (!s_cache.TryGetValue(key, out cached))
                    {
                        cached = new TextAsset(File.ReadAllBytes(f), name);
                        s_cache[key] = cached;
                    }
                    o = cached;
                }
                if (o != null && type.IsInstanceOfType(o))
                {
                    result.Add(o);
                }
            }
            return result.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded and the cache is kept; the operation comes back already
            // finished. Unity instead frees unreferenced assets over time.
            return new AsyncOperation { m_isDone = true, m_progress = 1f };
        }

        /// <summary>
        /// This does nothing here, and the object stays in the cache. Unity frees the asset's
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object asset)
        {
        }
    }
}
