// The data of quests, achievements, tutorials and the festival: order generators, storyline quests with their stage prefabs, achievements, the tutorial root, the festival's settings.
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

namespace Start
{
    public sealed partial class GameData
    {
        /// <summary>
        /// Two goods shared by the order generators, the storyline objectives, the achievements,
        /// the festival and the first-day tutorial. AddQuests sets them, so SetupQuests and
        /// AddQuestRoots must run after it: both read QuestGood.id or hand the item out.
        /// </summary>
        public ItemData QuestGood, QuestGoodRare;
        /// <summary>
        /// SecondQuest lists FirstQuest as its required quest, and the baker quest requires
        /// SecondQuest, so these two open the town's storyline.
        /// </summary>
        public QuestData FirstQuest, SecondQuest;
        /// <summary>
        /// Held only so SetupQuests can give them to the quest manager's three lists. They stay
        /// null until AddQuests runs.
        /// </summary>
        QuestData[] storyQuests, characterQuests, specialQuests;
        /// <summary>
        /// The parent of every quest holder that Quest builds. It must exist before the first Quest
        /// call.
        /// </summary>
        Transform questPrefabs;

        /// <summary>
        /// The order of steps matters here. The goods must exist before the order generators
        /// request them. questPrefabs must exist before the first Quest call. Each quest must exist
        /// before a later quest names it as required.
        /// </summary>
        partial void AddQuests()
        {
            foreach (var currency in Items.entries.OfType<ItemData>().Where(i => i.Category == ItemCategory.Currency)) currency.Weightless = true;
            // Named returns an existing "wheat" unchanged. The price 5 and level 1 apply only when
            // the item is created here.
            QuestGood = Named("wheat", ItemCategory.Product, 5, 1);
            QuestGoodRare = Named("milk", ItemCategory.Resource, 5, 1);
            // Each pass adds two things: a category settings entry and an order generator for that
            // type, four of each in all.
            foreach (var type in new[] { QuestType.Citizen, QuestType.Railway, QuestType.Helicopter, QuestType.Boat })
            {
                // Every category gets the same two currency rewards, basic currency and
                // experience. Each amount is an expression string, not a fixed number.
                Tasks.Settings.Add(new TaskDatabase.CategorySettings
                {
                    Category = type,
                    CurrencyRewards = new List<TaskDatabase.CurrencyReward> { new TaskDatabase.CurrencyReward(Items.basicCurrency, "P * C"), new TaskDatabase.CurrencyReward(Items.exp, "E * C + 1") },
                });
                var task = ScriptableObject.CreateInstance<TaskData>();
                // For example, QuestType.Citizen gives the name "citizen_orders".
                task.name = type.ToString().ToLower() + "_orders";
                // The id is read before the Add below, so it equals the task's index in entries.
                // If the list started empty, the ids are citizen 0, railway 1, helicopter 2 and
                // boat 3.
                task.id = Tasks.entries.Count;
                task.Owner = Tasks;
                task.Category = type;
                // Each generator can request wheat with weight 3 and milk with weight 1, at most
                // one of each.
                task.RequestList.SourceList.Add(new TaskData.WeightedItems { Items = { new TaskData.TagItem { Item = QuestGood } }, Weight = 3, MaxCount = 1 });
                task.RequestList.SourceList.Add(new TaskData.WeightedItems { Items = { new TaskData.TagItem { Item = QuestGoodRare } }, Weight = 1, MaxCount = 1 });
                // The reward list holds only bank currency, with the default weight and count.
                task.RewardList.SourceList.Add(new TaskData.WeightedItems { Items = { new TaskData.TagItem { Item = Items.bankCurrency } } });
                Tasks.entries.Add(task);
            }
            // One hand-made citizen order at level 1: get 2 wheat and earn 30 basic currency. It
            // goes to entries[0], which the casts require to be a TaskData; with an empty starting
            // list that is the citizen generator. PremadeQuestMaxID 0 matches this quest's ID 0.
            var premade = new PremadeQuest { ID = 0, OwnerID = 0, levelNeeded = 1, type = QuestType.Citizen };
            premade.tasks.Add(new QuestTask { itemID = QuestGood.id, itemCount = 2, type = QuestTaskType.Items_Get });
            premade.rewards.Add(new QuestReward { itemID = Items.basicCurrency.id, itemCount = 30, type = QuestRewardType.Items });
            ((TaskData)Tasks.entries[0]).PremadeQuests.Add(premade);
            ((TaskData)Tasks.entries[0]).PremadeQuestMaxID = 0;

            // Created before any Quest call, because Quest parents each holder to this transform.
            questPrefabs = new GameObject("Quest Prefabs").transform;
            // The first quest requires nothing: collect 3 wheat.
            FirstQuest = Quest("quest_first_harvest", QuestCategory.Story, null, Collect(QuestLogicCollect.Kind.Collect, QuestGood, 3));
            // After "bring 2 milk", the inline action adds a stage that completes orders from
            // entries[0]. Unlike Objective<T>, this action calls no Prefabs.Fill on that
            // component.
            SecondQuest = Quest("quest_bring_milk", QuestCategory.Story, FirstQuest, Collect(QuestLogicCollect.Kind.Bring, QuestGoodRare, 2), (go, logic) =>
            {
                var orders = go.AddComponent<QuestLogicCompleteTasks>();
                orders.Target = (TaskData)Tasks.entries[0];
                logic.Add(orders);
            });
            // The storylines, each quest waiting for the one before it and for its level: the town's story, the characters' (ship, train, helicopter), the special one (the fair, the town's name).
            var baker = Quest("quest_baker", QuestCategory.Story, SecondQuest,
                Objective<QuestLogicUseRecipe>(o => { o.Item = Items.GetByName("bread"); o.Count = 1; }),
                Collect(QuestLogicCollect.Kind.Spend, QuestGood, 2),
                Objective<QuestLogicDoJob>(o => { o.Entities.List.Add(Entities["bakery"]); o.Obj = new QuestLogicDoJob_Objective { MinAdd = 1, MaxAdd = 1 }; }),
                Collect(QuestLogicCollect.Kind.Store, Items.GetByName("bread"), 1),
                Objective<QuestLogicGetRandomDrop>(o => { o.ItemToGet = new Item(Items.GetByName("hammer"), 1); o.DropChance = 1f; }));
            // Quest sets no level, so the level is written on the returned asset afterwards.
            // Quests without such a line keep the asset's default level.
            var land = Quest("quest_new_land", QuestCategory.Story, baker,
                Objective<QuestLogicRepairEntity>(o => o.Target = Entities["mill"]),
                Objective<QuestLogicBuild>(o => { o.Data = Entities["field"]; o.Count = -1; }),
                Objective<QuestLogicBuyArea>(o => o.AreaIndex = 1),
                Objective<QuestLogicClearGarbage>(o => o.Obj = new QuestLogicClearGarbage_Objective { Koef = 0.6f }));
            land.Level = 2;
            var growth = Quest("quest_growing_town", QuestCategory.Story, land,
                Objective<QuestLogicIncreasePopulation>(o => o.Obj = new QuestLogicIncreasePopulation_Objective { Koef = 0.1f }),
                Objective<QuestLogicCollectMoney>(o => o.ItemType = Items.basicCurrency),
                Objective<QuestLogicGetDrop>(o => { o.PossibleItems = new[] { new QuestLogicGetDrop.ItemLevelInfo { Item = Items.GetByName("nail"), MinLevel = 1 } }; o.Obj = new QuestLogicGetDrop_Objective { Koef = 2 }; }),
                Objective<QuestLogicQuestsComplete>(o => o.Count = 2));
            growth.Level = 3;
            // This array is the list that SetupQuests gives to the story list, in this order.
            storyQuests = new[] { FirstQuest, SecondQuest, baker, land, growth };
            // The character chain is ship, then train, then flight, each requiring the one before
            // it. The flight quest is built inline inside the array.
            var ship = Quest("quest_first_ship", QuestCategory.Character, null, Objective<QuestLogicLoadShip>());
            var trains = Quest("quest_first_train", QuestCategory.Character, ship, Objective<QuestLogicRailway>(o => o.Count = 1));
            characterQuests = new[] { ship, trains, Quest("quest_first_flight", QuestCategory.Character, trains, Objective<QuestLogicDeliveryStart>(o => o.QuestCount = 1)) };
            // The special chain has two quests. The fair requires nothing, and the neat-town quest
            // requires the fair.
            var fair = Quest("quest_fair", QuestCategory.Special, null,
                Objective<QuestLogicUseClicker>(o => { o.ClickerTypes.Add(2); o.Count = 2; }),
                Objective<QuestLogicFestRepair>(),
                Objective<QuestLogicFestStart>());
            specialQuests = new[] { fair, Quest("quest_neat_town", QuestCategory.Special, fair, Objective<QuestLogicNameCity>(), Objective<QuestLogicBuildFence>(o => o.Data = Entities["fence_wood"])) };
            // The achievements' hall: a tap opens the achievements, and a bubble over it tells of a reward to take. Its category is linked to no other window (the casino is a Decorator).
            var hall = Building("achievements_hall", EntityCategory.RESIDENT, 2, Items.basicCurrency, 0, 0);
            // The hall has no build packs: its shop list is an empty array, not null.
            hall.shopPacks = new EntityBuildData[0];
            ((ComponentMapObject)Entities.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.RESIDENT, Window = typeof(UIAchievementInterface) });
            Place(hall, new Vector3(4, 0, -24));
        }

        /// <summary>An objective of the given kind, its serialized fields set and then filled as Unity's loader would.</summary>
        static System.Action<GameObject, List<QuestLogic>> Objective<T>(System.Action<T> setup = null) where T : QuestLogic
        {
            // Calling Objective creates nothing. The returned action adds the component only when
            // Quest invokes it with its holder. setup runs before Prefabs.Fill, so the fill sees
            // whatever setup wrote.
            return (go, logic) =>
            {
                var objective = go.AddComponent<T>();
                // With no setup given, the component keeps its defaults up to the fill.
                setup?.Invoke(objective);
                Prefabs.Fill(objective, go.transform);
                logic.Add(objective);
            };
        }

        /// <summary>
        /// The lookup comes first. An item already in the database is returned untouched, so the
        /// category, price and level are ignored for it. A new item gets experience 1 on use.
        /// </summary>
        ItemData Named(string name, ItemCategory category, int price, int level)
        {
            var item = Items.GetByName(name);
            if (item != null) return item;
            item = Item(Items, name, category);
            item.SourceBasicPrice = price;
            item.SourceExpOnUse = 1f;
            item.Level = level;
            return item;
        }

        /// <summary>
        /// Like Objective&lt;T&gt;, this defers its work to Quest, but it skips Prefabs.Fill. The
        /// count goes inside the Item, so Collect(Kind.Collect, wheat, 3) asks for an Item of 3
        /// wheat.
        /// </summary>
        static System.Action<GameObject, List<QuestLogic>> Collect(QuestLogicCollect.Kind kind, ItemData item, int count)
        {
            return (go, logic) =>
            {
                var collect = go.AddComponent<QuestLogicCollect>();
                collect.QuestKind = kind;
                collect.Item = new Item(item, count);
                logic.Add(collect);
            };
        }

        /// <summary>A storyline quest and its QuestActionsOrder prefab: one stage with the objectives, then the reward put out for claiming.</summary>
        QuestData Quest(string name, QuestCategory category, QuestData required, params System.Action<GameObject, List<QuestLogic>>[] objectives)
        {
            // The id is the entry count before the Add, so it matches the quest's index in
            // Quests.entries.
            var quest = ScriptableObject.CreateInstance<QuestData>();
            quest.name = name;
            quest.id = Quests.entries.Count;
            quest.Owner = Quests;
            quest.Category = category;
            // The locale keys come from the name. "quest_baker" gets the title key "quest_baker"
            // and the description key "quest_baker_info".
            quest.Title = new StringLocale(name);
            quest.Description = new StringLocale(name + "_info");
            // Every quest built here pays the same reward: 50 basic currency and 10 experience.
            quest.Reward = new[] { new Item(Items.basicCurrency, 50), new Item(Items.exp, 10) };
            // A quest can have at most one required quest. Passing null leaves RequiredQuests at
            // its default.
            if (required != null) quest.RequiredQuests = new[] { required };
            Quests.entries.Add(quest);

            var go = new GameObject(name);
            // The holder stays inactive while its components are added and set. Unity does not
            // wake components on an inactive object, so they start only when the object is
            // activated at the end, once they are complete.
            go.SetActive(false);
            // Passing false keeps the holder's local transform under the prefab root.
            go.transform.SetParent(questPrefabs, false);
            var order = go.AddComponent<QuestActionsOrder>();
            var actions = go.AddComponent<QuestActions>();
            var logic = new List<QuestLogic>();
            // The objectives run in argument order, so stage order matches argument order.
            foreach (var objective in objectives) objective(go, logic);
            var reward = go.AddComponent<QuestActionPutReward>();
            actions.OwnerQuest = quest;
            actions.Stages.AddRange(logic);
            // The reward stage is appended last, so the reward is put out only after every
            // objective. The private logic array holds the objectives alone, without the reward.
            actions.Stages.Add(reward);
            Set(actions, "logic", logic.ToArray());
            order.OwnerQuest = quest;
            order.Acts.Add(actions);
            // The quest asset points back to its order and its holder, so the two are linked both
            // ways.
            Set(quest, "order", order);
            Set(quest, "holder", go);
            Prefabs.Fill(quest, go.transform);
            // Activation comes last, after Prefabs.Fill has seen the finished quest.
            go.SetActive(true);
            return quest;
        }

        /// <summary>The scene's settings of the quest manager, the achievements and the festival, as the scene file holds them.</summary>
        public Component SetupQuests(Component c)
        {
            // Any component can be passed in. Only the branch matching its type changes anything.
            // c is returned unchanged, so a component of none of the three types passes straight
            // through.
            var player = c as Player;
            if (player)
            {
                // Passing true also finds a manager on an inactive child.
                var quests = player.GetComponentInChildren<CBQuestManager>(true);
                Set(quests, "isEnabled", true);
                // These are the arrays from AddQuests. They are null if AddQuests has not run.
                quests.QuestsStory.quests = storyQuests;
                quests.QuestsCharacter.quests = characterQuests;
                quests.QuestsSpecial.quests = specialQuests;
                // Festival repair costs 2 wheat, the first festival gives 1 wheat, and the
                // festival multiplier is 2.
                quests.FestivalRepairItems = new[] { new Item(QuestGood, 2) };
                quests.FirstFestivalItems = new[] { new Item(QuestGood, 1) };
                quests.festivalMultiplier = 2f;
            }
            var achievements = c as AchievementManager;
            if (achievements)
            {
                // The hall is looked up by the name that AddQuests registered with Building.
                Set(achievements, "achievementBuildingData", Entities["achievements_hall"]);
                Set(achievements, "notificationClip", new AnimationClip { name = "notify" });
                Set(achievements, "iconPrefab", Template<IconBubble>("AchievementBubble"));
                var pool = (PooledScrollPanel)Windows.Get(GUIManager.Instance.GetWindow<UIAchievementInterface>(), "achievementsPool");
                // A content rect is created under the scroller first. The element prefab is then
                // moved into it, with its local transform kept.
                pool.Scroller.content = Prefabs.Make<RectTransform>("Content", pool.Scroller.transform);
                ((RectTransform)pool.Scroller.transform).sizeDelta = new Vector2(600, 600);
                pool.ElementPrefab.transform.SetParent(pool.Scroller.content, false);
                ((RectTransform)pool.ElementPrefab.transform).sizeDelta = new Vector2(600, 100);
                var line = pool.ElementPrefab.AddComponent<AchievementLine>();
                // The line gets three medal images, and the manager below gets three icons, so the
                // counts match.
                Set(line, "medals", Enumerable.Range(0, 3).Select(i => Prefabs.Make<UnityEngine.UI.Image>("Medal " + i, line.transform)).ToArray());
                // The fill runs after the medals are set, so it sees them.
                Prefabs.Fill(line, line.transform);
                // Prefabs.Make is called inside the loop, so each of the two reward items gets its
                // own new Rewards Panel.
                foreach (var reward in new[] { "rewardGemItem", "rewardExpItem" }) ((Component)Windows.Get(line, reward)).transform.SetParent(Prefabs.Make<RectTransform>("Rewards Panel", line.transform), false);
                // The three icons are 4×4 sprites cut from blank textures, each pivoted at its
                // corner.
                Set(achievements, "achievementsIcons", Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero)).ToArray());
                // Goals per level: harvester 5 then 20 wheat collected; orders 3 citizen orders
                // fulfilled; town_builder 1 then 5 houses built. Unused filters are empty lists or
                // arrays, not null.
                achievements.Achivements = new List<Achievement>
                {
                    new Achievement { name = "harvester", actionType = AchievementType.Collect, itemIds = new List<int> { QuestGood.id }, EntityCategory = new EntityCategory[0],
                        levels = { new AchievementLevel { goal = 5, reward = new Item(Items.bankCurrency, 5), ExpReward = 10 }, new AchievementLevel { goal = 20, reward = new Item(Items.bankCurrency, 10), ExpReward = 20 } } },
                    new Achievement { name = "orders", actionType = AchievementType.Fulfill, questTypeNeeded = QuestType.Citizen, itemIds = new List<int>(), EntityCategory = new EntityCategory[0],
                        levels = { new AchievementLevel { goal = 3, reward = new Item(Items.basicCurrency, 100), ExpReward = 10 } } },
                    new Achievement { name = "town_builder", actionType = AchievementType.Build, itemIds = new List<int>(), EntityCategory = new[] { EntityCategory.House },
                        levels = { new AchievementLevel { goal = 1, reward = new Item(Items.bankCurrency, 3), ExpReward = 5 }, new AchievementLevel { goal = 5, reward = new Item(Items.bankCurrency, 10), ExpReward = 20 } } },
                };
            }
            var festival = c as FestivalManager;
            if (festival)
            {
                // The first festival stock is 5 wheat and 2 milk. Restocks fall at hours 0, 8 and
                // 16.
                festival.FirstGenerationItems = new[] { new Item(QuestGood, 5), new Item(QuestGoodRare, 2) };
                festival.RestockHours = new[] { 0, 8, 16 };
                festival.Level = 2;
            }
            return c;
        }

        /// <summary>The scene's quest roots: the quest givers' character prefabs and the tutorial roots (a first-day tutorial that starts once on profile load: it stops the port's captain and sets him waiting by his locked area, then welcomes the player).</summary>
        public void AddQuestRoots()
        {
            // The giver stays inactive and becomes both the only prefab of CharacterPrefabs and
            // its child.
            var giver = new GameObject("Default");
            giver.SetActive(false);
            Prefabs.Make<CharacterPrefabs>("CharacterPrefabs", setup: c => { giver.transform.SetParent(c.transform, false); Set(c, "prefabs", new[] { giver }); });
            var template = ((Transform)Windows.Get(Windows.Get(UIActiveQuest.instance, "questGuiList"), "prefab")).gameObject;
            // The template is deactivated before the button is added and filled, so the button
            // does not wake on it.
            template.SetActive(false);
            Prefabs.Fill(template.AddComponent<UiActiveQuestButton>(), template.transform);
            var window = GUIManager.Instance.GetWindow<QuestsInterface>();
            Prefabs.Make<UnityEngine.UI.Text>("Text", ((Component)Windows.Get(window, "takeRewardButton")).transform);
            // Every descendant of the three templates is switched on. The template roots keep
            // their own state, because each root is skipped.
            foreach (var element in new[] { template.transform, Windows.Template<QuestLine>(Windows.Get(window, "questItem")).transform, Windows.Template<ItemPrefab>(Windows.Get(window, "rewardsItem")).transform })
                foreach (var node in element.GetComponentsInChildren<Transform>(true)) if (node != element) node.gameObject.SetActive(true);
            var go = new GameObject("Tutorial First Day");
            go.SetActive(false);
            var tutorial = go.AddComponent<Mimenia.SDK.Tutorial.Tutorial>();
            // The lessons' play-count condition checks this same key, "first_day".
            tutorial.SavegameKey = "first_day";
            var autoStart = typeof(Mimenia.SDK.Tutorial.Tutorial).GetField("AutoStart", AnyField);
            // AutoStart is read through reflection, so its enum type is not named here.
            // Enum.ToObject turns 2 into a value of the field's own type. The same FieldInfo is
            // passed to AddLessons and AddTutorials.
            autoStart.SetValue(tutorial, System.Enum.ToObject(autoStart.FieldType, 2));
            var welcome = go.AddComponent<Mimenia.SDK.Tutorial.TutorialStageDialog>();
            welcome.Text = new StringLocale("tut_welcome");
            welcome.ForceUISpeaker = true;
            welcome.Position = UITutorialInterface.TutorialPosition.TopLeft;
            var gift = go.AddComponent<TutorialActionGiveItem>();
            gift.Items = new[] { new Item(QuestGood, 2) };
            var exp = go.AddComponent<TutorialActionGiveExp>();
            exp.GiveType = TutorialActionGiveExp.Type.ExactValue;
            exp.GiveExp = 10;
            // With WaitForAnim false, the stage does not wait for an animation after granting the
            // experience.
            exp.WaitForAnim = false;
            var wait = go.AddComponent<TutorialConditionsOnItemCollected>();
            wait.ItemData = QuestGood;
            // The stage waits for 10 wheat collected, and the bank-currency prize follows it.
            wait.Count = 10;
            var prize = go.AddComponent<TutorialActionGiveItem>();
            prize.Items = new[] { new Item(Items.bankCurrency, 3) };
            var captain = go.AddComponent<TutorialActionSetTarget>();
            captain.Type = TutorialActionSetTarget.SortType.ByEntity;
            // The captain must already be registered by AddTransport's Mob call, or GetByName
            // gives null and .id throws. The id is narrowed to ushort for the target list.
            captain.Data = new[] { (ushort)Entities.GetByName("captain").id };
            var stop = go.AddComponent<TutorialActionChangeState>();
            stop.NewState = EntityState.IDLE;
            var waiting = go.AddComponent<TutorialActionChangeState>();
            waiting.NewState = EntityState.BROKEN;
            // The stages run in list order. The two state changes sit between setting and clearing
            // the captain as target. The welcome, the gifts and the wait come after the target is
            // cleared.
            tutorial.Stages.AddRange(new TutorialStage[] { captain, stop, waiting, go.AddComponent<TutorialActionClearTarget>(), welcome, gift, exp, wait, prize });
            go.SetActive(true);
            AddLessons(autoStart);
            AddTutorials(autoStart);
        }

        /// <summary>The guided lessons, run once the first-day tutorial is done: buy and place a field, watch how fields are sown, bake bread (the wheat granted), speed it up for free, collect it.</summary>
        void AddLessons(System.Reflection.FieldInfo autoStart)
        {
            // The button component is added to the factory window's speed-up button itself,
            // outside the lessons' holder.
            GUIManager.Instance.GetWindow<UIFactory>().TaskPanel.SpeedUpButton.gameObject.AddComponent<UISpeedUpButton>();
            var go = new GameObject("Tutorial Lessons");
            go.SetActive(false);
            var lessons = go.AddComponent<Mimenia.SDK.Tutorial.Tutorial>();
            lessons.SavegameKey = "lessons";
            autoStart.SetValue(lessons, System.Enum.ToObject(autoStart.FieldType, 2));
            // The lessons open with this weak action and then wait until "first_day" has played.
            // The next action sets IsWeak to false, before the buy stage.
            var waiting = go.AddComponent<TutorialActionSetWeak>();
            var firstDay = go.AddComponent<TutorialConditionPlayCount>();
            // This tag must equal the first-day tutorial's SavegameKey.
            Set(firstDay, "tutorialTag", "first_day");
            firstDay.Type = TutorialConditionPlayCount.ConditionType.Played;
            var strong = go.AddComponent<TutorialActionSetWeak>();
            strong.IsWeak = false;
            var buy = go.AddComponent<TutorialPrefabBuyItem>();
            // First throws if no entity is named "field", so the field must already be registered.
            buy.Entity = Entities.entries.OfType<EntityData>().First(e => e.name == "field");
            buy.AutoOpen = TutorialPrefabBuyItem.OpenType.OpenShop;
            buy.AutoTarget = false;
            var sow = go.AddComponent<TutorialActionShowAnimation>();
            sow.CanSkip = true;
            var bakeries = go.AddComponent<TutorialActionFindTargets>();
            bakeries.Item = Items.GetByName("bread");
            var bake = go.AddComponent<TutorialPrefabJobStart>();
            // The job stage uses the same bread that the target search looks for.
            bake.Item = bakeries.Item;
            bake.AddLacking = true;
            bake.RequiredActions = 1;
            var speedup = go.AddComponent<TutorialPrefabSpeedup>();
            speedup.FreeSpeedup = true;
            var collect = go.AddComponent<TutorialPrefabJobCollect>();
            collect.RequiredActions = 1;
            // The stage order follows the lesson's path: wait, buy a field, watch sowing, find
            // bakeries, bake, speed up, collect.
            lessons.Stages.AddRange(new TutorialStage[] { waiting, firstDay, strong, buy, sow, bakeries, bake, speedup, collect });
            go.SetActive(true);
        }
    }
}
