/*
 * Runs two xUnit end-to-end tests that boot the game, drive its UI with simulated pointer input
 * and advance the engine loop, then check inventory, coins, map entities and window text. Start
 * prepares a game with tutorials skipped. DropOn drags a map building onto a HUD button, and Ok
 * confirms the window that opens. Cards and Counts read the storage window back through its
 * visible count labels. Steps that change the game are followed by running frames or seconds, so
 * the UI and entities have updated before the next assertion.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class Warehouse
    {
        static int Count(string item)
        {
            return Player.Current.Items.ItemCount(ItemDatabase.instance.GetByName(item).id);
        }

        static void Start()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            Launch.BreakTutorials();
            // Grants 1500 of the exp item with no statistic tag, then runs one more second before
            // any test step.
            Player.Current.Items.AddItem(ItemDatabase.instance.exp.id, 1500, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
            EngineLoop.Run(1f);
        }

        /// <summary>The player drags a building of the map onto a HUD drop button ("to storage" or "sell").</summary>
        internal static void DropOn<T>(EntityBase entity) where T : HousesButton
        {
            var button = UIMainInterface.MainInterface.GetComponentInChildren<T>(true);
            // The button is moved to (100, 100), the same point the pointer moves to below, so the
            // release lands on it.
            button.transform.position = new Vector3(100, 100, 0);
            // The camera must hold the building's map object before the press, so the pointer
            // press starts a drag of that building.
            GameCamera.instance.GrabMapObject(entity.GetViewComponent<MapObject>());
            Pointer.Press(entity.ViewObject.gameObject, new Vector2(50, 50));
            Pointer.Move(new Vector2(100, 100), button.gameObject);
            Pointer.Release();
            EngineLoop.RunFrames(3);
        }

        internal static void Ok(UIMoveBuildingsInStorage window)
        {
            // Fails the test if the drop did not open this window, instead of clicking a closed
            // one.
            Assert.True(window.IsOpened);
            Pointer.Click(Launch.Part<Button>(window, "okButton").gameObject);
            EngineLoop.RunFrames(3);
        }

        static StorageItem[] Cards(UINewStorage storage)
        {
            // Inactive list entries are skipped, so only cards that are shown are returned.
            return Launch.Part<GUIList>(storage, "items").entries.Where(e => e.gameObject.activeSelf).OfType<StorageItem>().ToArray();
        }

        static string[] Counts(UINewStorage storage)
        {
            return Cards(storage).Select(c => Launch.Part<Text>(c, "countText").text).ToArray();
        }

        [Fact]
        public void J11_StoreAndSellGoodsAndBuildings()
        {
            Start();
            Launch.Buy("house", 0, new Vector3(4, 0, 10));
            EngineLoop.Run(11f);
            // Single throws unless exactly one builder entity exists after eleven seconds.
            Launch.Tap(Player.Current.Entities.GetEntities<EntityBuilder>().Single());
            EngineLoop.Run(6f);
            DropOn<InStorageHousesButton>(Player.Current.Entities.GetEntity("house"));
            // UISaleBuilding also matches UIMoveBuildingsInStorage, so it is excluded to pick the
            // move-to-storage window.
            Ok(GUIManager.Instance.GetComponentsInChildren<UIMoveBuildingsInStorage>(true).First(w => !(w is UISaleBuilding)));
            // A second house is dragged in the same way; afterwards no house is left on the map.
            DropOn<InStorageHousesButton>(Player.Current.Entities.GetEntity("house"));
            Ok(GUIManager.Instance.GetComponentsInChildren<UIMoveBuildingsInStorage>(true).First(w => !(w is UISaleBuilding)));
            Assert.Null(Player.Current.Entities.GetEntity("house"));
            Launch.Tap(Player.Current.Entities.GetEntity("Storage"));
            EngineLoop.Run(1f);
            var storage = Launch.Window<UINewStorage>();
            Assert.True(storage.IsOpened);
            Assert.Contains("5", Counts(storage));
            // The slider must equal the item total plus 2, the two houses now in storage.
            Assert.Equal(Player.Current.Items.totalCount() + 2, (int)Launch.Part<UIValueSlider>(storage, "progressBar").Value);
            // The last tab lists the stored houses as one card with count 2.
            Pointer.Click(Launch.Part<GroupLayoutPool>(storage, "tabs").GetComponentsInChildren<TabItem>().Last().GetComponentInChildren<Button>().gameObject);
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { "2" }, Counts(storage));
            var coins = Count("coins");
            Pointer.Click(Cards(storage)[0].gameObject);
            var sale = Launch.Window<UISaleItem>();
            Assert.True(sale.IsOpened);
            Launch.Click(sale, "upButton");
            Assert.Equal("150", Launch.Part<Text>(sale, "priceText").text);
            Launch.Click(sale, "saleButton");
            Assert.Empty(Player.Current.Entities.GetEntitiesInStorage(EntityCategory.House));
            Assert.Equal(coins + 150, Count("coins"));
            EngineLoop.Run(1f);
            Assert.True(storage.IsOpened);
            // Selects the card whose count reads 5; the sale window starts at 2 of 5 and one
            // upButton press raises it to 3.
            Pointer.Click(Cards(storage).First(c => Launch.Part<Text>(c, "countText").text == "5").gameObject);
            Assert.Equal("2/5", Launch.Part<Text>(sale, "itemForLoadText").text);
            Launch.Click(sale, "upButton");
            Assert.Equal("3/5", Launch.Part<Text>(sale, "itemForLoadText").text);
            Launch.Click(sale, "saleButton");
            EngineLoop.RunFrames(2);
            Assert.Equal(2, Count("wheat"));
            // For example, with a BasicPrice of 10, the expected balance is the starting coins
            // plus 150 plus 30.
            Assert.Equal(coins + 150 + 3 * ItemDatabase.instance.GetByName("wheat").BasicPrice, Count("coins"));
            Assert.True(storage.IsOpened);
            Pointer.Click(Launch.Part<Button>(storage, "extendButton").gameObject);
            Assert.True(GUIManager.Instance.GetWindow<UIExtendStorageInterface>().IsOpened);
        }

        [Fact]
        public void DroppedOnSellABuildingGivesThreeQuartersOfItsPrice()
        {
            Start();
            var coins = Count("coins");
            // Selling the bakery is expected to add exactly 150 coins and remove it from the map.
            DropOn<SaleHousesButton>(Player.Current.Entities.GetEntity("bakery"));
            Ok(GUIManager.Instance.GetWindow<UISaleBuilding>());
            Assert.Null(Player.Current.Entities.GetEntity("bakery"));
            Assert.Equal(coins + 150, Count("coins"));
        }
    }
}
