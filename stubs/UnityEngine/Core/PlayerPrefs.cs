// Stand-in for UnityEngine.PlayerPrefs: ints, floats and strings kept in a JSON file
// (EngineHost.PlayerPrefsPath), written on each change, so a returning player is remembered.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object Lock = new object();
        private static Dictionary<string, object> _data;
        private static string _file;

        private static Dictionary<string, object> Data()
        {
            string file = Path.GetFullPath(EngineHost.PlayerPrefsPath);
            if (_data != null && _file == file) return _data;
            _file = file;
            _data = new Dictionary<string, object>();
            if (!File.Exists(file)) return _data;
            try
            {
                foreach (JProperty p in JObject.Parse(File.ReadAllText(file)).Properties())
                {
                    if (p.Value.Type == JTokenType.Integer) _data[p.Name] = (int)p.Value;
                    else if (p.Value.Type == JTokenType.Float) _data[p.Name] = (float)p.Value;
                    else _data[p.Name] = (string)p.Value;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs file " + file + " could not be read: " + e.Message);
            }
            return _data;
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (Lock)
            {
                object v;
                return Data().TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
            }
        }

        private static void Set(string key, object value)
        {
            lock (Lock)
            {
                Data()[key] = value;
                // Unity writes PlayerPrefs to disk on Save or when the application quits. This
                // stub rewrites the whole file on every set.
                Save();
            }
        }

        public static bool HasKey(string key) { lock (Lock) return Data().ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }

        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }

        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static void SetFloat(string key, float value) { Set(key, value); }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static void DeleteKey(string key)
        {
            lock (Lock)
            {
                if (Data().Remove(key)) Save();
            }
        }

        public static void DeleteAll()
        {
            lock (Lock)
            {
                Data().Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (Lock)
            {
                Dictionary<string, object> data = Data();
                string dir = Path.GetDirectoryName(_file);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(_file + ".tmp", JsonConvert.SerializeObject(data, Formatting.Indented));
                File.Move(_file + ".tmp", _file, true);
            }
        }

        internal static void Reset()
        {
            lock (Lock) _data = null;
        }
    }
}
