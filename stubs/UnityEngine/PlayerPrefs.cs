// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file that is read and written on each call.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // The file named by PLAYER_PREFS, else PlayerPrefs.json in the working folder
        public static string path = Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? "PlayerPrefs.json";

        static JsonObject Load()
        {
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }

        static void Set(string key, JsonNode value)
        {
            JsonObject prefs = Load();
            prefs[key] = value;
            File.WriteAllText(path, prefs.ToJsonString());
        }

        public static int GetInt(string key)
        {
            JsonNode value = Load()[key];
            return value is null ? 0 : (int)value;
        }

        public static string GetString(string key)
        {
            return (string)Load()[key] ?? "";
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static bool HasKey(string key)
        {
            return Load().ContainsKey(key);
        }

        public static void DeleteAll()
        {
            File.Delete(path);
        }
    }
}
