// Stand-in for Unity's PlayerPrefs: kept in playerprefs.json in the player's data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_values = new Dictionary<string, JsonElement>();
        static string FilePath { get { return Path.Combine(Engine.DataFolder, "playerprefs.json"); } }

        internal static void Load()
        {
            s_values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values)); }

        /// <summary>
        /// Every set, like DeleteKey and DeleteAll, rewrites the whole file at once, whereas Unity
        /// keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { s_values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return s_values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return s_values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            return s_values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { return s_values.ContainsKey(key); }
        public static void DeleteKey(string key) { s_values.Remove(key); Save(); }
        public static void DeleteAll() { s_values.Clear(); Save(); }
    }
}
