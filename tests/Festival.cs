/*
 * Exercises the festival glade: repairing it, starting a festival with its resource tasks, the
 * doubled production while it runs, extending it for gems, and the festival market with its
 * reward. Each test clears tutorials first and then tops up wheat with Give, which adds items
 * tagged DROP with ProcessMethod.NoCheck. Glade fetches the festival entity, and Tap centres that
 * entity by dragging the map before tapping it. CBQuestManager.currentFestivalMultiplier is
 * static, and the two tests that start a festival end it with EndFestival.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class Festival
    {
        static T Window<T>() where T : WindowBase { return GUIManager.Instance.GetWindow<T>(); }

        static int Count(string item) { return Player.Current.Items.ItemCount(ItemDatabase.instance.GetByName(item).id); }

        static void Give(string item, int count) { Player.Current.Items.AddItem(ItemDatabase.instance.GetByName(item).id, count, null, StatisticTag.DROP, ProcessMethod.NoCheck); }

        static EntityBase Glade() { return Player.Current.Entities.GetEntity("festival"); }

        /// <summary>The player drags the map until the entity is in the middle of the screen, and taps it.</summary>
        static void Tap(EntityBase entity)
        {
            // Dragging from the entity's screen point to the screen centre pulls it into view. The
            // two frames let the camera settle, so Launch.Tap uses the new screen position.
            var camera = GameCamera.instance;
            Pointer.Press(camera.gameObject, camera.camera.WorldToScreenPoint(entity.ViewObject.transform.position));
            // Integer division rounds the centre down on an odd screen size.
            Pointer.Move(new Vector2(Screen.width / 2, Screen.height / 2));
            Pointer.Release();
            EngineLoop.RunFrames(2);
            Launch.Tap(entity);
        }

        [Fact]
        public void J45_RunAFestival()
        {
            Launch.Play();
            Launch.BreakTutorials();
            // Three wheat cover the repair, which takes 2, and the single festival task, which
            // takes 1.
            Give("wheat", 3);
            var wheat = Count("wheat");
            Tap(Glade());
            Assert.True(Window<UIRepairFestival>().IsOpened);
            Launch.Click(Window<UIRepairFestival>(), "okButton");
            Assert.True(Player.Current.Quests.FestivalIsRepaired);
            Assert.Equal(wheat - 2, Count("wheat"));
            Tap(Glade());
            var festival = Window<UIFestivalInterface>();
            Assert.True(festival.IsOpened);
            // Only active rows count. Their number must match the quest's tasks, and the first row
            // reads 1/1.
            var rows = Launch.Part<GUIList>(festival, "itemsList").entries.FindAll(r => r.gameObject.activeSelf);
            Assert.Equal(Player.Current.Quests.FestivalQuest.tasks.Length, rows.Count);
            Assert.Equal("1/1", Launch.Part<Text>(rows[0], "countText").text);
            // Starting the festival takes the task's wheat, queues a job on the glade and sets the
            // multiplier to 2.
            Launch.Click(festival, "okButton");
            EngineLoop.RunFrames(2);
            Assert.Equal(wheat - 3, Count("wheat"));
            Assert.NotNull(Glade().GetData<ComponentJobQueueData>().GetCurrentJob());
            Assert.Equal(2f, CBQuestManager.currentFestivalMultiplier);
            var fireworks = Window<FestivalFireworks>();
            Assert.True(fireworks.IsOpened);
            EngineLoop.Run(1.5f);
            // After 1.5 seconds at least fireworkCount particle systems must exist under the
            // fireworks window.
            Assert.True(fireworks.GetComponentsInChildren<ParticleSystem>().Length >= fireworks.fireworkCount);
            var bakery = Player.Current.Entities.GetEntity("bakery");
            // Two wheat pay for one bread job. With the multiplier at 2, collecting the job gives
            // 2 bread, where J20_ProduceGoods gets 1.
            Give("wheat", 2);
            Launch.Tap(bakery);
            var factory = Window<UIFactory>();
            Launch.Drag(Launch.Card(factory, ItemDatabase.instance.GetByName("bread").id), bakery);
            EngineLoop.Run(32f);
            var bread = Count("bread");
            Launch.Tap(bakery);
            Launch.Drag(Launch.Card(factory, -1), bakery);
            EngineLoop.Run(1f);
            Assert.Equal(bread + 2, Count("bread"));
            // Ending the festival stops the static multiplier from carrying into later tests.
            Player.Current.Quests.EndFestival();
        }

        [Fact]
        public void Festival_ExtendedForGemsKeepsTheMultiplier()
        {
            Launch.Play();
            Launch.BreakTutorials();
            Give("wheat", 3);
            // Repairs the glade directly instead of through the repair window.
            Assert.True(Player.Current.Quests.TryRepairFestival());
            Tap(Glade());
            Launch.Click(Window<UIFestivalInterface>(), "okButton");
            EngineLoop.Run(1f);
            var jobs = Glade().GetData<ComponentJobQueueData>();
            // The remaining time is read here, and nothing advances the clock before the speed-up
            // below.
            var left = jobs.GetCurrentJob().Timer;
            Tap(Glade());
            Assert.True(Window<UIProgressFestival>().IsOpened);
            var gems = Count("gems");
            // This speed-up extends the festival instead of finishing it. Gems drop by
            // FestivalSpeedUp, the timer grows by addedFestivalTime and the multiplier stays at 2.
            Launch.Click(Window<UIProgressFestival>(), "speedUpButton");
            Assert.Equal(gems - Player.Current.Quests.FestivalSpeedUp, Count("gems"));
            Assert.Equal(left + Player.Current.Quests.addedFestivalTime, jobs.GetCurrentJob().Timer);
            Assert.Equal(2f, CBQuestManager.currentFestivalMultiplier);
            Player.Current.Quests.EndFestival();
        }

        [Fact]
        public void J46_FestivalMarket()
        {
            Launch.Play();
            Launch.BreakTutorials();
            // Two wheat are exactly the repair cost.
            Give("wheat", 2);
            Tap(Glade());
            Launch.Click(Window<UIRepairFestival>(), "okButton");
            Assert.True(Player.Current.Quests.FestivalIsRepaired);
            // A hundred experience brings the player to the market's level, which is compared
            // after one second.
            Give("exp", 100);
            EngineLoop.Run(1f);
            Assert.Equal(FestivalManager.Instance.Level, Player.Current.level);
            Tap(Glade());
            var market = Window<UINewFestivalInterface>();
            Assert.True(market.IsOpened);
            var offer = FestivalManager.Instance.Items[0];
            var wheat = Count("wheat");
            var coins = Count("coins");
            // Buying the first import offer adds offer.Count wheat and charges the coins given by
            // GetBuyPrice.
            Pointer.Click(Launch.Part<GUIList>(market, "itemsImport")[0].gameObject);
            Assert.True(offer.IsBought);
            Assert.Equal(wheat + (int)offer.Count, Count("wheat"));
            Assert.Equal(coins - (int)FestivalManager.Instance.GetBuyPrice(offer).Count, Count("coins"));
            // The export slot opens the goods loader beside the storage. Picking wheat, raising
            // the amount twice and sending fills the slot, and the market's send order then takes
            // 2 wheat and sets a positive reward.
            Pointer.Click(Launch.Part<GUIList>(market, "itemsExport")[0].gameObject);
            var load = Window<UILoadGoods>();
            Assert.True(load.IsOpened);
            var shelf = Window<UIStorage>();
            Assert.True(shelf.IsOpened);
            EngineLoop.RunFrames(2);
            Pointer.Click(System.Linq.Enumerable.First(shelf.GetComponentsInChildren<ShopItem>(), c => c.ItemId == ItemDatabase.instance.GetByName("wheat").id).gameObject);
            for (int i = 0; i < 2; i++) Pointer.Click(Launch.Part<Button>(load, "upButton").gameObject);
            Pointer.Click(Launch.Part<Button>(load, "sendOrder").gameObject);
            EngineLoop.RunFrames(2);
            Assert.True(market.IsOpened);
            wheat = Count("wheat");
            Pointer.Click(Launch.Part<Button>(market, "sendOrder").gameObject);
            Assert.Equal(wheat - 2, Count("wheat"));
            var reward = FestivalManager.Instance.RewardCount;
            Assert.True(reward > 0);
            var glade = Glade();
            Tap(glade);
            var timer = Window<UIProgressInterface>();
            Assert.True(timer.IsOpened);
            Assert.False(Window<UIProgressFestival>().IsOpened);
            // The expected balance comes from the price the timer window shows.
            var gems = Count("gems") - int.Parse(Launch.Part<Text>(timer, "priceText").text);
            // Speeding up finishes the glade's job at once. The level-up reward is taken before
            // the glade is tapped.
            Launch.Click(timer, "speedUpButton");
            EngineLoop.Run(1f);
            Assert.Equal(gems, Count("gems"));
            Assert.Null(glade.GetData<ComponentJobQueueData>().GetCurrentJob());
            Launch.Click(Window<UILevelUpInterface>(), "takeRewardButton");
            EngineLoop.Run(1f);
            coins = Count("coins");
            // Tapping the glade then pays RewardCount coins and resets it to 0.
            Tap(glade);
            Assert.Equal(coins + reward, Count("coins"));
            Assert.Equal(0, FestivalManager.Instance.RewardCount);
        }
    }
}
