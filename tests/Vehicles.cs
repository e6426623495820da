using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class Vehicles
    {
        static void Loaded()
        {
            Launch.Boot();
            EngineLoop.Run(5f);
            Assert.True(Player.Current.Loaded);
        }

        [Fact]
        public void J56_SoundAndMusic()
        {
            Loaded();
            AudioController.Played.Clear();
            Player.Current.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 10, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Assert.Contains("coins_get", AudioController.Played);
            SoundManager.ToggleMusic(false);
            EngineLoop.Run(2f);
            Assert.Equal(0f, AudioController.GetCategory("Music").Volume);
            SoundManager.ToggleSound(false);
            AudioController.Played.Clear();
            Player.Current.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 10, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Assert.Empty(AudioController.Played);
            Assert.Equal(0f, AudioController.GetCategory("SFX").Volume);
            SoundManager.ToggleMusic(true);
            SoundManager.ToggleSound(true);
            Assert.Equal(1, PlayerPrefs.GetInt("Music"));
        }

        [Fact]
        public void J48_Clickers()
        {
            Launch.Play();
            EngineLoop.Run(8f);
            var clicker = ClickerObject.Existing.Find(c => c.IsClickable);
            Assert.NotNull(clicker);
            var exp = Launch.Count("exp");
            var mushrooms = Launch.Count("mushroom");
            Launch.Tap(clicker.transform.position);
            Assert.True(Launch.Count("exp") > exp);
            Assert.Equal(mushrooms + 1, Launch.Count("mushroom"));
            Assert.Equal(1, Player.Current.Clickers.GetClicks(ClickerManager.Instance.temps[0]));
            EngineLoop.Run(2f);
            Assert.DoesNotContain(clicker, ClickerObject.Existing);
            var bushes = Player.Current.Entities.GetEntities<EntityClicker>();
            Assert.True(bushes.Count == 2 && bushes.TrueForAll(b => b.IsActive));
            var berries = Launch.Count("berries");
            foreach (var bush in bushes) Launch.Tap(bush);
            Assert.Equal(berries + 2, Launch.Count("berries"));
            var group = ClickerManager.Instance.FindGroup(bushes[0].EntityData);
            Assert.Equal(2, Player.Current.Clickers.GetClicks(group));
            Assert.False(bushes.Exists(b => b.IsActive));
            Player.Current.Save(true);
            Start.Game.Boot();
            EngineLoop.Run(5f);
            bushes = Player.Current.Entities.GetEntities<EntityClicker>();
            Assert.Equal(1, Player.Current.Clickers.GetClicks(ClickerManager.Instance.FindGroup(bushes[0].EntityData)));
            Assert.Single(bushes.FindAll(b => b.IsActive));
        }

        [Fact]
        public void J50_PrizeRoulette()
        {
            Launch.Play();
            Launch.Tap(Player.Current.Entities.GetEntity("casino"));
            var roulette = Launch.Window<UIRoulette>();
            Assert.True(roulette.IsOpened);
            EngineLoop.Run(1f);
            var gems = Launch.Count("gems");
            Launch.Click(roulette, "rollButton");
            var shortage = Launch.Window<UINeedResourcesInterface>();
            Assert.True(shortage.IsOpened);
            var price = int.Parse(Launch.Part<UnityEngine.UI.Text>(shortage, "priceText").text);
            Assert.True(price > 0);
            Launch.Click(shortage, "okButton");
            Assert.Equal(gems - price, Launch.Count("gems"));
            Assert.Equal(1, Launch.Count("chips"));
            Assert.True(UIRoulette.rolling);
            Launch.Click(roulette, "closeButton");
            Assert.True(roulette.IsOpened);
            EngineLoop.Run(15f);
            Assert.False(UIRoulette.rolling);
            var prize = UIRouletteSector.CurrentlySelected.myItem;
            Player.Current.Save(true);
            Launch.Restart();
            EngineLoop.Run(5f);
            Launch.Tap(Player.Current.Entities.GetEntity("casino"));
            roulette = Launch.Window<UIRoulette>();
            Assert.True(roulette.IsOpened);
            var before = Player.Current.Items.ItemCount(prize.id);
            Launch.Click(roulette, "rollButton");
            Assert.Equal(0, Launch.Count("chips"));
            Assert.Equal(before + prize.Count, Player.Current.Items.ItemCount(prize.id));
        }

        [Fact]
        public void J32_KeepAnimalsInYards()
        {
            Loaded();
            var yard = (EntityYard)Player.Current.Entities.GetEntities(typeof(EntityYard))[0];
            Assert.Equal(yard.MinUnits, yard.Units.Count);
            Assert.True(yard.MinUnits > 0);
            var cow = yard.Units[0];
            Assert.Same(yard, cow.Yard);
            Player.Current.Items.AddItem(ItemDatabase.instance.GetByName("wheat").id, 1, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            cow.Feed();
            Assert.True(cow.GetData<ComponentJobQueueData>().GotJob());
            AudioController.Played.Clear();
            EngineLoop.Run(12f);
            Assert.Contains("cow_moo", AudioController.Played);
        }

        [Fact]
        public void J30_WalkersAndCars()
        {
            Loaded();
            EngineLoop.Run(3f);
            var car = CarSpawner.Instance.Existing[0];
            Assert.True(car.IsMoving);
            var from = car.transform.position;
            EngineLoop.Run(1f);
            Assert.NotEqual(from, car.transform.position);
            EngineLoop.Run(4f);
            Assert.NotEmpty(Player.Current.Entities.GetEntities<EntityCitizen>());
        }

        [Fact]
        public void J31_ServeCitizensAndCustomers()
        {
            Loaded();
            Launch.BreakTutorials();
            EngineLoop.Run(12f);
            var citizen = Player.Current.Entities.GetEntities<EntityCitizen>().Find(c => c.Quest != null);
            Assert.NotNull(citizen);
            var items = Player.Current.Items;
            var mobs = GUIManager.Instance.GetWindow<UIMobsInterface>();
            citizen.GetViewComponentInChildren<MapObject>().OnTap();
            Assert.True(mobs.IsOpened);
            EngineLoop.Run(1f);
            var camera = GameCamera.instance.transform.position;
            Pointer.Click(mobs.showItemButton.gameObject);
            EngineLoop.Run(1f);
            Assert.False(mobs.IsOpened);
            Assert.NotEqual(camera, GameCamera.instance.transform.position);
            var coins = items.ItemCount(ItemDatabase.instance.basicCurrencyId);
            Serve(citizen.Quest, mobs, () => citizen.GetViewComponentInChildren<MapObject>().OnTap());
            Assert.Null(citizen.Quest);
            Assert.True(items.ItemCount(ItemDatabase.instance.basicCurrencyId) > coins);
            var girl = Player.Current.Entities.GetEntity<EntityGirl>();
            girl.CurrentEntityState = EntityState.BROKEN;
            Serve(girl.Quest, mobs, () => girl.GetViewComponentInChildren<MapObject>().OnTap());
            Assert.Equal(EntityState.UPGRADE, girl.CurrentEntityState);
            Assert.Equal(EntityState.IDLE, Player.Current.Entities.GetEntity<EntityCat>().CurrentEntityState);
            var customers = Player.Current.Entities.GetEntities<EntityCustomer>();
            Assert.Equal(2, customers.FindAll(c => c.IsWaitingForQuest).Count);
            var customer = customers.Find(c => c.IsWaitingForQuest);
            Serve(customer.Quest, GUIManager.Instance.GetWindow<UIShopInTouristZoneInterface>(), () => UIShopInTouristZoneInterface.Show(customer));
            Assert.Null(customer.Quest);
            Assert.Single(customers.FindAll(c => c.IsWaitingForQuest));
            EngineLoop.Run(8f);
            Assert.Equal(2, customers.FindAll(c => c.IsWaitingForQuest).Count);
        }

        /// <summary>Gives the quest's items, opens the window and drags the first needed item in.</summary>
        static void Serve(Mimenia.SDK.Quests.QuestInfo quest, WindowBase window, System.Action open)
        {
            foreach (var task in quest.tasks)
                Player.Current.Items.AddItem(task.itemID, task.itemCount, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            open();
            EngineLoop.Run(1f);
            Pointer.Press(window.GetComponentInChildren<DragItemPrefab>().gameObject, new Vector2(100, 300));
            Pointer.Move(new Vector2(110, 300));
            Pointer.Move(new Vector2(500, 300));
            Pointer.Release();
            Assert.False(window.IsOpened);
        }

        [Fact]
        public void J49_ClearGarbage()
        {
            Launch.Play();
            var garbage = (EntityGarbage)Player.Current.Entities.GetEntity("stones");
            var items = Player.Current.Items;
            var shovel = ItemDatabase.instance.GetByName("shovel");
            Sweep(garbage);
            Assert.True(GUIManager.Instance.GetWindow<UINeedResourcesInterface>().IsOpened);
            Assert.Equal(2, garbage.Lives);
            Launch.Click(GUIManager.Instance.GetWindow<UINeedResourcesInterface>(), "closeButton");
            items.AddItem(shovel.id, 3, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Sweep(garbage);
            Assert.Equal(1, garbage.Lives);
            Assert.Equal(2, items.ItemCount(shovel.id));
            Sweep(garbage);
            EngineLoop.Run(1f);
            Assert.Equal(1, items.ItemCount(shovel.id));
            Assert.DoesNotContain(garbage, Player.Current.Entities.GetEntities(typeof(EntityGarbage)));
            var chest = (EntityHeartChest)Player.Current.Entities.GetEntities(typeof(EntityHeartChest))[0];
            items.AddItem(ItemDatabase.instance.heart.id, 5, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            var coins = items.ItemCount(ItemDatabase.instance.basicCurrencyId) + items.ItemCount(ItemDatabase.instance.bankCurrency.id);
            Launch.Tap(chest);
            Pointer.Click(GUIManager.Instance.GetWindow<UIChestWindow>().transform.Find("okButton").gameObject);
            Assert.Equal(4, items.ItemCount(ItemDatabase.instance.heart.id));
            Assert.True(items.ItemCount(ItemDatabase.instance.basicCurrencyId) + items.ItemCount(ItemDatabase.instance.bankCurrency.id) > coins);
            Assert.False(chest.IsAvailable);
            Assert.Equal(3, (int)chest.Price.Count);
            EngineLoop.Run(2f);
            Assert.NotNull(chest.GetViewComponent<TentGenerator>());
            chest.GetViewComponent<MapObject>().OnTap();
            Pointer.Click(GUIManager.Instance.GetWindow<UIProgressInterface>().transform.Find("speedUpButton").gameObject);
            EngineLoop.Run(3f);
            Assert.NotNull(chest.GetViewComponent<ClickerObject>());
            var platform = (EntityPlatform)Player.Current.Entities.GetEntities(typeof(EntityPlatform))[0];
            platform.CollectDrop();
            EngineLoop.Run(4f);
            Assert.False(System.Array.Exists(platform.Presents, p => p.gameObject.activeSelf));
        }

        /// <summary>Taps the garbage, which opens its window with the tool, and drags the tool from the window onto the garbage.</summary>
        static void Sweep(EntityBase garbage)
        {
            Launch.Tap(garbage);
            var window = GUIManager.Instance.GetWindow<UIGarbageInterface>();
            Assert.True(window.IsOpened);
            Assert.Same(garbage, window.GetTargets()[0]);
            Pointer.Press(window.GetComponentInChildren<DragItemPrefab>().gameObject, new Vector2(100, 300));
            Pointer.Move(new Vector2(110, 300));
            Pointer.Move(GameCamera.instance.camera.WorldToScreenPoint(garbage.ViewObject.transform.position));
            EngineLoop.RunFrames(2);
            Pointer.Release();
            EngineLoop.Frame();
        }

        [Fact]
        public void J36_HelicopterDeliveryOrders()
        {
            Loaded();
            var pad = (EntityDelivery)Player.Current.Entities.GetEntities(typeof(EntityDelivery))[0];
            Assert.NotNull(pad.Vehicle);
            var order = pad.CarQuests[0];
            var items = Player.Current.Items;
            foreach (var need in order.NeededItemQuest())
                items.AddItem(need.id, (int)need.Count, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Payment.Pay(order.NeededItemQuest(), StatisticTag.GUIDelivery, () => { pad.ActiveCarQuest = order; pad.StartQuest(); }, null, null);
            Assert.True(pad.NextArriveTime > 0);
            var coins = items.ItemCount(ItemDatabase.instance.basicCurrencyId);
            EngineLoop.Run(pad.NextArriveTime - Clocks.time + 30);
            Assert.True(pad.CanTakeReward);
            pad.TakeCarReward();
            Assert.True(items.ItemCount(ItemDatabase.instance.basicCurrencyId) > coins);
        }

        [Fact]
        public void RouletteRefusesASpinWithoutChips()
        {
            Loaded();
            var items = Player.Current.Items;
            items.RemoveItem(ItemDatabase.instance.casinoCurrencyId, items.ItemCount(ItemDatabase.instance.casinoCurrencyId), null, StatisticTag.DROP);
            var roulette = WindowBase.Open<UIRoulette>();
            EngineLoop.Run(1f);
            Pointer.Click(roulette.transform.Find("rollButton").gameObject);
            EngineLoop.Frame();
            Assert.False(UIRoulette.rolling);
            Assert.False(roulette.IsOpened);
        }
    }
}
