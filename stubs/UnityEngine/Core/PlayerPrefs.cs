// Stand-in for Unity's PlayerPrefs: kept in <persistentDataPath>/PlayerPrefs.json, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;

        private static string FilePath
        {
            get { return Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json"); }
        }

        internal static void Drop()
        {
            s_values = null;
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(FilePath)))
                        {
                            JToken v = p.Value;
                            s_values[p.Key] = v.Type == JTokenType.Integer ? (int)v : v.Type == JTokenType.Float ? (float)v : (object)(string)v;
                        }
                    }
                }
                return s_values;
            }
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Every change rewrites the file at once; Unity keeps changes in memory until Save is
            // called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static string GetString(string key) { return GetString(key, ""); }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
