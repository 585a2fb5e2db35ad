// Stand-in for the Unity engine: PlayerPrefs, kept as a JSON string dictionary in the file named by env UNITY_PREFS
// (else ~/.unity_prefs.json). The path is read on every call; a new path loads that file; every Set saves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string _path;
        static Dictionary<string, string> _values = new Dictionary<string, string>();

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            string text;
            int value;
            return Values().TryGetValue(key, out text) && int.TryParse(text, out value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static string GetString(string key)
        {
            string text;
            return Values().TryGetValue(key, out text) ? text : "";
        }

        public static void SetString(string key, string value)
        {
            Values()[key] = value;
            string folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            // Every Set writes the whole file at once, whereas Unity keeps changes in memory and
            // writes them at quit or on PlayerPrefs.Save.
            File.WriteAllText(_path, JsonSerializer.Serialize(_values, options));
        }

        static Dictionary<string, string> Values()
        {
            string path = Environment.GetEnvironmentVariable("UNITY_PREFS");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unity_prefs.json");
            }
            if (path != _path)
            {
                _path = path;
                _values = new Dictionary<string, string>();
                if (File.Exists(path))
                {
                    try
                    {
                        _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? _values;
                    }
                    catch (JsonException)
                    {
                    }
                }
            }
            return _values;
        }
    }
}
