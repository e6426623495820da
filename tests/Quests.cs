using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class Quests
    {
        static void Loaded()
        {
            Launch.Boot();
            EngineLoop.Run(5f);
            Assert.True(Player.Current.Loaded);
        }

        static ItemData Wheat => ItemDatabase.instance.GetByName("wheat");

        static int Count(ItemData item) => Player.Current.Items.ItemCount(item.id);

        [Fact]
        public void J37_GenerateItemOrders()
        {
            Loaded();
            var citizens = Player.Current.CitizenQuests;
            var generator = TaskDatabase.instance[0];
            var premade = citizens.ActiveQuests.OfType<PremadeQuest>().FirstOrDefault() ?? citizens.GenerateQuest(generator);
            Assert.IsType<PremadeQuest>(premade);
            var generated = citizens.GenerateQuest(generator);
            Assert.Equal(citizens.ActiveQuests.SelectMany(q => q.tasks).Where(t => t.itemID == Wheat.id).Sum(t => t.itemCount), citizens.GetItemRequested(Wheat.id));
            Assert.NotEqual(QuestComplexity.Premade, generated.complex);
            Assert.NotEmpty(generated.tasks);
            Assert.Contains(generated.rewards, r => r != null && r.itemID == ItemDatabase.instance.basicCurrencyId && r.itemCount > 0);
            Assert.Contains(generated, citizens.ActiveQuests);

            int coins = Count(ItemDatabase.instance.basicCurrency), wheat = Count(Wheat);
            premade.TryExchangeItems(StatisticTag.QUEST, () => citizens.complete(premade), null, null);
            Assert.Equal(coins + 30, Count(ItemDatabase.instance.basicCurrency));
            Assert.Equal(wheat - 2, Count(Wheat));
            Assert.DoesNotContain(premade, citizens.ActiveQuests);
            Assert.True(citizens.IsComplete((PremadeQuest)premade));
            Assert.NotEqual(QuestComplexity.Premade, citizens.GenerateQuest(generator).complex);
        }

        [Fact]
        public void J38_StorylineQuests()
        {
            Loaded();
            var first = QuestDatabase.Instance[0];
            var order = BeginPending(first);
            Assert.NotNull(order);
            Assert.False(order.Active.IsComplete());

            Player.Current.Items.AddItem(Wheat.id, 3, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            Assert.True(order.Active.IsComplete());
            Assert.Contains(order, Player.Current.Quests.GetRewardsPending());
            int coins = Count(ItemDatabase.instance.basicCurrency);
            Assert.True(Player.Current.Quests.GetReward(order));
            Assert.Equal(coins + 50, Count(ItemDatabase.instance.basicCurrency));
            EngineLoop.Run(7f);
            Assert.True(Player.Current.Quests.IsComplete(first));
            Assert.Same(QuestDatabase.Instance[1], UIQuestNotification.Instance.Quest);
        }

        static QuestActionsOrder BeginPending(QuestData quest)
        {
            Launch.BreakTutorials();
            Assert.Same(quest, Player.Current.Quests.QuestPending);
            Assert.Same(quest, UIQuestNotification.Instance.Quest);
            Pointer.Click(UIQuestNotification.Instance.gameObject);
            EngineLoop.Run(1f);
            return Player.Current.Quests.GetActive(quest);
        }

        [Fact]
        public void J39_QuestObjectives()
        {
            Loaded();
            var first = BeginPending(QuestDatabase.Instance[0]);
            Player.Current.Items.AddItem(Wheat.id, 3, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Player.Current.Quests.GetReward(first);
            EngineLoop.Run(7f);
            var second = BeginPending(QuestDatabase.Instance[1]);
            var objectives = second.Active.GetObjectives();
            Assert.Equal(2, objectives.Count);
            var milk = ItemDatabase.instance.GetByName("milk");
            int milkBefore = Count(milk);
            Player.Current.Items.AddItem(milk.id, 2, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Assert.True(second.Active.GetObjectives()[0].IsComplete);
            Assert.False(second.Active.IsComplete());

            var citizens = Player.Current.CitizenQuests;
            var order = citizens.GenerateQuest(TaskDatabase.instance[0]);
            citizens.complete(order);
            EngineLoop.Run(1f);
            Assert.True(second.Active.IsComplete());
            Assert.True(Player.Current.Quests.GetReward(second));
            Assert.Equal(milkBefore, Count(milk));
            EngineLoop.Run(7f);
            Assert.True(Player.Current.Quests.IsComplete(QuestDatabase.Instance[1]));
        }

        [Fact]
        public void J40_Achievements()
        {
            Loaded();
            var harvester = AchievementManager.Instance.Achivements[0];
            int start = harvester.progress;
            Player.Current.Items.AddItem(Wheat.id, 5, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Assert.Equal(start + 5, harvester.progress);
            Assert.True(harvester.done);
            int gems = Count(ItemDatabase.instance.bankCurrency);
            harvester.GetReward();
            Assert.Equal(gems + 5, Count(ItemDatabase.instance.bankCurrency));
            Assert.Equal(1, harvester.level);
            Assert.Equal(start, harvester.progress);
            Assert.Equal(1, Player.Current.AchievementSaveData.Serialize().Get("0_l", 0));
        }

        [Fact]
        public void J42_GuideThePlayer()
        {
            Loaded();
            var dialog = GUIManager.Instance.GetWindow<UITutorialInterface>();
            Assert.True(dialog.IsOpened);
            Assert.True(UITutorialInterface.NextButton.gameObject.activeSelf);
            int wheat = Count(Wheat);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
            Assert.False(dialog.IsOpened);
            Assert.Equal(wheat + 2, Count(Wheat));
        }

        [Fact]
        public void J41_RunTutorials()
        {
            Loaded();
            var tutorial = Object.FindObjectOfType<Mimenia.SDK.Tutorial.Tutorial>();
            Assert.True(tutorial.IsPlaying());
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
            Assert.Equal(1, Tutorials.PlayCount("first_day"));
            int gems = Count(ItemDatabase.instance.bankCurrency);
            Player.Current.Items.AddItem(Wheat.id, 10, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            Assert.False(tutorial.IsPlaying());
            Assert.Equal(gems + 3, Count(ItemDatabase.instance.bankCurrency));
            Assert.Equal(1, Player.Current.GetComponent<Tutorials>().Serialize().Get("first_day", 0));
            tutorial.TryBegin();
            Assert.False(tutorial.IsPlaying());
        }

        [Fact]
        public void J43_GuidedLessons()
        {
            PlayLessons();
        }

        [Fact]
        public void J44_TutorialWorldActions()
        {
            PlayLessons();
            var town = Tutorial("town");
            Assert.True(town.IsPlaying());
            var hud = UIMainInterface.MainInterface;
            var bakery = Player.Current.Entities.GetEntity("bakery");
            EngineLoop.Run(4f);
            Assert.True(Vector3.Distance(new Vector3(-4, 0, -10), GameCamera.instance.GetPivot()) < 0.5f);
            Assert.IsType<TutorialActionPlayCutscene>(town.Stage);
            var mayor = town.UITargets.Single().GetComponent<TownUnit>();
            Assert.Equal(new Vector3(-4, 0, -12), mayor.transform.position);
            Assert.False(Launch.Part<bool>(hud, "isUIVisible"));
            Launch.Tap(bakery);
            Assert.False(GUIManager.Instance.GetWindow<UIFactory>().IsOpened);
            EngineLoop.Run(2f);
            Assert.Equal(3f, mayor.Speed);
            Assert.False(mayor.MoveAroundWithNavigator);
            Said("tut_mayor_hello", 6f);
            var body = mayor.GetComponentInChildren<Animator>();
            Assert.True(Vector3.Distance(new Vector3(-4, 0, -7), mayor.transform.position) < 0.5f);
            Assert.True(mayor.appearance.Reverted);
            Assert.True(body.GetBool("hello"));
            Assert.False(body.enabled);
            Assert.NotEmpty(mayor.GetComponentsInChildren<BubbleGroup>());
            Assert.Contains("congrats", AudioController.Played);
            Next();
            Assert.True(body.enabled);
            Assert.True(mayor.IsMoving);
            Assert.True(Launch.Part<bool>(hud, "isUIVisible"));
            Said("tut_mill_broken");
            Assert.Empty(town.UITargets);
            Launch.Click(hud, "shopButton");
            Assert.False(GUIManager.Instance.GetWindow<ShopWindow>().IsOpened);
            var mill = (EntityRepairable)Player.Current.Entities.GetEntity("mill");
            Next();
            Assert.True(mill.IsRepairing);
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("Puff") && p.isPlaying);
            EngineLoop.Run(3f);
            Assert.True(mill.IsRepaired);
            int exp = Count(ItemDatabase.instance.exp);
            Launch.TapUntil(mill, () => !mill.IsRepairing);
            Assert.Equal(exp + 10, Count(ItemDatabase.instance.exp));
            Assert.False(mill.IsRepairing);

            Said("tut_gift_box");
            var box = Player.Current.Entities.GetEntity("flowers");
            Assert.IsType<EntityBuilder>(box);
            Assert.Equal(Player.Current.Entities.GetEntity("house").ViewObjectPosition + new Vector3(0, 0, -3), box.ViewObjectPosition);
            Next();
            Launch.TapUntil(box, () => Launch.Part<bool>(box, "isOpening"));
            EngineLoop.Run(2f);
            Assert.IsNotType<EntityBuilder>(Player.Current.Entities.GetEntity("flowers"));
            var bushes = Player.Current.Entities.GetEntities(EntityDatabase.instance["berry bush"]);
            Assert.Equal(3, bushes.Count);
            Assert.Equal(new Vector3(-4, 0, -18), bushes.Single(b => b.CurrentEntityState == EntityState.READY).ViewObjectWorldPosition);
            var stones = Player.Current.Entities.GetEntity("stones");
            Said("tut_stones");
            Assert.False(stones.GetData<ComponentMapObjectData>().IsClickable);
            Next();
            EngineLoop.Run(1f);
            Assert.Null(Player.Current.Entities.GetEntity("stones"));
            Said("tut_pick_up");
            int wheat = Count(Wheat);
            Next();
            Launch.Tap(ItemObject.Items.Last().transform.position);
            Assert.Equal(wheat + 3, Count(Wheat));

            Said("tut_citizen_order");
            var milk = ItemDatabase.instance.GetByName("milk");
            Assert.Equal(1, Count(milk));
            var citizen = Player.Current.Entities.GetEntities<EntityCitizen>().Single(c => c.Quest != null && c.Quest.tasks.Count == 1 && c.Quest.tasks[0].itemID == milk.id && c.Quest.tasks[0].itemCount == 1);
            Next();
            var mobs = GUIManager.Instance.GetWindow<UIMobsInterface>();
            Launch.Scroll(citizen.ViewObjectPosition);
            Launch.TapUntil(citizen, () => mobs.IsOpened && Launch.Part<EntityCitizen>(mobs, "_entityCustomer") == citizen);
            var order = mobs.GetComponentsInChildren<DragItemPrefab>().First().gameObject;
            Launch.Drag(order, (Vector2)order.transform.position + new Vector2(200, 0));
            Assert.Equal(0, Count(milk));

            Said("tut_mill_flour");
            var grinding = mill.GetData<ComponentJobQueueData>().GetCurrentJob();
            Assert.Equal("flour", grinding.AsItem.name);
            Assert.True(grinding.Timer <= 180);
            var ship = Steamship.instance.transform.position;
            Next();
            EngineLoop.Run(1f);
            Assert.NotEqual(ship, Steamship.instance.transform.position);
            Said("tut_ship_later");
            var delivery = Player.Current.Entities.GetEntity<EntityDelivery>();
            Next();
            Said("tut_helicopter", 20f);
            Assert.True(delivery.Vehicle.available);
            Next();
            Assert.True(AreaManager.instance[1].Unlocked);
            int saves = 0;
            System.Action<Player> saved = p => saves++;
            Player.OnSaved += saved;
            Said("tut_new_land");
            Next();
            Assert.Same(Launch.Part<UnityEngine.UI.Button>(hud, "shopButton").gameObject, town.UITargets.Single());
            Said("tut_shop");
            Next();
            Player.OnSaved -= saved;
            Assert.Equal(1, saves);
            Assert.True(GUIManager.Instance.GetWindow<ShopWindow>().IsOpened);
            Launch.Click(GUIManager.Instance.GetWindow<ShopWindow>(), "closeButton");
            Assert.Equal(2, Player.Current.level);
            Assert.False(town.IsPlaying());
            Assert.Equal(1, Tutorials.PlayCount("town_end"));
            Assert.True(mayor == null);

            var pier = Player.Current.Entities.GetEntity<EntityPortPlane>();
            Assert.True(Tutorial("zoo").IsWeak);
            Launch.Scroll(pier.ViewObjectPosition);
            Launch.TapUntil(pier, UITutorialInterface.IsOpen);
            Said("tut_hydroplane");
            Assert.False(pier.Unlocked);
            Next();
            Assert.True(pier.Unlocked);
            Assert.False(pier.Airplane.available);
            Said("tut_hydroplane_tap", 6f);
            Assert.True(pier.Airplane.available);
            Next();
            Assert.False(UITutorialInterface.IsOpen());
            Said("tut_hydroplane_tap", 10f);
            var timer = GUIManager.Instance.GetWindow<UITouristsTimerWindow>();
            Launch.TapUntil(pier, () => timer.IsOpened);
            Said("tut_hydroplane_timer");
            Next();
            Assert.False(timer.IsOpened);
            Said("tut_tourists", 4f);
            Assert.NotEmpty(Player.Current.Entities.GetEntities<EntityTourist>());
            Next();
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, 200, null, StatisticTag.NONE, ProcessMethod.Force); // level 3, when James comes

            Said("tut_james");
            Next();
            var friends = GUIManager.Instance.GetWindow<UIFriendsInterface>();
            Assert.True(friends.IsOpened);
            Assert.Same(friends.GetFriend("James").gameObject, Tutorial("james").UITargets.Single());
            Said("tut_james_friend");
            Next();
            Assert.False(friends.IsOpened);
            int coins = Count(ItemDatabase.instance.basicCurrency);
            Launch.Tap(FriendReward.Instance.GetGift("James").transform.position);
            Assert.Equal(coins + 20, Count(ItemDatabase.instance.basicCurrency));
            Said("tut_james_helps");
            Next();

            var glade = Player.Current.Entities.GetEntity("festival");
            Launch.Scroll(glade.ViewObjectPosition);
            Launch.TapUntil(glade, () => GUIManager.Instance.GetWindow<UIRepairFestival>().IsOpened);
            Launch.Click(GUIManager.Instance.GetWindow<UIRepairFestival>(), "okButton");
            Launch.TapUntil(glade, UITutorialInterface.IsOpen);
            Said("tut_festival_free");
            Next();
            Assert.False(GUIManager.Instance.GetWindow<UIFestivalInterface>().IsOpened);
            Assert.True(Player.Current.Quests.IsFestivalActive());
            Said("tut_festival_on");
            Next();
            Assert.False(Tutorial("first_festival").IsPlaying());
        }

        /// <summary>Runs until the tutorial's dialog shows the given text.</summary>
        static void Said(string text, float seconds = 2f)
        {
            var dialog = GUIManager.Instance.GetWindow<UITutorialInterface>();
            for (float t = 0; t < seconds && !(UITutorialInterface.IsOpen() && Launch.Part<UnityEngine.UI.Text>(dialog, "text").text == text); t += 0.25f) EngineLoop.Run(0.25f);
            Assert.Equal(text, Launch.Part<UnityEngine.UI.Text>(dialog, "text").text);
            Assert.True(UITutorialInterface.IsOpen());
        }

        static Mimenia.SDK.Tutorial.Tutorial Tutorial(string key) { return Object.FindObjectsOfType<Mimenia.SDK.Tutorial.Tutorial>().First(t => t.SavegameKey == key); }

        /// <summary>The player drags a window's item onto an entity on the map, holding it there a moment.</summary>
        static void DragOnto(GameObject item, EntityBase entity) { Launch.Drag(item, GameCamera.instance.camera.WorldToScreenPoint(entity.ViewObjectPosition)); }

        static void Next()
        {
            Assert.True(UITutorialInterface.IsOpen());
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
        }

        /// <summary>The first day and the lessons as the player goes through them: the welcome read, ten wheat gathered, a field bought from the shop, the sowing shown,
        /// bread baked at the bakery (the missing wheat granted), sped up for free and collected with the basket.</summary>
        static void PlayLessons()
        {
            Loaded();
            Next();
            Player.Current.Items.AddItem(Wheat.id, 10, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            var lessons = Tutorial("lessons");
            var shop = GUIManager.Instance.GetWindow<ShopWindow>();
            Assert.True(shop.IsOpened);
            Player.Current.Items.RemoveItem(Wheat.id, Count(Wheat), null, StatisticTag.NONE);
            Pointer.Drag(shop.items.GetComponentsInChildren<ShopItem>().First(c => c.entity.name == "field").gameObject, new Vector2(100, 300), new Vector2(900, 300));
            EngineLoop.Run(1f);
            var training = GUIManager.Instance.GetWindow<UITraningAnimation>();
            Assert.True(training.IsOpened);
            Pointer.Click(training.OkButton.gameObject);
            EngineLoop.Run(1f);
            Assert.IsType<TutorialPrefabJobStart>(lessons.Stage);
            Assert.Equal(2, Count(Wheat));

            var bakery = (EntityProducer)Player.Current.Entities.GetEntity("bakery");
            Launch.TapUntil(bakery, () => UIFeedBase.GetItemObject(ItemDatabase.instance.GetByName("bread")) != null);
            var recipe = UIFeedBase.GetItemObject(ItemDatabase.instance.GetByName("bread"));
            Assert.Contains(recipe, lessons.UITargets);
            DragOnto(recipe, bakery);
            Assert.True(bakery.IsWorking());
            Assert.IsType<TutorialPrefabSpeedup>(lessons.Stage);

            int gems = Count(ItemDatabase.instance.bankCurrency), bread = Count(ItemDatabase.instance.GetByName("bread"));
            Launch.TapUntil(bakery, () => UISpeedUpButton.Current != null && UISpeedUpButton.Current.gameObject.activeInHierarchy);
            Pointer.Click(UISpeedUpButton.Current.gameObject);
            EngineLoop.Run(1f);
            Assert.True(bakery.IsReady());
            Assert.Equal(gems, Count(ItemDatabase.instance.bankCurrency));
            Assert.IsType<TutorialPrefabJobCollect>(lessons.Stage);
            var factory = GUIManager.Instance.GetWindow<UIFactory>();
            Launch.TapUntil(bakery, () => factory.IsOpened && Launch.Part<UnityEngine.UI.Image>(factory.GetComponentsInChildren<SowItemPrefab>().First(), "image").sprite == bakery.GetSettings<ComponentJobQueueSettings>().CollectorImage);
            DragOnto(factory.GetComponentsInChildren<SowItemPrefab>().First().gameObject, bakery);
            Assert.Equal(bread + 1, Count(ItemDatabase.instance.GetByName("bread")));
            Assert.False(lessons.IsPlaying());
        }
    }
}
