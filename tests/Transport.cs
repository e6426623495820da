/*
 * Drives the game end to end through the Launch and Pointer helpers: taps, clicks and drags stand
 * in for the player, and EngineLoop.Run advances simulated time between steps. Each test walks one
 * transport feature through a full cycle: repair or unlock, first arrival reward, filling
 * requests, departure, paid speed-up and return reward. Currency checks are relative, with
 * balances read through Count before an action and compared after, so they do not depend on the
 * starting save. Items are granted through Give instead of being earned, which keeps each step
 * independent of earlier game progress.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BindingFlags = System.Reflection.BindingFlags;
using Xunit;

namespace Tests
{
    public class Transport
    {
        /// <summary>
        /// Reads the current player's stock by item id. Every currency assertion compares against a
        /// snapshot taken with this just before the tapped or clicked action.
        /// </summary>
        static int Count(ItemData item) { return Player.Current.Items.ItemCount(item.id); }

        /// <summary>
        /// Adds items by id with ProcessMethod.NoCheck, StatisticTag.NONE and a null argument; used
        /// to fund purchases and to satisfy transport requests exactly.
        /// </summary>
        static void Give(ItemData item, int count) { Player.Current.Items.AddItem(item.id, count, null, StatisticTag.NONE, ProcessMethod.NoCheck); }

        [Fact]
        public void J34_Trains()
        {
            // Play starts the session and BreakTutorials follows it, before any entity is looked
            // up.
            Launch.Play();
            Launch.BreakTutorials();
            var items = ItemDatabase.instance;
            var railway = Player.Current.Entities.GetEntity<EntityRailway>();
            // Single asserts the railway starts with exactly one train.
            var train = railway.Trains.Single();
            // The 500 coins are granted before both the repair confirmation and the purchase; the
            // purchase alone is checked below to cost 100.
            Give(items.basicCurrency, 500);
            Launch.Tap(railway);
            Launch.Click(Launch.Window<UIDefaultNeedItem>(), "okButton");
            Assert.True(railway.IsRepaired);
            // The buy window opens from the button in the train's bubble, not from tapping the
            // railway.
            Pointer.Click(train.ViewObject.BubbleNode.GetComponentInChildren<BubbleButton>().gameObject);
            var buy = Launch.Window<UIBuyTrain>();
            Assert.True(buy.IsOpened);
            // The price shown in countText must match the coin delta checked after okButton:
            // balance coins becomes coins - 100.
            Assert.Equal("100", Launch.Part<Text>(buy.GetComponentInChildren<ClickableItemPrefab>(), "countText").text);
            var coins = Count(items.basicCurrency);
            Launch.Click(buy, "okButton");
            Assert.True(train.IsBought);
            Assert.Equal(coins - 100, Count(items.basicCurrency));
            EngineLoop.Run(3f);
            Assert.True(train.IsAvailable);
            var gems = Count(items.bankCurrency);
            // Tapping the first carriage of a newly arrived train pays exactly 3 gems.
            Launch.Tap(train.Train.Carriages[0].transform.position);
            Assert.Equal(gems + 3, Count(items.bankCurrency));
            EngineLoop.Run(8f);
            Assert.True(train.IsAvailable);
            // After 8 more seconds the train carries two requests, neither complete yet.
            Assert.Equal(2, train.Requests.Length);
            Assert.All(train.Requests, r => Assert.False(r.IsComplete));
            // Each request is funded with exactly its own count, so nothing extra remains in
            // stock.
            foreach (var r in train.Requests) Give(items[r.Item.id], r.Item.Count);
            // Carriage index maps to request index: tapping carriage 1 completes only Requests[1],
            // and the train stays available until every request is done.
            Launch.Tap(train.Train.Carriages[1].transform.position);
            Assert.True(train.Requests[1].IsComplete);
            Assert.True(train.IsAvailable);
            Launch.Tap(train.Train.Carriages[0].transform.position);
            Assert.All(train.Requests, r => Assert.True(r.IsComplete));
            // Completing the last request sends the train away.
            Assert.False(train.IsAvailable);
            EngineLoop.Run(3f);
            Assert.True(train.NextArriveTime > Clocks.time);
            // SendCount counts departures, so it reads 1 after this first send.
            Assert.Equal(1, railway.SendCount);
            Assert.NotNull(train.PushMessage());
            Launch.Tap(railway);
            var window = Launch.Window<UISpeedUpTrain>();
            Assert.True(window.IsOpened);
            gems = Count(items.bankCurrency);
            coins = Count(items.basicCurrency);
            // couseNowButton spends gems to end the wait early and closes the window; the train is
            // back 3 seconds later.
            Launch.Click(window, "couseNowButton");
            Assert.True(Count(items.bankCurrency) < gems);
            Assert.False(window.IsOpened);
            EngineLoop.Run(3f);
            Assert.True(train.IsAvailable);
            Launch.Tap(train.Train.Carriages[0].transform.position);
            Assert.True(Count(items.basicCurrency) > coins);
            // Collecting the return reward clears every request slot to null.
            Assert.All(train.Requests, Assert.Null);
        }

        [Fact]
        public void J35_Ship()
        {
            Launch.Play();
            Launch.BreakTutorials();
            var items = ItemDatabase.instance;
            var port = Player.Current.Entities.GetEntity<EntityPort>();
            var bubble = Player.Current.Entities.GetEntity<EntityCaptain>().ViewObject.BubbleNode;
            // While the port area is locked, the captain's bubble shows the area icon; opening the
            // port unlocks the area and removes that bubble.
            Assert.Same(Bubbles.GetSprite(Icons.area), Launch.Part<SpriteRenderer>(bubble.GetComponentInChildren<IconBubble>(), "icon").sprite);
            Give(items.basicCurrency, 500);
            Launch.OpenPort();
            Assert.True(AreaManager.FindArea(port.ViewObjectPosition).Unlocked);
            Assert.Null(bubble.GetComponentInChildren<IconBubble>());
            Launch.Tap(port);
            Launch.Click(Launch.Window<UIDefaultNeedItem>(), "okButton");
            Assert.True(port.IsRepaired);
            EngineLoop.Run(3f);
            // 3 seconds after the repair the ship is available, and the first tap pays 3 gems, as
            // with the train.
            Assert.True(port.Ship.available);
            var gems = Count(items.bankCurrency);
            Launch.Tap(port);
            Assert.Equal(gems + 3, Count(items.bankCurrency));
            EngineLoop.Run(3f);
            // Three requests are expected here, against two for the train.
            Assert.Equal(3, port.Requests.Length);
            foreach (var r in port.Requests) Give(items[r.Item.id], r.Item.Count);
            // Requests are completed by tapping each box in DeskShipController.Instance.BoatBox at
            // its world position, not by tapping the port.
            foreach (var box in DeskShipController.Instance.BoatBox) Launch.Tap(box.transform.position);
            Assert.True(port.IsAllCompleted());
            // Completing all boxes schedules the next arrival at once, but the ship is only
            // asserted unavailable after the 3 seconds that follow.
            Assert.True(port.NextArriveTime > Clocks.time);
            Assert.NotNull(port.PushMessage());
            EngineLoop.Run(3f);
            Assert.False(port.Ship.available);
            Launch.Tap(port);
            var window = Launch.Window<UISpeedUpPort>();
            Assert.True(window.IsOpened);
            gems = Count(items.bankCurrency);
            Launch.Click(window, "couseNowButton");
            Assert.True(Count(items.bankCurrency) < gems);
            EngineLoop.Run(3f);
            Assert.True(port.Ship.available);
            var coins = Count(items.basicCurrency);
            Launch.Tap(port);
            Assert.True(Count(items.basicCurrency) > coins);
        }

        [Fact]
        public void J33_TouristsByHydroplane()
        {
            Launch.Play();
            Launch.OpenPort();
            var pier = Player.Current.Entities.GetEntity<EntityPortPlane>();
            // 100 exp triggers the level-up window; its reward must be taken before the pier can
            // be reached, yet the pier stays locked.
            Give(ItemDatabase.instance.exp, 100);
            EngineLoop.Run(2f);
            Launch.Click(Launch.Window<UILevelUpInterface>(), "takeRewardButton");
            EngineLoop.Run(1f);
            Assert.False(pier.Unlocked);
            Launch.Scroll(pier.ViewObjectPosition);
            // TapUntil repeats taps until the tutorial opens; the pier unlocks only after
            // NextButton is pressed.
            Launch.TapUntil(pier, UITutorialInterface.IsOpen);
            Assert.False(pier.Airplane.available);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            Assert.True(pier.Unlocked);
            // The hydroplane arrives between 2.5 and 3 seconds after the unlock, which these two
            // runs pin down.
            EngineLoop.Run(2.5f);
            Assert.False(pier.Airplane.available);
            EngineLoop.Run(0.5f);
            Assert.True(pier.Airplane.available);
            Assert.True(pier.DepartureTime > Clocks.time);
            var window = GUIManager.Instance.GetWindow<UITouristsTimerWindow>();
            Launch.TapUntil(pier, () => window.IsOpened);
            EngineLoop.Run(1f);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            Assert.False(window.IsOpened);
            EngineLoop.Run(3f);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(4f);
            var tourist = Player.Current.Entities.GetEntities<EntityTourist>().Single();
            Assert.NotNull(tourist.Quest);
            Launch.Scroll(tourist.ViewObjectPosition);
            // The tap is aimed 0.8 units above the tourist's position to open its order window.
            Launch.Tap(tourist.ViewObjectPosition + Vector3.up * 0.8f);
            var order = GUIManager.Instance.GetWindow<UIMobsInterface>().GetComponentsInChildren<DragItemPrefab>().First().gameObject;
            // Dragging the first order 200 pixels right hands it in; the player lacks the items,
            // so UINeedResourcesInterface asks to pay gems instead.
            Launch.Drag(order, (Vector2)order.transform.position + new Vector2(200, 0));
            var gems = Count(ItemDatabase.instance.bankCurrency);
            Launch.Click(GUIManager.Instance.GetWindow<UINeedResourcesInterface>(), "okButton");
            EngineLoop.Run(1f);
            Assert.True(Count(ItemDatabase.instance.bankCurrency) < gems);
            Assert.Equal(1, pier.QuestsCompleted);
            // Serving the order also queues a job for the first aviary unit.
            Assert.True(Player.Current.Entities.GetEntity<EntityAviary>().Units[0].GetData<ComponentJobQueueData>().GotJob());
            // Running to 8 seconds past departure removes every tourist and schedules the next
            // arrival, with push message id hydroplane_0.
            EngineLoop.Run(pier.DepartureTime - Clocks.time + 8);
            Assert.Empty(Player.Current.Entities.GetEntities<EntityTourist>());
            Assert.True(pier.ArriveTime > Clocks.time);
            Assert.Contains(pier.PushMessage(), m => m.id == "hydroplane_0");
            gems = Count(ItemDatabase.instance.bankCurrency);
            Launch.Scroll(pier.ViewObjectPosition);
            Launch.TapUntil(pier, () => window.IsOpened);
            Launch.Click(window, "couseNowButton");
            Assert.True(Count(ItemDatabase.instance.bankCurrency) < gems);
            EngineLoop.Run(3f);
            Assert.True(pier.Airplane.available);
            // After the paid arrival, ArriveTime is reset to 0.
            Assert.Equal(0, pier.ArriveTime);
            EngineLoop.Run(8f);
            var orders = Player.Current.CitizenQuests;
            // Exactly one tourist holds a quest here; that quest is left unserved until departure.
            var unserved = Player.Current.Entities.GetEntities<EntityTourist>().Select(t => t.Quest).Single(q => q != null);
            EngineLoop.Run(pier.DepartureTime - Clocks.time + 8);
            Assert.DoesNotContain(unserved, orders.ActiveQuests);
            // When the unserved quest expires, GetItemRequested for each of its items must equal
            // the sum over the remaining active quests. For example, if it asked for 2 of an item
            // that one active quest asks 3 of, the requested total becomes 3.
            foreach (var task in unserved.tasks)
                Assert.Equal(orders.ActiveQuests.SelectMany(q => q.tasks).Where(t => t.itemID == task.itemID).Sum(t => t.itemCount), orders.GetItemRequested(task.itemID));
        }
    }
}
