/*
 * End-to-end tests that boot the game, advance it in simulated engine time through EngineLoop, act
 * as the player with Pointer presses, drags and clicks and with Launch helpers, then assert on
 * item counts, entities and the text of GUIManager windows. The state is global (Player.Current,
 * the databases and the window singletons), so each step runs engine time or frames before the
 * next reads it. The save tests pause the engine to write a profile, put the data path back and
 * call Boot(true) to reload it.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;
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
        /// <summary>
        /// Reads Player.Current on every access, so after a reboot it refers to the newly loaded
        /// player rather than the one from before.
        /// </summary>
        static PlayerItems Items { get { return Player.Current.Items; } }

        static ItemData Get(string name) { return ItemDatabase.instance.GetByName(name); }

        /// <summary>The good the first day's tutorial asks the player to collect.</summary>
        static ItemData QuestGood { get { return Get("wheat"); } }

        static T Window<T>() where T : WindowBase { return GUIManager.Instance.GetWindow<T>(); }

        /// <summary>
        /// Boots and runs five seconds of engine time, then requires the profile to be loaded
        /// before a test touches Player.Current.
        /// </summary>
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
            // The data path read now is restored just before Boot(true), so the reload reads the
            // folder the first run used.
            var path = Application.persistentDataPath;
            Items.AddItem(Items.Coins.id, 77, null, StatisticTag.NONE);
            var coins = Items.ItemCount(Items.Coins.id);
            Launch.BreakTutorials();
            // Pausing is expected to write the autosave; the next assert looks for the data_0 key
            // in PlayerPrefs.
            EngineLoop.Pause(true);
            Assert.True(PlayerPrefs.HasKey("data_0"));
            Application.persistentDataPath = path;
            Launch.Boot(true);
            EngineLoop.Run(5f);
            Assert.True(Player.Current.Loaded);
            Assert.Equal(coins, Items.ItemCount(Items.Coins.id));
        }

        /// <summary>The player long-presses a building and drags it to a place on the ground, then taps the empty ground to confirm.</summary>
        static void Move(EntityBase entity, Vector3 to)
        {
            var camera = GameCamera.instance;
            Launch.WaitClear(entity.ViewObject.transform.position, entity.ViewObject.transform);
            // The press on the camera object at the building's screen point is held for 1.5 s of
            // engine time for the long press, then moved and released over the target; the click
            // on the camera object confirms, and two frames let the placement apply.
            Pointer.Press(camera.gameObject, camera.camera.WorldToScreenPoint(entity.ViewObject.transform.position));
            EngineLoop.Run(1.5f);
            Pointer.Move(camera.camera.WorldToScreenPoint(to));
            Pointer.Release();
            Pointer.Click(camera.gameObject);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void J4_MigrateOldSaves()
        {
            Launch.Play();
            // The old version's player has played the first day through, holds horseshoes, has moved the bakery and put the field on its lot.
            Items.AddItem(QuestGood.id, 10, null, StatisticTag.NONE);
            EngineLoop.Run(2f);
            Launch.BreakTutorials();
            var path = Application.persistentDataPath;
            Items.AddItem(Get("horseshoe").id, 3, null, StatisticTag.NONE);
            var bakery = Player.Current.Entities.GetEntity("bakery");
            // The bakery's starting spot is kept so the field can be moved onto it and checked
            // there after the reload.
            var home = bakery.ViewObjectWorldPosition;
            Move(bakery, new Vector3(10.5f, 0, 10.5f));
            Move(Player.Current.Entities.GetEntity("field"), home);
            Assert.Equal(new Vector3(10.5f, 0, 10.5f), bakery.ViewObjectWorldPosition);
            // The save is written as version 0.9, and finally restores 1.0 even if Pause throws,
            // so the reload runs as 1.0 over an older save.
            Application.version = "0.9";
            try { EngineLoop.Pause(true); }
            finally { Application.version = "1.0"; }
            Application.persistentDataPath = path;
            Launch.Boot(true);
            EngineLoop.Run(5f);
            Launch.BreakTutorials(); // the lessons, broken before the save, start again and open the shop
            Launch.Click(Window<ShopWindow>(), "closeButton");
            // Counts are taken before the update dialog's two buttons; after both, 50 more coins,
            // three more hammers and no horseshoes are expected.
            var coins = Items.ItemCount(Items.Coins.id);
            var hammers = Items.ItemCount(Get("hammer").id);
            Press("Take");
            Press("Exchange");
            Assert.Equal(coins + 50, Items.ItemCount(Items.Coins.id));
            Assert.Equal(hammers + 3, Items.ItemCount(Get("hammer").id));
            Assert.Equal(0, Items.ItemCount(Get("horseshoe").id));
            Assert.True(Player.Current.Quests.IsComplete(QuestDatabase.Instance.entries.OfType<QuestData>().First(q => q.name == "quest_first_harvest")));
            bakery = Player.Current.Entities.GetEntity("bakery");
            var field = Player.Current.Entities.GetEntity("field");
            // The bakery must have left 10.5, 0, 10.5 for a spot where Map.CheckFreeSpace holds,
            // while the field keeps the bakery's starting spot.
            Assert.NotEqual(new Vector3(10.5f, 0, 10.5f), bakery.ViewObjectWorldPosition);
            Assert.True(Map.CheckFreeSpace(bakery.GetViewComponent<MapObject>(), bakery.ViewObjectWorldPosition));
            Assert.Equal(home, field.ViewObjectWorldPosition);
            Assert.Null(Player.Current.Entities.GetEntity("billboard"));
            Assert.Single(Player.Current.Entities.GetEntitiesInStorage(EntityCategory.Administration));
            Assert.True(TheRoad.Instance.HavePoint(new Vector2(9, -9)));
        }

        /// <summary>The player taps the button of the update dialog that shows it.</summary>
        static void Press(string button)
        {
            // Runs one second so the dialog can open, then clicks the button whose label equals
            // the given text; First throws if none matches.
            var dialog = Window<UIDialog>();
            EngineLoop.Run(1f);
            Assert.True(dialog.IsOpened);
            Pointer.Click(dialog.Buttons.GetComponentsInChildren<UIDialogButton>().First(b => b.Text.text == button).Button.gameObject);
            EngineLoop.RunFrames(3);
        }

        [Fact]
        public void J5_LevelUp()
        {
            Start();
            var level = Player.Current.level;
            var main = UIMainInterface.MainInterface;
            // Five short of maxExp, so the level-up window stays shut; only after the tutorial's
            // Next button and three seconds is the level one higher.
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
            // The new level shows two new-item entries and marks the dairy as new, and the shop
            // badge shows GetCountOfNew with its parent active.
            Assert.Equal(2, window.GetComponentsInChildren<NewItemsPrefab>().Length);
            Assert.True(Player.Current.IsNewBuilding(EntityDatabase.instance["dairy"].id));
            Assert.Equal(ShopWindow.instance.GetCountOfNew().ToString(), Launch.Part<Text>(main, "newItemsInShopCountText").text);
            Assert.True(Launch.Part<Text>(main, "newItemsInShopCountText").transform.parent.gameObject.activeSelf);
            var coins = Items.ItemCount(Items.Coins.id);
            Pointer.Click(Launch.Part<Button>(window, "takeRewardButton").gameObject);
            Assert.False(window.IsOpened);
            // The coin reward is taken as the first entry of BasicReward for the new level; the
            // counter text catches up after three seconds.
            Assert.Equal(coins + PlayerExperience.BasicReward(level + 1)[0].Count, Items.ItemCount(Items.Coins.id));
            EngineLoop.Run(3f);
            Assert.Equal(Items.ItemCount(Items.Coins.id).ToString(), Launch.Part<Text>(main, "coinsCountText").text);
        }

        [Fact]
        public void J8_HoldItemsWithinStorageCapacity()
        {
            Launch.Play();
            // One hammer and one nail are the two costs of the first extension, shown as 1/1;
            // paying them leaves 0/2 for the next one, which then fails.
            Items.AddItems(new List<Item> { new Item(Get("hammer"), 1), new Item(Get("nail"), 1) }, null, StatisticTag.NONE);
            var size = Items.Size;
            // Filling the store to MaxCapacity with wheat is refused and opens the extension
            // window naming Items.NextSize.
            Assert.False(Items.AddItem(Get("wheat").id, Items.MaxCapacity, null, StatisticTag.NONE));
            var window = Window<UIExtendStorageInterface>();
            Assert.True(window.IsOpened);
            Assert.Equal("Increase space to " + Items.NextSize, Launch.Part<Text>(window, "text").text);
            Assert.Equal(new[] { "1/1", "1/1" }, window.GetComponentsInChildren<BuyItemPrefab>().Select(c => Launch.Part<Text>(c, "countText").text));
            Launch.Click(window, "extendButton");
            Assert.Equal(size + 20, Items.Size);
            Assert.Equal(0, Launch.Count("hammer"));
            // With no tools left the second extension leaves Size at size + 20 and opens the
            // shortfall window instead.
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
            // Tapping the broken mill opens a window with one missing item at 0/1 and a positive
            // gem price for it.
            Launch.Tap(mill);
            var window = Window<UIDefaultNeedItem>();
            Assert.True(window.IsOpened);
            var card = Assert.Single(window.GetComponentsInChildren<BuyItemPrefab>());
            Assert.Equal("0/1", Launch.Part<Text>(card, "countText").text);
            var cost = int.Parse(Launch.Part<Text>(card, "price").text);
            Assert.True(cost > 0);
            // Confirming without the item opens the shortfall window at the same price; paying
            // spends exactly that many gems and starts the repair, done within 20 s.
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
            // Each pass records the gems, overflows storage and pays for an extension; the loop
            // stops on the first pass whose payment left the gems unchanged, and the bank is then
            // expected open.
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
            // 30 s left costs 1 gem, 1800 s costs 10, and no time left costs nothing.
            Assert.Equal(1, GamePricing.SpeedUpPrice(Clocks.time + 30));
            Assert.Equal(10, GamePricing.SpeedUpPrice(Clocks.time + 1800));
            Assert.Equal(0, GamePricing.SpeedUpPrice(Clocks.time));
            // The second field at 4, 0, 4 joins the one the game starts with, giving the two
            // fields asserted next.
            Launch.Buy("field", 1, new Vector3(4, 0, 4));
            var fields = Player.Current.Entities.GetEntities<EntityFarmField>().ToArray();
            Assert.Equal(2, fields.Length);
            Launch.Tap(fields[0]);
            Launch.Drag(Launch.Card(Window<UIFarm>(), Get("wheat").id), fields);
            Assert.All(fields, f => Assert.True(f.IsWorking()));
            Launch.Tap(fields[1]);
            var progress = Window<UIProgressInterface>();
            Assert.True(progress.IsOpened);
            // Both fields can be sped up at once, priced as SpeedUpPrice over both job lists;
            // paying takes that many gems, makes both ready and plays a castSuccess effect.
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
            Launch.Play();
            var hammer = ToolsDropper.GetDropperInfo(Get("hammer").id).Info;
            // The bakery drops a hammer with chance 0.5, checked to three decimals, while bread
            // has no drop entries.
            Assert.Equal(0.5f, hammer.First(k => k.Key == "bakery").Chance, 3);
            Assert.Empty(ToolsDropper.GetDropperInfo(Get("bread").id).Keys);
            var tools = Launch.Count("hammer") + Launch.Count("nail");
            var bakery = Player.Current.Entities.GetEntity("bakery");
            Launch.Tap(bakery);
            var factory = Window<UIFactory>();
            // Bread is made over 32 s, then the card with id -1 is dragged onto the bakery;
            // exactly one more hammer or nail is expected afterwards.
            Launch.Drag(Launch.Card(factory, Get("bread").id), bakery);
            EngineLoop.Run(32f);
            Launch.Tap(bakery);
            Launch.Drag(Launch.Card(factory, -1), bakery);
            EngineLoop.Run(1f);
            Assert.Equal(tools + 1, Launch.Count("hammer") + Launch.Count("nail"));
        }

        /// <summary>The player drags a shop card out onto the map.</summary>
        static void Buy(ShopItem card)
        {
            Pointer.Drag(card.gameObject, new Vector2(100, 300), new Vector2(900, 300));
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void J16_BuyRules()
        {
            Launch.Play();
            Launch.BreakTutorials();
            // While the buildings it needs are missing, the fountain card says so, and a drop
            // builds nothing and leaves the shop open.
            var fountain = Launch.ShopCard("fountain", 2);
            Assert.Contains("Build the buildings it needs first", Launch.Part<Text>(fountain, "descriptionText").text);
            Buy(fountain);
            Assert.Empty(Player.Current.Entities.GetEntities<EntityBuilder>());
            Assert.True(Window<ShopWindow>().IsOpened);
            Buy(Launch.ShopCard("house", 0));
            // A second house meets the need: the warning text is disabled and one fountain is
            // built; after that the card shows the localized limit message and further drops add
            // none.
            Assert.Equal(2, Player.Current.Entities.GetEntities(EntityDatabase.instance["house"]).Count);
            fountain = Launch.ShopCard("fountain", 2);
            Assert.False(Launch.Part<Text>(fountain, "descriptionText").enabled);
            Buy(fountain);
            Assert.Single(Player.Current.Entities.GetEntities(EntityDatabase.instance["fountain"]));
            fountain = Launch.ShopCard("fountain", 2);
            Assert.Equal("FailLimitReached".Localize(), Launch.Part<Text>(fountain, "saledText").text);
            Buy(fountain);
            Assert.Single(Player.Current.Entities.GetEntities(EntityDatabase.instance["fountain"]));
        }

        [Fact]
        public void WithoutRoomForPeopleTheShopAsksForAdministration()
        {
            Launch.Play();
            Launch.BreakTutorials();
            Items.AddItem(ItemDatabase.instance.expId, 1500, null, StatisticTag.NONE);
            EngineLoop.Run(1f);
            Launch.Click(Window<UILevelUpInterface>(), "closeButton");
            EngineLoop.Run(1f);
            Assert.Equal(100, Player.Current.Population.Limit);
            // Dropping the storage button on the town hall and confirming the move window,
            // skipping the UISaleBuilding subclass, stores it and brings the limit from 100 to 0.
            Warehouse.DropOn<InStorageHousesButton>(Player.Current.Entities.GetEntity("town_hall"));
            Warehouse.Ok(GUIManager.Instance.GetComponentsInChildren<UIMoveBuildingsInStorage>(true).First(w => !(w is UISaleBuilding)));
            Assert.Equal(0, Player.Current.Population.Limit);
            var house = Launch.ShopCard("house", 0);
            // With no room for residents the house card shows its attention image, and buying it
            // opens the no-room message with no builder placed.
            Assert.True(Launch.Part<GameObject>(house, "attentionImage").activeSelf);
            Buy(house);
            EngineLoop.Run(1f);
            var message = Window<NeedPeopleMessages>();
            Assert.True(message.IsOpened);
            Assert.Equal("No room for more residents", Launch.Part<Text>(message, "titleText").text);
            Assert.Equal("Build an administration building to house more residents", Launch.Part<Text>(message, "desText").text);
            Assert.Empty(Player.Current.Entities.GetEntities<EntityBuilder>());
        }
    }
}
