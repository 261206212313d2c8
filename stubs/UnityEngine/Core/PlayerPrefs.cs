// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Only int and float values are kept here; Unity's PlayerPrefs also stores strings through
    /// GetString and SetString.
    /// </summary>
    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints = new Dictionary<string, int>(); public Dictionary<string, float> floats = new Dictionary<string, float>(); }
        static Store sStore;
        static string sFile;

        static Store Data
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (sStore == null || file != sFile)
                {
                    sFile = file;
                    sStore = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
                }
                return sStore;
            }
        }
        internal static void ClearCache() { sStore = null; }

        public static int GetInt(string key, int defaultValue = 0) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; }
        public static bool HasKey(string key) { var d = Data; return d.ints.ContainsKey(key) || d.floats.ContainsKey(key); }
        public static void DeleteAll() { sStore = new Store(); sFile = Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        public static void Save() { var d = Data; File.WriteAllText(sFile, JsonConvert.SerializeObject(d, Formatting.Indented)); }
        static void Remove(string key) { var d = Data; d.ints.Remove(key); d.floats.Remove(key); }
    }
}
