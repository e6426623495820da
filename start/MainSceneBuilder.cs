// The main scene as the editor would hold it: its root objects, built from the game's classes in the scene's order.
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Road;
using Pathfinding;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// Game.Boot registers Build as the builder of the main scene.
    /// </summary>
    public static class MainSceneBuilder
    {
        /// <summary>
        /// Used for both width and depth, so the grid graph is 64 by 64 cells, 4096 nodes.
        /// </summary>
        public const int GridSize = 64;

        public static void Build()
        {
            // One GameData instance is shared by every setup step below, so all objects see the
            // same databases.
            var data = GameData.Make();
            // Prefabs.Make runs setup while the object is still inactive. DataManager therefore
            // has its databases before it is activated and its Awake runs.
            Prefabs.Make<DataManager>("DataManager", setup: d => data.Assign(d));
            Prefabs.Make<AstarPath>("AstarPath", setup: a => a.astarData.graphs = new NavGraph[] { new GridGraph { Width = GridSize, Depth = GridSize } });
            // Orthographic camera tilted 30° down and turned 45° for the isometric view.
            Prefabs.Make<GameCamera>("Main Camera", setup: c => { c.tag = "MainCamera"; c.gameObject.AddComponent<Camera>().orthographic = true; c.gameObject.AddComponent<CameraPortrait>(); c.transform.rotation = Quaternion.Euler(30, 45, 0); });
            // Every concrete, non-generic WindowBase type is made as an inactive child. Sorting by
            // FullName keeps the creation order the same on each run. data.Setup(g) runs after all
            // windows exist.
            Prefabs.Make<GUIManager>("GUIManager", setup: g =>
            {
                Prefabs.Make<WindowBackground>("WindowBackground", g.transform);
                foreach (var window in typeof(WindowBase).Assembly.GetTypes().Where(t => typeof(WindowBase).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition).OrderBy(t => t.FullName))
                    Prefabs.Make(window, window.Name, g.transform, false);
                data.Setup(g);
            });
            // Four named pools; each setup lambda receives its own pool name.
            foreach (var pool in new[] { "particles", "gui", "clickers", "Mobs" })
                Prefabs.Make<SpawnPool>("Pool " + pool, setup: p => { p.poolName = pool; data.Setup(p); });
            Prefabs.Make<AudioController>("AudioController", setup: a => data.Setup(a));
            var players = new GameObject("Players");
            // Player is made under "Players" before the Players component is added to the parent.
            Prefabs.Make<Player>("Player", players.transform, setup: p => { data.SetupPlayer(p); data.SetupQuests(p); data.SetupEntities(p); });
            players.AddComponent<Players>();
            Prefabs.Make<Canvas>("HUD", setup: hud =>
            {
                // The HUD's fixed children are made active under the Canvas. The setup calls that
                // follow run once they exist.
                foreach (var t in new[] { typeof(HUD), typeof(UIMainInterface), typeof(SoaringText), typeof(FloatingGUI), typeof(UIActiveQuest), typeof(UIQuestNotification), typeof(ResourceDropController), typeof(ScreenMessage), typeof(Bubbles) })
                    Prefabs.Make(t, t.Name, hud.transform, true);
                hud.gameObject.AddComponent<GraphicRaycasterEx>();
                data.Setup(hud); GameData.SetupFeeds(GUIManager.Instance); Windows.Indicators(hud.transform);
            });
            // Map objects are made inactive, passed through SetupMap, then switched on.
            foreach (var t in new[] { typeof(Map), typeof(MapSimple), typeof(SelectionHighlight), typeof(CollisionHighlight), typeof(AreaHighlight), typeof(RoadHighlight), typeof(TheRoad), typeof(Mimenia.SDK.Road.Path), typeof(HouseFenceBuilder) })
                GameData.SetupMap(Prefabs.Make(t, t.Name, null, false)).gameObject.SetActive(true);
            Prefabs.Make<AreaManager>("AreaManager", setup: a => { a.CustomController = a.gameObject.AddComponent<AreaInfoByOrder>(); data.SetupAreas(a); });
            // Each manager and spawner is made inactive, passed through Setup, SetupQuests and
            // SetupEconomy in turn, then activated. This is where GirlSpawner, TouristSpawner and
            // CustomerSpawner are created.
            foreach (var t in new[] { typeof(GamePricing), typeof(ClickerManager), typeof(ToolsDropper), typeof(FestivalManager), typeof(AchievementManager), typeof(SoundManager), typeof(SpecialOffers), typeof(ProfileLoader), typeof(CitizenSpawner), typeof(CarSpawner), typeof(GirlSpawner), typeof(TouristSpawner), typeof(CustomerSpawner) })
                data.SetupEconomy(data.SetupQuests(data.Setup(Prefabs.Make(t, t.Name, null, false)))).gameObject.SetActive(true);
            // Plugin and service objects are made active with no data setup.
            foreach (var t in new[] { typeof(BundleManager), typeof(BankBundles), typeof(IAPFBWrapper), typeof(GoogleAdsMimenia), typeof(TapjoyMimenia), typeof(Statistics), typeof(WebGLGateway) })
                Prefabs.Make(t, t.Name, null, true);
            // Russian text swaps the shared font for a new Font scaled to 0.8.
            var russian = new LanguageFontSwapperSettings.SwapTarget { Source = Windows.Font, Target = new Font(), fontResize = 0.8f };
            Prefabs.Make<LanguageFontSwapperSettings>("LanguageFontSwapperSettings", setup: s => Windows.Set(s, "swappers", new[] { new LanguageFontSwapperSettings.SwapInfo { Code = LanguageCode.RU, Swaps = new[] { russian } } }));
            // These setups run after every object above exists, because they reach windows and the
            // HUD through GUIManager.Instance and HUD.instance.
            GameData.SetupServices(data);
            GameData.SetupMine(GUIManager.Instance);
            // UIMainInterface is found under the HUD's Canvas, with inactive children included.
            GameData.SetupWarehouse(GUIManager.Instance, HUD.instance.GetComponentInParent<Canvas>().GetComponentInChildren<UIMainInterface>(true));
            GameData.SetupFestival(GUIManager.Instance);
            GameData.SetupUpgrades(GUIManager.Instance);
            data.SetupTransport(GUIManager.Instance);
            Windows.Setup(GUIManager.Instance, HUD.instance.transform.parent);
            GameData.SetupDialogItems();
            GameData.SetupProfile(data);
            Prefabs.Make<SceneAddLoader>("SceneAddLoader");
            // Quest roots are added last, after the scene is complete.
            data.AddQuestRoots();
        }
    }
}
