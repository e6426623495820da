// The start: does Unity's part for the game's scripts. It registers the scenes, opens the first one and runs the frame loop.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class Game
    {
        public const string MainScene = "main";
        public const string AdditiveScene = "main_additive";

        /// <summary>Opens the game as Unity does: a fresh engine, the scenes registered by name, the first scene loaded.</summary>
        public static void Boot()
        {
            EngineLoop.Reset();
            Mimenia.Server.ProfileServer.Stop();
            Mimenia.Server.ProfileServer.Start(Mimenia.SDK.Networking.ServerConfig.uServer);
            AddResourceFolders();
            SceneManager.Register(MainScene, MainSceneBuilder.Build);
            SceneManager.Register(AdditiveScene, () => { });
            Prefabs.Make<global::Preloader>("Preloader", setup: p => { p.RoomName = MainScene; p.LoadingMessages = new StringLocale[] { "loading_tip_0", "loading_tip_1", "loading_tip_2" }; p.DefaultLoadMessage = "loading"; });
            RunInitializeHooks();
        }

        static bool hooksRun;

        /// <summary>Calls the [RuntimeInitializeOnLoadMethod] hooks once a run, as Unity does.</summary>
        static void RunInitializeHooks()
        {
            if (hooksRun) return;
            hooksRun = true;
            foreach (var type in typeof(global::Preloader).Assembly.GetTypes())
                foreach (var m in type.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (m.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).Length > 0) m.Invoke(null, null);
        }

        /// <summary>The game's Resources folders under src/, whose files Resources.Load reads as Unity would.</summary>
        static void AddResourceFolders()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "src"))) dir = dir.Parent;
            if (dir == null) return;
            foreach (var folder in Directory.GetDirectories(Path.Combine(dir.FullName, "src"), "Resources", SearchOption.AllDirectories))
                if (!Resources.Folders.Contains(folder)) Resources.Folders.Add(folder);
        }

        public static int Main(string[] args)
        {
            var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
            Boot();
            EngineLoop.Run(seconds);
            Application.Quit();
            EngineLoop.Frame();
            Console.WriteLine("Stopped after " + Time.frameCount + " frames, " + EngineLoop.Exceptions.Count + " exception(s).");
            return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
        }
    }
}
