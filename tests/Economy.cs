using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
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
            Launch.Boot(true);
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
            Launch.Boot(true);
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
            Launch.Play();
            Items.AddItems(new List<Item> { new Item(Get("hammer"), 1), new Item(Get("nail"), 1) }, null, StatisticTag.NONE);
            var size = Items.Size;
            Assert.False(Items.AddItem(Get("wheat").id, Items.MaxCapacity, null, StatisticTag.NONE));
            var window = Window<UIExtendStorageInterface>();
            Assert.True(window.IsOpened);
            Assert.Equal(new[] { "1/1", "1/1" }, window.GetComponentsInChildren<BuyItemPrefab>().Select(c => Launch.Part<Text>(c, "countText").text));
            Launch.Click(window, "extendButton");
            Assert.Equal(size + 20, Items.Size);
            Assert.Equal(0, Launch.Count("hammer"));
            Assert.False(Items.AddItem(Get("wheat").id, Items.MaxCapacity, null, StatisticTag.NONE));
            Assert.Equal(new[] { "0/2", "0/2" }, window.GetComponentsInChildren<BuyItemPrefab>().Select(c => Launch.Part<Text>(c, "countText").text));
            Launch.Click(window, "extendButton");
            Assert.Equal(size + 20, Items.Size);
            Assert.True(Window<UINeedResourcesInterface>().IsOpened);
        }

        [Fact]
        public void J9_PayOrBuyTheShortfall()
        {
            Launch.Play();
            var mill = (EntityRepairable)Player.Current.Entities.GetEntities().First(e => e.EntityData.name == "mill");
            var gems = Launch.Count("gems");
            Launch.Tap(mill);
            var window = Window<UIDefaultNeedItem>();
            Assert.True(window.IsOpened);
            var card = Assert.Single(window.GetComponentsInChildren<BuyItemPrefab>());
            Assert.Equal("0/1", Launch.Part<Text>(card, "countText").text);
            var cost = int.Parse(Launch.Part<Text>(card, "price").text);
            Assert.True(cost > 0);
            Launch.Click(window, "okButton");
            var shortfall = Window<UINeedResourcesInterface>();
            Assert.True(shortfall.IsOpened);
            Assert.Equal(cost.ToString(), Launch.Part<Text>(shortfall, "priceText").text);
            Launch.Click(shortfall, "okButton");
            Assert.Equal(gems - cost, Launch.Count("gems"));
            Assert.True(mill.IsRepairing);
            EngineLoop.Run(20f);
            Assert.True(mill.IsRepaired);
        }

        [Fact]
        public void J9_TooFewGemsOpensTheBank()
        {
            Launch.Play();
            int gems;
            do
            {
                gems = Launch.Count("gems");
                Items.AddItem(Get("wheat").id, Items.MaxCapacity, null, StatisticTag.NONE);
                Launch.Click(Window<UIExtendStorageInterface>(), "extendButton");
                Launch.Click(Window<UINeedResourcesInterface>(), "okButton");
            } while (Launch.Count("gems") < gems);
            Assert.True(Window<UIBank>().IsOpened);
            Assert.Equal(gems, Launch.Count("gems"));
        }

        [Fact]
        public void J10_SpeedUpPriceFromSecondsLeft()
        {
            Launch.Play();
            Assert.Equal(1, GamePricing.SpeedUpPrice(Clocks.time + 30));
            Assert.Equal(10, GamePricing.SpeedUpPrice(Clocks.time + 1800));
            Assert.Equal(0, GamePricing.SpeedUpPrice(Clocks.time));
            Launch.Buy("field", 1, new Vector3(4, 0, 4));
            var fields = Player.Current.Entities.GetEntities<EntityFarmField>().ToArray();
            Assert.Equal(2, fields.Length);
            Launch.Tap(fields[0]);
            Launch.Drag(Launch.Card(Window<UIFarm>(), Get("wheat").id), fields);
            Assert.All(fields, f => Assert.True(f.IsWorking()));
            Launch.Tap(fields[1]);
            var progress = Window<UIProgressInterface>();
            Assert.True(progress.IsOpened);
            Assert.Equal("x2", Launch.Part<Text>(progress, "massSpeedupCount").text);
            var price = GamePricing.SpeedUpPrice(fields.Select(f => f.jobs).ToArray());
            Assert.Equal(price.ToString(), Launch.Part<Text>(progress, "massPriceText").text);
            var gems = Items.ItemCount(Items.Gems.id);
            Launch.Click(progress, "massSpeedUpButton");
            EngineLoop.Run(0.5f);
            Assert.Equal(gems - price, Items.ItemCount(Items.Gems.id));
            Assert.All(fields, f => Assert.True(f.IsReady()));
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("castSuccess") && p.isPlaying);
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
