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
