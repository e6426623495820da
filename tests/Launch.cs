using System.IO;
using Mimenia.SDK;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class Launch
    {
        /// <summary>Starts the game as a new run of the start does: a profile folder of its own, no profile cached from an earlier boot.</summary>
        public static void Boot()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
            Mimenia.SDK.Networking.ServerDataTransfer.lastUID = string.Empty;
            Game.Boot();
        }

        [Fact]
        public void J1_LaunchTheGame()
        {
            Boot();
            var preloader = Object.FindObjectOfType<global::Preloader>();
            EngineLoop.RunFrames(2);
            Assert.NotEqual(0f, preloader.Progressbar.localScale.x);
            EngineLoop.Run(10f);
            Assert.Same(ItemDatabase.instance, DataManager.items);
            Assert.True(Player.Current.Loaded);
            Assert.True(preloader == null);
            Assert.True(SceneManager.GetSceneByName(Game.AdditiveScene).isLoaded);
        }
    }
}
