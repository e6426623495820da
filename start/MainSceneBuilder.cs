// The main scene as the editor would hold it: its root objects, built from the game's classes in the scene's order.
using UnityEngine;

namespace Start
{
    public static class MainSceneBuilder
    {
        public static void Build()
        {
            new GameObject("SceneAddLoader", typeof(SceneAddLoader));
        }
    }
}
