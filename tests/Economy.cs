using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class Economy
    {
        static PlayerItems Items { get { return Player.Current.Items; } }

        static ItemData Get(string name) { return ItemDatabase.instance.GetByName(name); }

        static T Window<T>() where T : WindowBase { return GUIManager.Instance.GetWindow<T>(); }

        static void Start()
        {
            Launch.Boot();
            EngineLoop.Run(5f);
            Assert.True(Player.Current.Loaded);
        }

        [Fact]
        public void J2_LoadAndAutosaveTheProfile()
        {
            Start();
            var path = Application.persistentDataPath;
            Items.AddItem(Items.Coins.id, 77, null, StatisticTag.NONE);
            var coins = Items.ItemCount(Items.Coins.id);
            Launch.BreakTutorials();
            EngineLoop.Pause(true);
            Assert.True(PlayerPrefs.HasKey("data_0"));
            Application.persistentDataPath = path;
            Game.Boot();
            EngineLoop.Run(5f);
            Assert.True(Player.Current.Loaded);
            Assert.Equal(coins, Items.ItemCount(Items.Coins.id));
        }

        [Fact]
        public void J4_MigrateOldSaves()
        {
            Start();
            var path = Application.persistentDataPath;
            Launch.BreakTutorials();
            Application.version = "0.9";
            try { Player.Current.Save(true); }
            finally { Application.version = "1.0"; }
            Application.persistentDataPath = path;
            Game.Boot();
            EngineLoop.Run(5f);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
            var coins = Items.ItemCount(Items.Coins.id);
            var take = Window<UIDialog>().Buttons.GetComponentsInChildren<UIDialogButton>().First(b => b.Text.text == "Take");
            Pointer.Click(take.Button.gameObject);
            Assert.Equal(coins + 50, Items.ItemCount(Items.Coins.id));
        }

        [Fact]
        public void J5_LevelUp()
        {
            Start();
            var level = Player.Current.level;
            var main = UIMainInterface.MainInterface;
            Items.AddItem(ItemDatabase.instance.expId, PlayerExperience.maxExp - 5, null, StatisticTag.NONE);
            EngineLoop.Run(2f);
            Assert.False(Window<UILevelUpInterface>().IsOpened);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(3f);
            Assert.Equal(level + 1, Player.Current.level);
            Assert.Equal((level + 1).ToString(), Launch.Part<Text>(main.expSlider, "levelText").text);
            var window = Window<UILevelUpInterface>();
            Assert.True(window.IsOpened);
            Assert.Equal((level + 1).ToString(), Launch.Part<Text>(window, "levelText").text);
            Assert.Equal(2, window.GetComponentsInChildren<NewItemsPrefab>().Length);
            Assert.True(Player.Current.IsNewBuilding(EntityDatabase.instance["dairy"].id));
            Assert.Equal(ShopWindow.instance.GetCountOfNew().ToString(), Launch.Part<Text>(main, "newItemsInShopCountText").text);
            Assert.True(Launch.Part<Text>(main, "newItemsInShopCountText").transform.parent.gameObject.activeSelf);
            var coins = Items.ItemCount(Items.Coins.id);
            Pointer.Click(Launch.Part<Button>(window, "takeRewardButton").gameObject);
            Assert.False(window.IsOpened);
            Assert.Equal(coins + PlayerExperience.BasicReward(level + 1)[0].Count, Items.ItemCount(Items.Coins.id));
            EngineLoop.Run(3f);
            Assert.Equal(Items.ItemCount(Items.Coins.id).ToString(), Launch.Part<Text>(main, "coinsCountText").text);
        }

        [Fact]
        public void J8_HoldItemsWithinStorageCapacity()
        {
            Start();
            var wheat = Get("wheat");
            Assert.False(Items.AddItem(wheat.id, Items.MaxCapacity, null, StatisticTag.NONE));
            Assert.True(Window<UIExtendStorageInterface>().IsOpened);
            Items.AddItems(new List<Item> { new Item(Get("hammer"), 1), new Item(Get("nail"), 1) }, null, StatisticTag.NONE);
            var size = Items.Size;
            Assert.True(Items.TryUpgrade());
            Assert.Equal(size + 20, Items.Size);
            Assert.Equal(0, Items.ItemCount(Get("hammer").id));
            Assert.False(Items.TryUpgrade());
        }

        [Fact]
        public void J9_PayOrBuyTheShortfall()
        {
            Start();
            var bread = Get("bread");
            var gems = Items.ItemCount(Items.Gems.id);
            var price = new List<Item> { new Item(bread, 3) };
            var cost = Payment.GetShortageHardPrice(price);
            var paid = false;
            Payment.Pay(price, StatisticTag.NONE, () => paid = true, null, null);
            var window = Window<UINeedResourcesInterface>();
            Assert.True(window.IsOpened);
            var ok = (Button)typeof(UINeedItem).GetField("okButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            Pointer.Click(ok.gameObject);
            EngineLoop.RunFrames(2);
            Assert.True(paid);
            Assert.True(cost > 0);
            Assert.Equal(gems - cost, Items.ItemCount(Items.Gems.id));
        }

        [Fact]
        public void J9_TooFewCoinsOpensTheBank()
        {
            Start();
            var coins = Items.ItemCount(Items.Coins.id);
            var declined = false;
            Payment.Pay(new Item(ItemDatabase.instance.basicCurrency, coins + 1), StatisticTag.NONE, null, () => declined = true, null);
            Assert.True(declined);
            Assert.True(Window<UIBank>().IsOpened);
            Assert.Equal(coins, Items.ItemCount(Items.Coins.id));
        }

        [Fact]
        public void J10_SpeedUpPriceFromSecondsLeft()
        {
            Start();
            Assert.Equal(1, GamePricing.SpeedUpPrice(Clocks.time + 30));
            Assert.Equal(10, GamePricing.SpeedUpPrice(Clocks.time + 1800));
            Assert.Equal(0, GamePricing.SpeedUpPrice(Clocks.time));
        }

        [Fact]
        public void J12_BonusDrops()
        {
            Start();
            Assert.Contains("bakery", ToolsDropper.GetDropperInfo(Get("hammer").id).Keys);
            Assert.Empty(ToolsDropper.GetDropperInfo(Get("bread").id).Keys);
        }

        [Fact]
        public void J16_BuyRules()
        {
            Start();
            var bakery = (EntityData)EntityDatabase.instance.entries.Find(e => e.name == "bakery");
            Assert.Equal(EntityData.CanBuyResult.Success, bakery.CanBuy(Player.Current).Type);
            var result = EntityData.CanBuyResult.Success;
            Assert.Null(bakery.GetPackLast(ref result, 0, 0, 0));
            Assert.Equal(EntityData.CanBuyResult.FailInsufficientLevel, result);
        }
    }
}
