using System.IO;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class Launch
    {
        /// <summary>Starts the game as the start does, with a profile folder of its own.</summary>
        public static void Boot()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
            Game.Boot();
        }

        [Fact]
        public void J1_LaunchTheGame()
        {
            Boot();
            EngineLoop.Run(3f);
            Assert.True(SceneManager.GetSceneByName(Game.AdditiveScene).isLoaded);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
