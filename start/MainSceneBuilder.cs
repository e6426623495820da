// The main scene as the editor would hold it: its root objects, built from the game's classes in the scene's order.
using System;
using Pathfinding;
using UnityEngine;

namespace Start
{
    public static class MainSceneBuilder
    {
        public const int GridSize = 64;

        public static void Build()
        {
            Root<AstarPath>("AstarPath", a => a.astarData.graphs = new NavGraph[] { new GridGraph { Width = GridSize, Depth = GridSize } });
            foreach (var pool in new[] { "particles", "gui", "clickers", "Mobs" })
                Root<SpawnPool>("Pool " + pool, p => p.poolName = pool);
            Root<AudioController>("AudioController", null);
            Root<LanguageFontSwapperSettings>("LanguageFontSwapperSettings", null);
            Root<SceneAddLoader>("SceneAddLoader", null);
        }

        /// <summary>A root object holding one component whose fields are set before its Awake, as the scene file would have them.</summary>
        public static T Root<T>(string name, Action<T> setup) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }
    }
}
