/*
 * Covers figures and small interactions in the town: sound settings, clickers and bushes, the
 * prize roulette, animals in yards, walkers and cars, citizen and customer quests, the girl and
 * her cat, garbage, chests and platforms, and helicopter delivery. Each test plays through taps,
 * drags and engine time, then checks item counts, entity states and windows. Three helpers share
 * the input steps: TapFigure taps above a walker's root, Serve gives a quest's items and drags the
 * first item into its window, and Sweep drags the garbage tool onto a garbage entity.
 */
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
        [Fact]
        public void J56_SoundAndMusic()
        {
            Launch.Play(65f);
            AudioController.Played.Clear();
            var house = Player.Current.Entities.GetEntity("house");
            Launch.Tap(house);
            EngineLoop.Run(1f);
            // Tapping the house collects coins and plays "coins_get". Dragging the bread card onto
            // the bakery plays "bake".
            Assert.Contains("coins_get", AudioController.Played);
            var bakery = Player.Current.Entities.GetEntity("bakery");
            Launch.Tap(bakery);
            Launch.Drag(Launch.Card(Launch.Window<UIFactory>(), ItemDatabase.instance.GetByName("bread").id), bakery);
            Assert.Contains("bake", AudioController.Played);
            Launch.Click(UIMainInterface.MainInterface, "settingsButton");
            var settings = Launch.Window<UISettingsInterface>();
            Launch.Click(settings, "musicButton");
            // The music button brings the Music category to volume 0 within two seconds. The sound
            // button sets SFX to 0.
            EngineLoop.Run(2f);
            Assert.Equal(0f, AudioController.GetCategory("Music").Volume);
            Launch.Click(settings, "soundButton");
            Assert.Equal(0f, AudioController.GetCategory("SFX").Volume);
            AudioController.Played.Clear();
            Launch.Buy("flowers", 2, house.ViewObjectWorldPosition + new Vector3(2.5f, 0, 0.5f));
            Assert.NotNull(Player.Current.Entities.GetEntity("flowers"));
            // While sound is off, buying flowers plays no coins-spend sound.
            Assert.DoesNotContain("coins_spend", AudioController.Played);
            Launch.Click(UIMainInterface.MainInterface, "settingsButton");
            Launch.Click(settings, "musicButton");
            Launch.Click(settings, "soundButton");
            // Pressing both buttons again turns them back on: the Music setting saved in
            // PlayerPrefs is 1, and SFX volume is back to 1.
            Assert.Equal(1, PlayerPrefs.GetInt("Music"));
            Assert.Equal(1f, AudioController.GetCategory("SFX").Volume);
        }

        [Fact]
        public void J48_Clickers()
        {
            Launch.Play();
            EngineLoop.Run(8f);
            var clicker = ClickerObject.Existing.Find(c => c.IsClickable);
            Assert.NotNull(clicker);
            // One tap on a clicker gives experience and exactly one mushroom, and counts one click
            // for the first clicker template. Two seconds later the clicker is gone.
            var exp = Launch.Count("exp");
            var mushrooms = Launch.Count("mushroom");
            Launch.Tap(clicker.transform);
            Assert.True(Launch.Count("exp") > exp);
            Assert.Equal(mushrooms + 1, Launch.Count("mushroom"));
            Assert.Equal(1, Player.Current.Clickers.GetClicks(ClickerManager.Instance.temps[0]));
            EngineLoop.Run(2f);
            Assert.DoesNotContain(clicker, ClickerObject.Existing);
            var bushes = Player.Current.Entities.GetEntities<EntityClicker>();
            // Two bushes must be active. Each tap gives one berry, and their shared group counts 2
            // clicks, after which neither bush is active.
            Assert.True(bushes.Count == 2 && bushes.TrueForAll(b => b.IsActive));
            var berries = Launch.Count("berries");
            foreach (var bush in bushes) Launch.Tap(bush.ViewObject.transform);
            Assert.Equal(berries + 2, Launch.Count("berries"));
            var group = ClickerManager.Instance.FindGroup(bushes[0].EntityData);
            Assert.Equal(2, Player.Current.Clickers.GetClicks(group));
            Assert.False(bushes.Exists(b => b.IsActive));
            Player.Current.Save(true);
            // The saved profile is loaded again. After that the group counts 1 click and exactly
            // one bush is active.
            Launch.Boot(true);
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
            // The price shown in the shortage window is parsed as an int and must be exactly the
            // number of gems taken.
            var price = int.Parse(Launch.Part<UnityEngine.UI.Text>(shortage, "priceText").text);
            Assert.True(price > 0);
            Launch.Click(shortage, "okButton");
            Assert.Equal(gems - price, Launch.Count("gems"));
            // Paying buys one chip and starts the roulette. While it spins, the close button
            // leaves the window open.
            Assert.Equal(1, Launch.Count("chips"));
            Assert.True(UIRoulette.rolling);
            Launch.Click(roulette, "closeButton");
            Assert.True(roulette.IsOpened);
            EngineLoop.Run(15f);
            Assert.False(UIRoulette.rolling);
            // After 15 seconds the wheel has stopped. The selected sector's item is the prize to
            // compare against after reopening.
            var prize = UIRouletteSector.CurrentlySelected.myItem;
            Launch.Return();
            Launch.Tap(Player.Current.Entities.GetEntity("casino"));
            roulette = Launch.Window<UIRoulette>();
            Assert.True(roulette.IsOpened);
            EngineLoop.Run(1f);
            // On reopening, the window shows the same prize with an "x" and its count.
            Assert.True(Item.IsIdentical(prize, roulette.GetCurrentItem()));
            Assert.Equal("x" + prize.Count, Launch.Part<UnityEngine.UI.Text>(roulette, "rewardCount").text);
            var before = Player.Current.Items.ItemCount(prize.id);
            // The roll button now hands out the waiting prize and uses up the chip.
            Launch.Click(roulette, "rollButton");
            Assert.Equal(0, Launch.Count("chips"));
            Assert.Equal(before + prize.Count, Player.Current.Items.ItemCount(prize.id));
        }

        [Fact]
        public void J32_KeepAnimalsInYards()
        {
            Launch.Play();
            Launch.BreakTutorials();
            var yard = (EntityYard)Player.Current.Entities.GetEntities(typeof(EntityYard))[0];
            // The first yard starts with exactly its minimum number of animals, which is 2.
            Assert.Equal(yard.MinUnits, yard.Units.Count);
            Assert.Equal(2, yard.Units.Count);
            var cow = yard.Units[0];
            Assert.Same(yard, cow.Yard);
            var from = cow.ViewObjectWorldPosition;
            EngineLoop.Run(4f);
            Assert.NotEqual(from, cow.ViewObjectWorldPosition);
            // After four seconds the first cow has moved. Every animal stays less than 2 units
            // from the yard's centre.
            Assert.All(yard.Units, c => Assert.True(Vector3.Distance(c.ViewObjectWorldPosition, yard.ViewObjectWorldPosition) < 2f));
            System.Action tapCow = () =>
            {
                // Waits in 0.2-second steps, at most 100 of them (20 seconds), until the first two
                // animals are at least 2.5 units apart, so the tap hits a single figure. The tap
                // always goes to the cow captured above.
                for (int i = 0; i < 100 && Vector3.Distance(yard.Units[0].ViewObjectWorldPosition, yard.Units[1].ViewObjectWorldPosition) < 2.5f; i++) EngineLoop.Run(0.2f);
                TapFigure(cow);
            };
            Player.Current.Items.AddItem(ItemDatabase.instance.GetByName("wheat").id, 1, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            var wheat = Launch.Count("wheat");
            tapCow();
            // Feeding takes one wheat and gives the cow a job.
            Assert.Equal(wheat - 1, Launch.Count("wheat"));
            Assert.True(cow.GetData<ComponentJobQueueData>().GotJob());
            AudioController.Played.Clear();
            EngineLoop.Run(35f);
            // After 35 seconds the cow has mooed. A tap then collects one milk, and no drop is
            // left on the cow.
            Assert.Contains("cow_moo", AudioController.Played);
            var milk = Launch.Count("milk");
            tapCow();
            Assert.Equal(milk + 1, Launch.Count("milk"));
            Assert.False(cow.GetData<ComponentJobQueueData>().GotDrop());
        }

        [Fact]
        public void J30_WalkersAndCars()
        {
            Launch.Play();
            Launch.BreakTutorials();
            EngineLoop.Run(2f);
            var car = CarSpawner.Instance.Existing[0];
            Assert.True(car.IsMoving);
            var from = car.transform.position;
            EngineLoop.Run(1f);
            Assert.NotEqual(from, car.transform.position);
            EngineLoop.Run(4f);
            // Walkers are citizens other than the girl, the cat and the captain. There must be 2
            // of them, and exactly one is the granny.
            var walkers = Player.Current.Entities.GetEntities<EntityCitizen>().FindAll(c => !(c is EntityGirl || c is EntityCat || c is EntityCaptain));
            Assert.Equal(2, walkers.Count);
            Assert.Single(walkers, w => w is EntityGranny);
            var played = new System.Collections.Generic.HashSet<int>();
            // The for loop's step runs the engine for 0.25 seconds after each sample, so 80
            // samples cover 20 seconds. Animator state name hashes are gathered to prove walkers
            // both move and stand idle.
            for (int i = 0; i < 80; i++, EngineLoop.Run(0.25f))
                foreach (var walker in walkers) played.Add(walker.GetViewComponentInChildren<UnitAppearance>().Animator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.Contains(Animator.StringToHash("Move"), played);
            Assert.Contains(Animator.StringToHash("Idle"), played);
            TapFigure(walkers[0]);
            // Tapping a walker plays its greeting state.
            Assert.True(walkers[0].GetViewComponentInChildren<UnitAppearance>().Animator.GetCurrentAnimatorStateInfo(0).IsName("stay_hello"));
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, 100, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Assert.Equal(2, Player.Current.level);
            EngineLoop.Run(15f);
            // 100 experience brings level 2. Fifteen seconds later there are more than
            // walkers.Count + 2 citizens, which is more than 4.
            Assert.True(Player.Current.Entities.GetEntities<EntityCitizen>().Count > walkers.Count + 2);
        }

        [Fact]
        public void J31_ServeCitizensAndCustomers()
        {
            Launch.Play();
            Launch.BreakTutorials();
            EngineLoop.Run(12f);
            // The first citizen with a quest that is not the granny. The granny's quest is served
            // separately below.
            var citizen = Player.Current.Entities.GetEntities<EntityCitizen>().Find(c => c.Quest != null && !(c is EntityGranny));
            Assert.NotNull(citizen);
            var items = Player.Current.Items;
            var mobs = Launch.Window<UIMobsInterface>();
            TapFigure(citizen);
            Assert.True(mobs.IsOpened);
            EngineLoop.Run(1f);
            var camera = GameCamera.instance.transform.position;
            // The show-item button closes the quest window and moves the camera.
            Launch.Click(mobs, "showItemButton");
            EngineLoop.Run(1f);
            Assert.False(mobs.IsOpened);
            Assert.NotEqual(camera, GameCamera.instance.transform.position);
            var coins = items.ItemCount(ItemDatabase.instance.basicCurrency.id);
            Serve(citizen.Quest, mobs, () => TapFigure(citizen));
            Assert.Null(citizen.Quest);
            Assert.True(items.ItemCount(ItemDatabase.instance.basicCurrency.id) > coins);
            var granny = Player.Current.Entities.GetEntity<EntityGranny>();
            Assert.NotNull(granny.Quest);
            Serve(granny.Quest, mobs, () => TapFigure(granny));
            Assert.Null(granny.Quest);
            var customers = Player.Current.Entities.GetEntities<EntityCustomer>();
            var waiting = customers.FindAll(c => c.IsWaitingForQuest);
            Assert.Equal(2, waiting.Count);
            foreach (var c in waiting)
                foreach (var task in c.Quest.tasks) items.AddItem(task.itemID, task.itemCount, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Serve(waiting[0].Quest, Launch.Window<UIShopInTouristZoneInterface>(), () => TapFigure(waiting[0]));
            Assert.Single(customers.FindAll(c => c.IsWaitingForQuest));
            EngineLoop.Run(8f);
            Assert.Equal(2, customers.FindAll(c => c.IsWaitingForQuest).Count);
        }

        [Fact]
        public void TheGirlCriesForHerCatAfterTheirWalk()
        {
            Launch.Play();
            Launch.BreakTutorials();
            var girl = Player.Current.Entities.GetEntity<EntityGirl>();
            Assert.Null(girl.Quest);
            // The girl starts without a quest, so one is generated from her own generator and
            // served at once.
            girl.GiveQuest(Player.Current.CitizenQuests.GenerateQuest(girl.MainGenerator));
            var mobs = Launch.Window<UIMobsInterface>();
            Serve(girl.Quest, mobs, () => TapFigure(girl));
            // About five minutes after the walk she is BROKEN and has a new quest. Serving it puts
            // her in UPGRADE and the cat in IDLE.
            EngineLoop.Run(302f);
            Assert.Equal(EntityState.BROKEN, girl.CurrentEntityState);
            Assert.NotNull(girl.Quest);
            Serve(girl.Quest, mobs, () => TapFigure(girl));
            Assert.Equal(EntityState.UPGRADE, girl.CurrentEntityState);
            Assert.Equal(EntityState.IDLE, Player.Current.Entities.GetEntity<EntityCat>().CurrentEntityState);
        }

        [Fact]
        public void WithOneBuildingLeftTheGirlStillWalksAndPlaysWithHerCat()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            Launch.BreakTutorials();
            // 1500 experience unlocks the storage feature before the house is dropped on the
            // storage button.
            Player.Current.Items.AddItem(ItemDatabase.instance.exp.id, 1500, null, StatisticTag.NONE);
            EngineLoop.Run(1f);
            Warehouse.DropOn<InStorageHousesButton>(Player.Current.Entities.GetEntity("house"));
            // The window is taken from inactive windows too, and the sale variant is skipped, so
            // OK confirms moving the house into storage.
            Warehouse.Ok(System.Linq.Enumerable.First(GUIManager.Instance.GetComponentsInChildren<UIMoveBuildingsInStorage>(true), w => !(w is UISaleBuilding)));
            Assert.Null(Player.Current.Entities.GetEntity("house"));
            var girl = Player.Current.Entities.GetEntity<EntityGirl>();
            var states = new System.Collections.Generic.HashSet<EntityState>();
            // Samples the girl's state every 0.5 seconds for 60 seconds, gathering each state
            // seen. Without the house, she still reaches both UPGRADE and MOVE.
            for (int i = 0; i < 120; i++, EngineLoop.Run(0.5f)) states.Add(girl.CurrentEntityState);
            Assert.Contains(EntityState.UPGRADE, states);
            Assert.Contains(EntityState.MOVE, states);
        }

        /// <summary>The player taps a walker's figure, above its feet.</summary>
        static void TapFigure(EntityBase walker) { Launch.Tap(walker.ViewObject.transform.position + Vector3.up * 0.8f); }

        /// <summary>Gives the quest's items, opens the window and drags the first needed item in.</summary>
        static void Serve(Mimenia.SDK.Quests.QuestInfo quest, WindowBase window, System.Action open)
        {
            // The quest's items are given first, so the drag can hand them over and finish the
            // quest.
            foreach (var task in quest.tasks)
                Player.Current.Items.AddItem(task.itemID, task.itemCount, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            open();
            EngineLoop.Run(1f);
            // The pointer is pressed on the first drag item at (100, 300). It is moved first by 10
            // pixels and then out to x 500 before release. The window must close after the drop.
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
            var buy = GUIManager.Instance.GetWindow<UINeedResourcesInterface>();
            // Two sweeps, each paid with 5 gems through the buy window, with lives counting down 1
            // then 0. After a second the stones are removed.
            for (int lives = 1; lives >= 0; lives--)
            {
                var gems = Launch.Count("gems");
                Sweep(garbage);
                Assert.Equal("5", Launch.Part<UnityEngine.UI.Text>(buy, "priceText").text);
                Launch.Click(buy, "okButton");
                Assert.Equal(gems - 5, Launch.Count("gems"));
                Assert.Equal(lives, garbage.Lives);
            }
            EngineLoop.Run(1f);
            Assert.DoesNotContain(garbage, Player.Current.Entities.GetEntities(typeof(EntityGarbage)));
            var chest = (EntityHeartChest)Player.Current.Entities.GetEntities(typeof(EntityHeartChest))[0];
            // Opening the chest costs one of five hearts. It gives coins or gems, then the chest
            // is unavailable, its next price is 3 and a tent appears after two seconds.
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
            Launch.Tap(chest);
            // The progress window's speed-up finishes the chest, which then carries a clicker.
            Pointer.Click(GUIManager.Instance.GetWindow<UIProgressInterface>().transform.Find("speedUpButton").gameObject);
            EngineLoop.Run(3f);
            Assert.NotNull(chest.GetViewComponent<ClickerObject>());
            var platform = (EntityPlatform)Player.Current.Entities.GetEntities(typeof(EntityPlatform))[0];
            Launch.Tap(platform);
            EngineLoop.Run(4f);
            // Four seconds after the platform is tapped, none of its presents is shown.
            Assert.False(System.Array.Exists(platform.Presents, p => p.gameObject.activeSelf));
            int had, left;
            // Keeps sweeping whichever stones entity exists, re-fetched each pass, until a paid
            // sweep no longer lowers gems. At that point the bank must be open, and the last swept
            // garbage keeps the lives it had before the sweep.
            do
            {
                garbage = (EntityGarbage)Player.Current.Entities.GetEntity("stones");
                had = Launch.Count("gems");
                left = garbage.Lives;
                Sweep(garbage);
                Launch.Click(buy, "okButton");
                EngineLoop.Run(1f);
            } while (Launch.Count("gems") < had);
            Assert.True(GUIManager.Instance.GetWindow<UIBank>().IsOpened);
            Assert.Equal(left, garbage.Lives);
        }

        /// <summary>Taps the garbage, which opens its window with the tool, and drags the tool from the window onto the garbage.</summary>
        static void Sweep(EntityBase garbage)
        {
            Launch.Tap(garbage);
            var window = GUIManager.Instance.GetWindow<UIGarbageInterface>();
            Assert.True(window.IsOpened);
            // The garbage window must target the entity that was tapped.
            Assert.Same(garbage, window.GetTargets()[0]);
            Pointer.Press(window.GetComponentInChildren<DragItemPrefab>().gameObject, new Vector2(100, 300));
            Pointer.Move(new Vector2(110, 300));
            // The pointer ends on the garbage's screen point, found through the game camera.
            Pointer.Move(GameCamera.instance.camera.WorldToScreenPoint(garbage.ViewObject.transform.position));
            // Two frames are run before release and one after, so the drop is handled before the
            // caller checks the buy window.
            EngineLoop.RunFrames(2);
            Pointer.Release();
            EngineLoop.Frame();
        }

        [Fact]
        public void J36_HelicopterDeliveryOrders()
        {
            Launch.Play();
            var pad = (EntityDelivery)Player.Current.Entities.GetEntities(typeof(EntityDelivery))[0];
            Assert.NotNull(pad.Vehicle);
            Launch.Tap(pad);
            var window = Launch.Window<UICarQuests>();
            Assert.True(window.IsOpened);
            var rows = window.GetComponentsInChildren<CarQuestItem>();
            // There is one order row for each of the pad's orders. Clicking row 1 selects the
            // pad's second order and shows one item for each of its tasks.
            Assert.Equal(pad.CarQuests.Count, rows.Length);
            Pointer.Click(rows[1].gameObject);
            var order = window.SelectedQuest.QuestInfo;
            Assert.Same(pad.CarQuests[1], order);
            Assert.Equal(order.tasks.Length, window.GetComponentsInChildren<DeliveryItemPrefab>().Length);
            // Sending without the items opens the shortfall window. Paying its parsed price in
            // gems sends the helicopter, closes the order window and clears the selection.
            Launch.Click(window, "SendButton");
            var shortfall = Launch.Window<UINeedResourcesInterface>();
            Assert.True(shortfall.IsOpened);
            var gems = Launch.Count("gems");
            var price = int.Parse(Launch.Part<UnityEngine.UI.Text>(shortfall, "priceText").text);
            Launch.Click(shortfall, "okButton");
            Assert.False(window.IsOpened);
            Assert.Null(window.SelectedQuest);
            Assert.Equal(gems - price, Launch.Count("gems"));
            Assert.Same(order, pad.ActiveCarQuest);
            Assert.True(pad.NextArriveTime > 0);
            var items = Player.Current.Items;
            var coins = items.ItemCount(ItemDatabase.instance.basicCurrencyId);
            // The engine runs 30 seconds past the arrival time. Then the reward can be taken, and
            // tapping the pad pays coins.
            EngineLoop.Run(pad.NextArriveTime - Clocks.time + 30);
            Assert.True(pad.CanTakeReward);
            Launch.Tap(pad);
            Assert.True(items.ItemCount(ItemDatabase.instance.basicCurrencyId) > coins);
        }
    }
}
