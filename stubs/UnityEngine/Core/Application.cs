// Stand-in for UnityEngine (Unity engine API): Application and PlayerPrefs, kept in one file whose path is a setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        static string dataFolder;
        /// <summary>The folder for the game's files; the environment variable PERSISTENT_DATA_PATH or the start may set it.</summary>
        public static string persistentDataPath
        {
            get { return dataFolder ?? (dataFolder = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "PlayerData")); }
            // Setting the path works only in this stub, and it drops the cached PlayerPrefs so
            // they reload from the new folder; Unity's persistentDataPath is read-only.
            set { dataFolder = value; PlayerPrefs.Reload(); }
        }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string version = "1.0";
        public static string unityVersion = "2018.4.36f1";
        public static string productName = "Mimenia";
        public static string identifier = "com.mimenia.city";
        public static string installerName = "";
        public static ApplicationInstallMode installMode = ApplicationInstallMode.Store;
        public static string buildGUID = "";
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static readonly List<string> OpenedURLs = new List<string>();
        public static string[] GetBuildTags() { return new string[0]; }
        /// <summary>
        /// Only records and logs the URL; Unity opens it in the system browser or handler.
        /// </summary>
        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL " + url); }
        public static void Quit() { EngineLoop.RequestQuit(); }
    }

    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

    public static class PlayerPrefs
    {
        static Dictionary<string, string[]> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string[]> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) : new Dictionary<string, string[]>();
                return values;
            }
        }

        internal static void Reload() { values = null; }

        static string Get(string key, string type)
        {
            string[] v;
            return Values.TryGetValue(key, out v) && v[0] == type ? v[1] : null;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void SetInt(string key, int value) { Values[key] = new[] { "i", value.ToString() }; }
        public static void SetFloat(string key, float value) { Values[key] = new[] { "f", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) }; }
        public static void SetString(string key, string value) { Values[key] = new[] { "s", value ?? "" }; }
        public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v); }
        public static float GetFloat(string key, float defaultValue = 0f) { var v = Get(key, "f"); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, "s") ?? defaultValue; }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
