// Stand-in for the Unity engine: PlayerPrefs, kept in playerprefs.json in the persistent data folder (only the members DrainPlan calls).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps preferences in a dictionary loaded from a JSON file on first use. It rewrites the
    /// whole file, through a temporary file and a move, after every set or key deletion. Unlike
    /// Unity, no Save call is needed for values to persist.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        // Forgets the values in memory (call it when the data folder changes); the next call reads the file again.
        internal static void Reload()
        {
            values = null;
        }

        private static Dictionary<string, object> Values()
        {
            if (values != null)
            {
                return values;
            }
            string path = FilePath;
            values = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return values;
            }
            try
            {
                JObject stored = JObject.Parse(File.ReadAllText(path));
                foreach (JProperty property in stored.Properties())
                {
                    switch (property.Value.Type)
                    {
                        case JTokenType.Integer:
                            values[property.Name] = (int)(long)property.Value;
                            break;
                        case JTokenType.Float:
                            values[property.Name] = (float)(double)property.Value;
                            break;
                        case JTokenType.String:
                            values[property.Name] = (string)property.Value;
                            break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException || e is InvalidCastException || e is OverflowException)
            {
                Console.Error.WriteLine("Error: PlayerPrefs could not read " + path + ": " + e.Message);
            }
            return values;
        }

        private static void Write()
        {
            JObject stored = new JObject();
            foreach (KeyValuePair<string, object> pair in Values())
            {
                stored[pair.Key] = JToken.FromObject(pair.Value);
            }
            string path = FilePath;
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, stored.ToString(Formatting.Indented));
            File.Move(temporary, path, true);
        }

        private static void Set(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            Values()[key] = value;
            Write();
        }

        private static T Get<T>(string key, T defaultValue)
        {
            if (key == null)
            {
                return defaultValue;
            }
            object value;
            if (Values().TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static string GetString(string key)
        {
            return Get(key, "");
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static bool HasKey(string key)
        {
            if (key == null)
            {
                return false;
            }
            return Values().ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (key == null)
            {
                return;
            }
            if (Values().Remove(key))
            {
                Write();
            }
        }

        public static void Save()
        {
            Write();
        }
    }
}
