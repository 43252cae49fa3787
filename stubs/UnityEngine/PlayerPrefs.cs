// Stands in for the Unity engine's PlayerPrefs: keys and values kept in the file
// <persistentDataPath>/PlayerPrefs.json, read on first use and written by Save (and at each change).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static readonly object gate = new object();

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, JsonElement>();
                    string path = FilePath;
                    if (File.Exists(path))
                    {
                        try
                        {
                            values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? values;
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs: unreadable file " + path + ": " + e.Message);
                        }
                    }
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            lock (gate)
            {
                Values[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate)
            {
                JsonElement e;
                return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate)
            {
                JsonElement e;
                int i;
                return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out i) ? i : defaultValue;
            }
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (gate)
            {
                JsonElement e;
                return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (gate)
                return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                if (Values.Remove(key))
                    Save();
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (gate)
            {
                if (values == null)
                    return;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>Forgets the values read, so that the next use reads the file again (EngineHost.DataPath changed).</summary>
        internal static void Reload()
        {
            lock (gate)
                values = null;
        }
    }
}
