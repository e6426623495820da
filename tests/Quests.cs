using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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
            Launch.Play();
            Launch.BreakTutorials();
            EngineLoop.Run(12f);
            var citizens = Player.Current.CitizenQuests;
            var premade = citizens.ActiveQuests.OfType<PremadeQuest>().Single();
            Assert.Equal(new[] { Wheat.id, 2 }, new[] { premade.tasks[0].itemID, premade.tasks[0].itemCount });
            Assert.Equal(citizens.ActiveQuests.SelectMany(q => q.tasks).Where(t => t.itemID == Wheat.id).Sum(t => t.itemCount), citizens.GetItemRequested(Wheat.id));
            var citizen = Player.Current.Entities.GetEntities<EntityCitizen>().Find(c => c.Quest != null && c.Quest != premade);
            var order = citizen.Quest;
            Assert.NotEqual(QuestComplexity.Premade, order.complex);
            Assert.NotEmpty(order.tasks);
            var reward = order.rewards.Single(r => r != null && r.itemID == ItemDatabase.instance.basicCurrencyId);
            Assert.True(reward.itemCount > 0);

            foreach (var task in order.tasks) Player.Current.Items.AddItem(task.itemID, task.itemCount, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            int coins = Count(ItemDatabase.instance.basicCurrency), wheat = Count(Wheat);
            citizen.GetViewComponentInChildren<MapObject>().OnTap();
            EngineLoop.Run(1f);
            var window = Launch.Window<UIMobsInterface>();
            Pointer.Press(window.GetComponentInChildren<DragItemPrefab>().gameObject, new Vector2(100, 300));
            Pointer.Move(new Vector2(110, 300));
            Pointer.Move(new Vector2(500, 300));
            Pointer.Release();
            Assert.False(window.IsOpened);
            Assert.Equal(coins + reward.itemCount, Count(ItemDatabase.instance.basicCurrency));
            Assert.Equal(wheat - order.tasks.Where(t => t.itemID == Wheat.id).Sum(t => t.itemCount), Count(Wheat));
            Assert.DoesNotContain(order, citizens.ActiveQuests);
        }

        [Fact]
        public void J38_StorylineQuests()
        {
            Launch.Play();
            Launch.BreakTutorials();
            var first = Quest("quest_first_harvest");
            Assert.Same(first, UIQuestNotification.Instance.Quest);
            var order = Begin(first);
            Assert.False(order.Active.IsComplete());
            var window = Open(first);
            Assert.Equal("The first harvest", Launch.Part<Text>(window, "titleText").text);
            Assert.Equal(new[] { "0/3" }, Rows(window));
            Assert.Equal(2, Launch.Part<GUIList>(window, "rewardsItem").entries.Count(e => e.gameObject.activeSelf));
            Assert.Equal(Language.Get("next"), Launch.Part<Button>(window, "takeRewardButton").GetComponentInChildren<Text>().text);
            Launch.Click(window, "takeRewardButton");
            Assert.False(window.IsOpened);
            Assert.Empty(Player.Current.Quests.GetRewardsPending());

            Player.Current.Items.AddItem(Wheat.id, 3, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            Assert.Contains(order, Player.Current.Quests.GetRewardsPending());
            window = Open(first);
            Assert.Equal(new[] { "3/3" }, Rows(window));
            Assert.Equal(Language.Get("take_reward"), Launch.Part<Button>(window, "takeRewardButton").GetComponentInChildren<Text>().text);
            int coins = Count(ItemDatabase.instance.basicCurrency);
            Launch.Click(window, "takeRewardButton");
            Assert.Equal(coins + 50, Count(ItemDatabase.instance.basicCurrency));
            EngineLoop.Run(7f);
            Assert.True(Player.Current.Quests.IsComplete(first));
            Assert.Same(Quest("quest_bring_milk"), UIQuestNotification.Instance.Quest);
        }

        static QuestData Quest(string name) { return QuestDatabase.Instance.entries.OfType<QuestData>().First(q => q.name == name); }

        /// <summary>The player taps the quest notification, one pending quest after another, until the given quest has begun.</summary>
        static QuestActionsOrder Begin(QuestData quest)
        {
            for (int i = 0; i < 4 && Player.Current.Quests.GetActive(quest) == null; i++)
            {
                Pointer.Click(UIQuestNotification.Instance.gameObject);
                EngineLoop.Run(2f);
            }
            return Player.Current.Quests.GetActive(quest);
        }

        /// <summary>The player taps the quest's button in the HUD's quest column: the quest window opens.</summary>
        static QuestsInterface Open(QuestData quest)
        {
            var buttons = Launch.Part<GUIList>(UIActiveQuest.instance, "questGuiList").entries.OfType<UiActiveQuestButton>();
            Launch.Click(buttons.First(b => b.gameObject.activeInHierarchy && b.QuestActionsOrder != null && b.QuestActionsOrder.OwnerQuest == quest), "button");
            EngineLoop.Run(1f);
            return Launch.Window<QuestsInterface>();
        }

        /// <summary>The progress the quest window's rows show.</summary>
        static string[] Rows(QuestsInterface window)
        {
            return Launch.Part<GUIList>(window, "questItem").entries.Where(e => e.gameObject.activeSelf).Select(e => Launch.Part<Text>(e, "itemProgress").text).ToArray();
        }

        /// <summary>The player opens the finished quest from the HUD and takes its reward; the quest ends.</summary>
        static void Claim(QuestData quest)
        {
            var window = Open(quest);
            Assert.All(Rows(window), r => Assert.Equal(r.Split('/')[1], r.Split('/')[0]));
            Launch.Click(window, "takeRewardButton");
            EngineLoop.Run(7f);
            Assert.True(Player.Current.Quests.IsComplete(quest));
        }

        [Fact]
        public void J39_QuestObjectives()
        {
            Launch.Play();
            var fair = Quest("quest_fair");
            Assert.NotNull(Begin(fair));
            var camera = GameCamera.instance.transform.position;
            Launch.Click(Launch.Part<GUIList>(Open(fair), "questItem")[0], "infoButton");
            EngineLoop.Run(2f);
            Assert.NotEqual(camera, GameCamera.instance.transform.position);
            foreach (var bush in Player.Current.Entities.GetEntities<EntityClicker>()) Launch.Tap(bush);
            var glade = Player.Current.Entities.GetEntity("festival");
            glade.GetViewComponent<MapObject>().OnTap();
            EngineLoop.RunFrames(2);
            Launch.Click(Launch.Window<UIRepairFestival>(), "okButton");
            glade.GetViewComponent<MapObject>().OnTap();
            EngineLoop.RunFrames(2);
            Launch.Click(Launch.Window<UIFestivalInterface>(), "okButton");
            EngineLoop.Run(1f);
            GUIManager.Instance.GetWindow<FestivalFireworks>().Close(false);
            Claim(fair);
            Player.Current.Quests.EndFestival();

            var town = Quest("quest_neat_town");
            var neat = Begin(town);
            Launch.Click(UIMainInterface.MainInterface, "renameCityButton");
            Launch.Part<InputField>(Launch.Window<BillboardInterface>(), "inputField").text = "Springfield";
            Launch.Click(Launch.Window<BillboardInterface>(), "okButton");
            Assert.False(neat.Active.IsComplete());
            var fence = EntityBuilder.CreateDraggable(EntityDatabase.instance["fence_wood"], true);
            fence.GetViewComponent<MapObject>().transform.position = Player.Current.Entities.GetEntity("house").ViewObjectWorldPosition + new Vector3(0.5f, 0, 0.5f);
            GameCamera.instance.onDragCellProgress();
            Launch.Tap(new Vector3(-20, 0, 20));
            EngineLoop.Run(1f);
            Claim(town);
        }

        [Fact]
        public void StoryQuests_BringGivesTheItemsOnClaim()
        {
            Launch.Play();
            Launch.BreakTutorials();
            Begin(Quest("quest_first_harvest"));
            Player.Current.Items.AddItem(Wheat.id, 3, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            Claim(Quest("quest_first_harvest"));
            var second = Begin(Quest("quest_bring_milk"));
            Assert.Equal(2, second.Active.GetObjectives().Count);
            var milk = ItemDatabase.instance.GetByName("milk");
            int milkBefore = Count(milk);
            Player.Current.Items.AddItem(milk.id, 2, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Assert.True(second.Active.GetObjectives()[0].IsComplete);
            Assert.False(second.Active.IsComplete());
            var citizens = Player.Current.CitizenQuests;
            citizens.complete(citizens.GenerateQuest(TaskDatabase.instance[0]));
            EngineLoop.Run(1f);
            Claim(Quest("quest_bring_milk"));
            Assert.Equal(milkBefore, Count(milk));
        }

        [Fact]
        public void CharacterQuests_ShipAndRailwayOrders()
        {
            Launch.Play();
            Launch.BreakTutorials();
            var ship = Begin(Quest("quest_first_ship"));
            var port = Player.Current.Entities.GetEntity<EntityPort>();
            Player.Current.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 1000, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            port.TryRepair();
            EngineLoop.Run(3f);
            port.Ship.OnTap();
            EngineLoop.Run(3f);
            Assert.False(ship.Active.IsComplete());
            foreach (var r in port.Requests) Player.Current.Items.AddItem(r.Item.id, r.Item.Count, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            foreach (var box in DeskShipController.Instance.BoatBox) ((IClickable)box).OnTap();
            EngineLoop.Run(1f);
            Claim(Quest("quest_first_ship"));

            var trains = Begin(Quest("quest_first_train"));
            var citizens = Player.Current.CitizenQuests;
            citizens.complete(citizens.GenerateQuest(TaskDatabase.instance[0]));
            Assert.False(trains.Active.IsComplete());
            var railway = Player.Current.TrainQuests;
            railway.complete(railway.GenerateQuest(TaskDatabase.instance[1]));
            EngineLoop.Run(1f);
            Claim(Quest("quest_first_train"));
        }

        [Fact]
        public void J40_Achievements()
        {
            Launch.Play();
            var builder = AchievementManager.Instance.Achivements.First(a => a.name == "town_builder");
            Launch.Click(UIMainInterface.MainInterface, "shopButton");
            var card = Launch.Window<ShopWindow>().items.GetComponentsInChildren<ShopItem>().First(c => c.entity != null && c.entity.name == "house");
            Pointer.Drag(card.gameObject, new Vector2(100, 300), new Vector2(900, 300));
            var box = Player.Current.Entities.GetEntities<EntityBuilder>().Single();
            Launch.Tap(new Vector3(-20, 0, 20));
            EngineLoop.Run(11f);
            box.GetViewComponent<MapObject>().OnTap();
            EngineLoop.Run(6f);
            Assert.True(builder.done);
            var bubble = AchievementManager.Instance.AchievementBuildingView.BubbleNode.GetComponentInChildren<IconBubble>();
            Assert.NotNull(bubble);

            Launch.Tap(Player.Current.Entities.GetEntity("achievements_hall"));
            var window = Launch.Window<UIAchievementInterface>();
            Assert.True(window.IsOpened);
            EngineLoop.Run(1f);
            var line = window.GetComponentsInChildren<AchievementLine>().Single(l => Launch.Part<Button>(l, "takeRewardButton").gameObject.activeInHierarchy);
            int gems = Count(ItemDatabase.instance.bankCurrency);
            Launch.Click(line, "takeRewardButton");
            Assert.Equal(gems + 3, Count(ItemDatabase.instance.bankCurrency));
            Assert.Equal(1, builder.level);
            Assert.False(window.IsOpened);
            Assert.Null(AchievementManager.Instance.AchievementBuildingView.BubbleNode.GetComponentInChildren<IconBubble>());
            Assert.Equal(1, Player.Current.AchievementSaveData.Serialize().Get(AchievementManager.Instance.Achivements.IndexOf(builder) + "_l", 0));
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
        public void J44_TutorialWorldActions()
        {
            Loaded();
            int wheat = Count(Wheat), exp = Count(ItemDatabase.instance.exp);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
            Assert.Equal(wheat + 2, Count(Wheat));
            Assert.Equal(exp + 10, Count(ItemDatabase.instance.exp));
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
            Loaded();
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            Player.Current.Items.AddItem(Wheat.id, 10, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            var lessons = Object.FindObjectsOfType<Mimenia.SDK.Tutorial.Tutorial>().First(t => t.SavegameKey == "lessons");
            var shop = GUIManager.Instance.GetWindow<ShopWindow>();
            Assert.True(shop.IsOpened);
            Player.Current.Items.RemoveItem(Wheat.id, Count(Wheat), null, StatisticTag.NONE);
            Pointer.Drag(shop.items.GetComponentsInChildren<ShopItem>().First(c => c.entity.name == "field").gameObject, new Vector2(100, 300), new Vector2(900, 300));
            GameCamera.instance.onEmptySpaceClick();
            EngineLoop.Run(1f);
            Assert.IsType<TutorialPrefabJobStart>(lessons.Stage);
            Assert.Equal(2, Count(Wheat));

            var bakery = (EntityProducer)Player.Current.Entities.GetEntity("bakery");
            bakery.GetViewComponent<MapObject>().OnTap();
            EngineLoop.RunFrames(2);
            Assert.Contains(UIFeedBase.GetItemObject(ItemDatabase.instance.GetByName("bread")), lessons.UITargets);
            bakery.StartJob(ItemDatabase.instance.GetByName("bread"));
            UIFeedBase.CurrentFeedWindow.Close();
            EngineLoop.Run(1f);
            Assert.IsType<TutorialPrefabSpeedup>(lessons.Stage);

            int gems = Count(ItemDatabase.instance.bankCurrency), bread = Count(ItemDatabase.instance.GetByName("bread"));
            bakery.GetViewComponent<MapObject>().OnTap();
            EngineLoop.RunFrames(2);
            Pointer.Click(UISpeedUpButton.Current.gameObject);
            EngineLoop.Run(1f);
            Assert.True(bakery.IsReady());
            Assert.Equal(gems, Count(ItemDatabase.instance.bankCurrency));
            Assert.IsType<TutorialPrefabJobCollect>(lessons.Stage);
            Assert.True(bakery.TryCollect());
            EngineLoop.Run(1f);
            Assert.Equal(bread + 1, Count(ItemDatabase.instance.GetByName("bread")));
            Assert.False(lessons.IsPlaying());
        }
    }
}
