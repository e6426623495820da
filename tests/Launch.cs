using System.IO;
using Mimenia.SDK;
using Start;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class Launch
    {
        const System.Reflection.BindingFlags Statics = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;

        /// <summary>Starts the game as a new run of the start does: a profile folder of its own, no profile cached, no tutorial running and no scene object listening from an earlier boot.</summary>
        public static void Boot()
        {
            BreakTutorials();
            PlayerExperience.LevelUpEvent = null;
            typeof(Player).GetField("NewBuildingListUpdate", Statics).SetValue(null, null);
            typeof(ClickerManager).GetField("OnClicked", Statics).SetValue(null, null);
            ((System.Collections.IList)typeof(EntityCustomer).GetField("CurrentCustomers", Statics).GetValue(null)).Clear();
            typeof(Payment).GetProperty("DidPaid").SetValue(null, false);
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
            Mimenia.SDK.Networking.ServerDataTransfer.lastUID = string.Empty;
            Game.Boot();
        }

        /// <summary>What the player sees on screen: a serialized part of a window, panel or view.</summary>
        public static T Part<T>(object owner, string name)
        {
            for (var t = owner.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new System.MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>A new run of the start, played for the given seconds, with the first day's welcome read and closed by its "next" button.</summary>
        public static void Play(float seconds = 5f)
        {
            Boot();
            EngineLoop.Run(seconds);
            if (UITutorialInterface.IsOpen()) Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
        }

        public static T Window<T>() where T : WindowBase { return GUIManager.Instance.GetWindow<T>(); }

        /// <summary>How many of an item the player holds.</summary>
        public static int Count(string item) { return Player.Current.Items.ItemCount(ItemDatabase.instance.GetByName(item).id); }

        /// <summary>The player taps a button of a window, panel or view.</summary>
        public static void Click(object owner, string button)
        {
            Pointer.Click(Part<Component>(owner, button).gameObject);
            EngineLoop.Frame();
        }

        /// <summary>The player taps an entity on the map: a touch on the screen where the camera shows it.</summary>
        public static void Tap(EntityBase entity) { Tap(entity.ViewObject.transform.position); }

        public static void Tap(Vector3 world)
        {
            var camera = GameCamera.instance;
            Pointer.Press(camera.gameObject, camera.camera.WorldToScreenPoint(world));
            Pointer.Release();
            EngineLoop.RunFrames(2);
        }

        /// <summary>Stops the tutorials that are running, so that saving is not blocked.</summary>
        public static void BreakTutorials()
        {
            var running = (System.Collections.Generic.List<Mimenia.SDK.Tutorial.Tutorial>)typeof(Tutorials).GetField("Active", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            foreach (var tutorial in running.ToArray()) tutorial.Break();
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
