// Stand-in for UnityEngine.PlayerPrefs: int/float/string preferences kept in playerprefs.json in Application.persistentDataPath
// (loaded on first use, written on every change).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store _store;
        static string _loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        // Reloads when the data folder changed (tests point it at a temporary folder).
        static Store Data
        {
            get
            {
                string path = FilePath;
                if (_store == null || _loadedFrom != path)
                {
                    _store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                    _loadedFrom = path;
                }
                return _store;
            }
        }

        public static void Save()
        {
            Store s = Data;
            File.WriteAllText(_loadedFrom, JsonSerializer.Serialize(s, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Store s = Data;
            if (s.ints.Remove(key) | s.floats.Remove(key) | s.strings.Remove(key)) Save();
        }

        static void Put<T>(Dictionary<string, T> target, string key, T value)
        {
            Store s = Data;
            s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key);
            target[key] = value;
            Save();
        }

        public static void SetInt(string key, int value) => Put(Data.ints, key, value);
        public static void SetFloat(string key, float value) => Put(Data.floats, key, value);
        public static void SetString(string key, string value) => Put(Data.strings, key, value);

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
    }
}
