// Stand-in for the Unity engine: not the engine. PlayerPrefs: small saved settings, kept in the file
// PlayerPrefs.json under Application.persistentDataPath. Changes are written by Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps prefs in memory, read from the JSON file the first time Values is used and read again
    /// whenever Application.persistentDataPath changes; SetInt and SetString change only memory and
    /// drop the other type's entry under the same key, and Save writes to the path last read.
    /// </summary>
    public static class PlayerPrefs
    {
        private sealed class Stored
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Stored values;
        private static string loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        // The values, read from the file the first time (and again when the folder changed).
        private static Stored Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = new Stored();
                    loadedFrom = path;
                    if (File.Exists(path))
                    {
                        try
                        {
                            values = JsonSerializer.Deserialize<Stored>(File.ReadAllText(path)) ?? new Stored();
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs file " + path + " could not be read: " + e.Message);
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Values.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Values.Strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values.Strings.Remove(key);
            Values.Ints[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values.Ints.Remove(key);
            Values.Strings[key] = value;
        }

        public static void Save()
        {
            Stored current = Values;
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(current, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
