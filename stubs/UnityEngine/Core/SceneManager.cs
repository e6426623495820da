// Stand-in for UnityEngine.SceneManagement (Unity engine API): scenes are built by code that the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return SceneManager.loaded.Contains(name); } }
        /// <summary>
        /// Gives the bare scene name, whereas Unity returns the scene's asset path.
        /// </summary>
        public string path { get { return name; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return name != null; }
        /// <summary>
        /// Returns the root objects of every loaded scene, whereas Unity returns only this scene's
        /// roots.
        /// </summary>
        public GameObject[] GetRootGameObjects() { return GameObject.all.Where(g => g && g.transform.parent == null).ToArray(); }
    }

    public static class SceneManager
    {
        static readonly List<string> registered = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<string> loaded = new List<string>();
        static string active;

        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Registers a scene: the code that builds its root objects when it is loaded.</summary>
        public static void Register(string name, Action build)
        {
            if (!registered.Contains(name)) registered.Add(name);
            builders[name] = build;
        }

        public static int sceneCount { get { return loaded.Count; } }
        public static Scene GetActiveScene() { return Make(active); }
        public static Scene GetSceneAt(int index) { return Make(loaded[index]); }
        public static Scene GetSceneByName(string name) { return loaded.Contains(name) ? Make(name) : default(Scene); }
        static Scene Make(string name) { return new Scene { name = name, buildIndex = registered.IndexOf(name) }; }

        public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            var previous = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.all.ToArray())
                    if (go && go.transform.parent == null && !go.keepOnLoad) go.DestroyNow();
                loaded.Clear();
            }
            loaded.Add(name);
            // The scene is built during this call, whereas Unity's LoadScene finishes loading in
            // the next frame.
            builders[name]();
            if (mode == LoadSceneMode.Single)
            {
                active = name;
                Time.LevelLoaded();
            }
            sceneLoaded?.Invoke(Make(name), mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(previous, GetActiveScene());
        }

        public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return null; }
            var op = new AsyncOperation();
            int frames = 0;
            Action step = null;
            step = () =>
            {
                if (++frames < 2) { op.progress = 0.5f; return; }
                op.progress = 0.9f;
                if (!op.allowSceneActivation) return;
                EngineLoop.BeforeFrame -= step;
                LoadScene(name, mode);
                op.Complete();
            };
            EngineLoop.BeforeFrame += step;
            return op;
        }

        internal static void Reset()
        {
            registered.Clear(); builders.Clear(); loaded.Clear(); active = null;
            activeSceneChanged = null; sceneLoaded = null;
        }
    }
}
