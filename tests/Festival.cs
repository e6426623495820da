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

        static void Tap(EntityBase entity)
        {
            entity.GetViewComponent<MapObject>().OnTap();
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void J45_RunAFestival()
        {
            Launch.Boot();
            EngineLoop.Run(5f);
            Give("wheat", 3);
            var wheat = Count("wheat");
            Tap(Glade());
            Assert.True(Window<UIRepairFestival>().IsOpened);
            Window<UIRepairFestival>().OkButtonClick();
            Assert.True(Player.Current.Quests.FestivalIsRepaired);
            Assert.Equal(wheat - 2, Count("wheat"));
            Tap(Glade());
            Assert.True(Window<UIFestivalInterface>().IsOpened);
            Window<UIFestivalInterface>().OkButtonClick();
            EngineLoop.RunFrames(2);
            Assert.Equal(wheat - 3, Count("wheat"));
            Assert.NotNull(Glade().GetData<ComponentJobQueueData>().GetCurrentJob());
            Assert.Equal(2f, CBQuestManager.currentFestivalMultiplier);
            Assert.True(Window<FestivalFireworks>().IsOpened);
            var bakery = (EntityProducer)Player.Current.Entities.GetEntity("bakery");
            Give("wheat", 2);
            bakery.StartJob(ItemDatabase.instance.GetByName("bread"));
            bakery.GetData<ComponentJobQueueData>().DoCurrentJob();
            var bread = Count("bread");
            Assert.True(bakery.TryCollect());
            Assert.Equal(bread + 2, Count("bread"));
            Player.Current.Quests.EndFestival();
        }

        [Fact]
        public void Festival_ExtendedForGemsKeepsTheMultiplier()
        {
            Launch.Boot();
            EngineLoop.Run(1f);
            Give("wheat", 3);
            Assert.True(Player.Current.Quests.TryRepairFestival());
            Tap(Glade());
            Window<UIFestivalInterface>().OkButtonClick();
            EngineLoop.Run(1f);
            var jobs = Glade().GetData<ComponentJobQueueData>();
            var left = jobs.GetCurrentJob().Timer;
            Tap(Glade());
            Assert.True(Window<UIProgressFestival>().IsOpened);
            var gems = Count("gems");
            Pointer.Click(Launch.Part<Button>(Window<UIProgressFestival>(), "speedUpButton").gameObject);
            Assert.Equal(gems - Player.Current.Quests.FestivalSpeedUp, Count("gems"));
            Assert.Equal(left + Player.Current.Quests.addedFestivalTime, jobs.GetCurrentJob().Timer);
            Assert.Equal(2f, CBQuestManager.currentFestivalMultiplier);
            Player.Current.Quests.EndFestival();
        }

        [Fact]
        public void J46_FestivalMarket()
        {
            Launch.Boot();
            EngineLoop.Run(5f);
            Give("wheat", 2);
            Assert.True(Player.Current.Quests.TryRepairFestival());
            var market = Window<UINewFestivalInterface>();
            Assert.True(market.Open());
            EngineLoop.RunFrames(2);
            var offer = FestivalManager.Instance.Items[0];
            var wheat = Count("wheat");
            var coins = Count("coins");
            Pointer.Click(Launch.Part<GUIList>(market, "itemsImport")[0].gameObject);
            Assert.True(offer.IsBought);
            Assert.Equal(wheat + (int)offer.Count, Count("wheat"));
            Assert.Equal(coins - (int)FestivalManager.Instance.GetBuyPrice(offer).Count, Count("coins"));
            Pointer.Click(Launch.Part<GUIList>(market, "itemsExport")[0].gameObject);
            var load = Window<UILoadGoods>();
            Assert.True(load.IsOpened);
            load.SetItem(new Item(ItemDatabase.instance.GetByName("wheat"), 1));
            Pointer.Click(Launch.Part<Button>(load, "upButton").gameObject);
            Pointer.Click(Launch.Part<Button>(load, "sendOrder").gameObject);
            EngineLoop.RunFrames(2);
            Assert.True(market.IsOpened);
            wheat = Count("wheat");
            Pointer.Click(Launch.Part<Button>(market, "sendOrder").gameObject);
            Assert.Equal(wheat - 2, Count("wheat"));
            var reward = FestivalManager.Instance.RewardCount;
            Assert.True(reward > 0);
            var glade = Glade();
            Assert.True(glade.GetData<ComponentJobQueueData>().SpeedUp());
            EngineLoop.RunFrames(2);
            coins = Count("coins");
            Tap(glade);
            Assert.Equal(coins + reward, Count("coins"));
            Assert.Equal(0, FestivalManager.Instance.RewardCount);
        }
    }
}
