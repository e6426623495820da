// Stand-in for UnityEngine (Unity engine API): Resources, ScriptableObject and TextAsset; assets are registered by the host or read from data folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        /// <summary>Folders searched for text assets (path plus .json, .txt or .bytes) that were not registered.</summary>
        public static readonly List<string> Folders = new List<string>();

        /// <summary>Makes an asset loadable under a Resources path, as a file under a Resources folder would be.</summary>
        public static void Register(string path, Object asset) { assets[path] = asset; }

        public static Object Load(string path) { return Load<Object>(path); }
        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (assets.TryGetValue(path, out asset) && asset is T) return (T)asset;
            // Only TextAsset requests fall back to the data folders, so any other type that was
            // not registered gives null here, whereas Unity loads any asset type under a Resources
            // folder.
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (var folder in Folders)
                foreach (var ext in new[] { "", ".json", ".txt", ".bytes" })
                {
                    var file = Path.Combine(folder, path + ext);
                    if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                }
            return null;
        }
        public static Object Load(string path, Type type) { var a = Load<Object>(path); return a != null && type.IsInstanceOfType(a) ? a : null; }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return assets.Where(p => (path.Length == 0 || p.Key == path || p.Key.StartsWith(path + "/")) && p.Value is T).Select(p => (T)p.Value).ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>(assets.Values.OfType<T>());
            foreach (var go in GameObject.all.ToArray())
            {
                if (go is T) found.Add((T)(Object)go);
                found.AddRange(go.components.OfType<T>());
            }
            return found.Distinct().ToArray();
        }
        /// <summary>
        /// Does nothing in this stub; Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        internal static void Reset() { assets.Clear(); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.Created();
            return so;
        }
        internal void Created()
        {
            EngineLoop.Message(this, "Awake");
            EngineLoop.Message(this, "OnEnable");
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        /// <summary>
        /// Re-encodes the stored text as UTF-8, whereas Unity returns the file's raw bytes.
        /// </summary>
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(content); } }
        public override string ToString() { return content; }
    }
}
