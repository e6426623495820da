/*
 * Exercises citizen orders, storyline and character quests, achievements and tutorials by driving
 * the game with simulated taps, drags and engine-loop time, then checking inventory counts, quest
 * state and widget text. The quest helpers build on each other: Begin taps the quest notification
 * until a quest is active, Open clicks that quest's HUD button to get the quest window, Rows reads
 * the progress texts, and Claim joins them with the reward click. The tutorial tests share Said,
 * which waits for a line of dialog, and Next, which advances it; PlayLessons is the common start
 * of two of them. All state is read through Player.Current and scene singletons.
 */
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
            // Boots rather than plays, so the first-run tutorial is still pending when the tests
            // begin.
            Launch.Boot();
            EngineLoop.Run(5f);
            Assert.True(Player.Current.Loaded);
        }

        /// <summary>
        /// Looked up on every access rather than cached.
        /// </summary>
        static ItemData Wheat => ItemDatabase.instance.GetByName("wheat");

        static int Count(ItemData item) => Player.Current.Items.ItemCount(item.id);

        [Fact]
        public void J37_GenerateItemOrders()
        {
            Launch.Play();
            Launch.BreakTutorials();
            // Twelve simulated seconds pass before citizens are expected to hold orders.
            EngineLoop.Run(12f);
            var citizens = Player.Current.CitizenQuests;
            // Single requires exactly one premade quest among the active ones; its first task asks
            // for 2 wheat.
            var premade = citizens.ActiveQuests.OfType<PremadeQuest>().Single();
            Assert.Equal(new[] { Wheat.id, 2 }, new[] { premade.tasks[0].itemID, premade.tasks[0].itemCount });
            // The requested total equals the wheat summed over the tasks of all active quests.
            Assert.Equal(citizens.ActiveQuests.SelectMany(q => q.tasks).Where(t => t.itemID == Wheat.id).Sum(t => t.itemCount), citizens.GetItemRequested(Wheat.id));
            // Picks a citizen whose order is generated, not the premade one.
            var citizen = Player.Current.Entities.GetEntities<EntityCitizen>().Find(c => c.Quest != null && c.Quest != premade);
            var order = citizen.Quest;
            Assert.NotEqual(QuestComplexity.Premade, order.complex);
            Assert.NotEmpty(order.tasks);
            // Exactly one non-null reward pays the basic currency.
            var reward = order.rewards.Single(r => r != null && r.itemID == ItemDatabase.instance.basicCurrencyId);
            Assert.True(reward.itemCount > 0);

            // NoCheck grants every task's items, so the order can be fulfilled.
            foreach (var task in order.tasks) Player.Current.Items.AddItem(task.itemID, task.itemCount, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            int coins = Count(ItemDatabase.instance.basicCurrency), wheat = Count(Wheat);
            Launch.Tap(citizen);
            EngineLoop.Run(1f);
            var window = Launch.Window<UIMobsInterface>();
            // Presses the order item at (100, 300), moves it 10 px and then 390 px further, and
            // releases it.
            Pointer.Press(window.GetComponentInChildren<DragItemPrefab>().gameObject, new Vector2(100, 300));
            Pointer.Move(new Vector2(110, 300));
            Pointer.Move(new Vector2(500, 300));
            Pointer.Release();
            Assert.False(window.IsOpened);
            // Fulfilling pays the reward; a 30-coin reward, for example, raises coins by 30.
            Assert.Equal(coins + reward.itemCount, Count(ItemDatabase.instance.basicCurrency));
            // Only the wheat named by the order's tasks is taken from the inventory.
            Assert.Equal(wheat - order.tasks.Where(t => t.itemID == Wheat.id).Sum(t => t.itemCount), Count(Wheat));
            Assert.DoesNotContain(order, citizens.ActiveQuests);
        }

        [Fact]
        public void J38_StorylineQuests()
        {
            Launch.Play();
            Launch.BreakTutorials();
            // Right after the tutorials are broken, the notification offers the first storyline
            // quest.
            var first = Quest("quest_first_harvest");
            Assert.Same(first, UIQuestNotification.Instance.Quest);
            var order = Begin(first);
            Assert.False(order.Active.IsComplete());
            var window = Open(first);
            Assert.Equal("The first harvest", Launch.Part<Text>(window, "titleText").text);
            // A single row shows 0 of the 3 wheat needed.
            Assert.Equal(new[] { "0/3" }, Rows(window));
            // Only reward entries whose GameObject is active count; two are expected.
            Assert.Equal(2, Launch.Part<GUIList>(window, "rewardsItem").entries.Count(e => e.gameObject.activeSelf));
            // While the quest is unfinished, the reward button is labelled "next" and only closes
            // the window; it leaves no reward pending.
            Assert.Equal(Language.Get("next"), Launch.Part<Button>(window, "takeRewardButton").GetComponentInChildren<Text>().text);
            Launch.Click(window, "takeRewardButton");
            Assert.False(window.IsOpened);
            Assert.Empty(Player.Current.Quests.GetRewardsPending());

            Player.Current.Items.AddItem(Wheat.id, 3, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            // Three wheat complete the objective, and after a second the order waits with its
            // reward pending.
            Assert.Contains(order, Player.Current.Quests.GetRewardsPending());
            window = Open(first);
            Assert.Equal(new[] { "3/3" }, Rows(window));
            Assert.Equal(Language.Get("take_reward"), Launch.Part<Button>(window, "takeRewardButton").GetComponentInChildren<Text>().text);
            int coins = Count(ItemDatabase.instance.basicCurrency);
            Launch.Click(window, "takeRewardButton");
            // Taking the reward pays exactly 50 coins.
            Assert.Equal(coins + 50, Count(ItemDatabase.instance.basicCurrency));
            // Seven seconds pass before completion is recorded and the notification moves on to
            // the milk quest.
            EngineLoop.Run(7f);
            Assert.True(Player.Current.Quests.IsComplete(first));
            Assert.Same(Quest("quest_bring_milk"), UIQuestNotification.Instance.Quest);
        }

        /// <summary>
        /// Looks up a quest definition by name; First throws if none exists.
        /// </summary>
        static QuestData Quest(string name) { return QuestDatabase.Instance.entries.OfType<QuestData>().First(q => q.name == name); }

        /// <summary>The player taps the quest notification, one pending quest after another, until the given quest has begun.</summary>
        static QuestActionsOrder Begin(QuestData quest)
        {
            // At most four taps, two seconds apart; the loop stops as soon as the quest is active,
            // and returns null if it never starts.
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
            // Only UiActiveQuestButton entries are searched, and only those visible in the
            // hierarchy that hold an order for the given quest.
            var buttons = Launch.Part<GUIList>(UIActiveQuest.instance, "questGuiList").entries.OfType<UiActiveQuestButton>();
            Launch.Click(buttons.First(b => b.gameObject.activeInHierarchy && b.QuestActionsOrder != null && b.QuestActionsOrder.OwnerQuest == quest), "button");
            EngineLoop.Run(1f);
            return Launch.Window<QuestsInterface>();
        }

        /// <summary>The progress the quest window's rows show.</summary>
        static string[] Rows(QuestsInterface window)
        {
            // Inactive list entries are skipped; each active entry yields a "have/need" text such
            // as "0/3".
            return Launch.Part<GUIList>(window, "questItem").entries.Where(e => e.gameObject.activeSelf).Select(e => Launch.Part<Text>(e, "itemProgress").text).ToArray();
        }

        /// <summary>The player opens the finished quest from the HUD and takes its reward; the quest ends.</summary>
        static void Claim(QuestData quest)
        {
            var window = Open(quest);
            // Each row's two halves must match, so "3/3" passes while "2/3" fails before any
            // click.
            Assert.All(Rows(window), r => Assert.Equal(r.Split('/')[1], r.Split('/')[0]));
            Launch.Click(window, "takeRewardButton");
            // Seven seconds, as in J38, before completion is checked.
            EngineLoop.Run(7f);
            Assert.True(Player.Current.Quests.IsComplete(quest));
        }

        [Fact]
        public void J39_QuestObjectives()
        {
            Launch.Play();
            var fair = Quest("quest_fair");
            Assert.NotNull(Begin(fair));
            // The camera position is captured so the info button's effect can be measured.
            var camera = GameCamera.instance.transform.position;
            // The info button of the first objective row moves the camera.
            Launch.Click(Launch.Part<GUIList>(Open(fair), "questItem")[0], "infoButton");
            EngineLoop.Run(2f);
            Assert.NotEqual(camera, GameCamera.instance.transform.position);
            // Taps every clicker entity on the map.
            foreach (var bush in Player.Current.Entities.GetEntities<EntityClicker>()) Launch.Tap(bush);
            var glade = Player.Current.Entities.GetEntity("festival");
            // The glade is tapped twice: the first time confirms the repair, the second confirms
            // the festival.
            Launch.Tap(glade);
            Launch.Click(Launch.Window<UIRepairFestival>(), "okButton");
            Launch.Tap(glade);
            Launch.Click(Launch.Window<UIFestivalInterface>(), "okButton");
            EngineLoop.Run(8f);
            Claim(fair);
            // Ends the festival that was started above before the next quest begins.
            Player.Current.Quests.EndFestival();

            var town = Quest("quest_neat_town");
            var neat = Begin(town);
            Launch.Click(UIMainInterface.MainInterface, "renameCityButton");
            Launch.Part<InputField>(Launch.Window<BillboardInterface>(), "inputField").text = "Springfield";
            Launch.Click(Launch.Window<BillboardInterface>(), "okButton");
            // Renaming the town alone does not complete the quest; buying four wooden fences at
            // the house does.
            Assert.False(neat.Active.IsComplete());
            Launch.Buy("fence_wood", 4, Player.Current.Entities.GetEntity("house").ViewObjectWorldPosition);
            EngineLoop.Run(1f);
            Claim(town);
        }

        [Fact]
        public void StoryQuests_BringGivesTheItemsOnClaim()
        {
            Launch.Play();
            Launch.BreakTutorials();
            // Claiming the first quest is what unlocks the milk quest.
            Begin(Quest("quest_first_harvest"));
            Player.Current.Items.AddItem(Wheat.id, 3, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            Claim(Quest("quest_first_harvest"));
            var second = Begin(Quest("quest_bring_milk"));
            // The milk quest has two objectives; two milk satisfy the first, but not the whole
            // quest.
            Assert.Equal(2, second.Active.GetObjectives().Count);
            var milk = ItemDatabase.instance.GetByName("milk");
            int milkBefore = Count(milk);
            Player.Current.Items.AddItem(milk.id, 2, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Assert.True(second.Active.GetObjectives()[0].IsComplete);
            Assert.False(second.Active.IsComplete());
            var citizens = Player.Current.CitizenQuests;
            // Completes a citizen quest generated from the first task template; Claim below passes
            // only once this counts for the remaining objective.
            citizens.complete(citizens.GenerateQuest(TaskDatabase.instance[0]));
            EngineLoop.Run(1f);
            Claim(Quest("quest_bring_milk"));
            // Claiming takes the two granted milk, so the count returns to its value before the
            // grant.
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
            Launch.OpenPort();
            Launch.Tap(port);
            // Confirms the port's need-item window before the second tap.
            Launch.Click(Launch.Window<UIDefaultNeedItem>(), "okButton");
            EngineLoop.Run(3f);
            Launch.Tap(port);
            EngineLoop.Run(3f);
            Assert.False(ship.Active.IsComplete());
            // Grants every item each port request asks for, then taps every boat box so the
            // shipment is loaded.
            foreach (var r in port.Requests) Player.Current.Items.AddItem(r.Item.id, r.Item.Count, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            foreach (var box in DeskShipController.Instance.BoatBox) Launch.Tap(box.transform.position);
            EngineLoop.Run(1f);
            Claim(Quest("quest_first_ship"));

            var trains = Begin(Quest("quest_first_train"));
            var citizens = Player.Current.CitizenQuests;
            // A completed citizen quest does not advance the train quest.
            citizens.complete(citizens.GenerateQuest(TaskDatabase.instance[0]));
            Assert.False(trains.Active.IsComplete());
            var railway = Player.Current.TrainQuests;
            // A completed railway quest from the second task template does.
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
            // Dragging the house card from (100, 300) to (900, 300) places it, which leaves
            // exactly one builder box.
            Pointer.Drag(card.gameObject, new Vector2(100, 300), new Vector2(900, 300));
            var box = Player.Current.Entities.GetEntities<EntityBuilder>().Single();
            Launch.Tap(new Vector3(-20, 0, 20));
            EngineLoop.Run(11f);
            Launch.Tap(box);
            // After the box is tapped and six seconds pass, the achievement is done and a bubble
            // shows over its building.
            EngineLoop.Run(6f);
            Assert.True(builder.done);
            var bubble = AchievementManager.Instance.AchievementBuildingView.BubbleNode.GetComponentInChildren<IconBubble>();
            Assert.NotNull(bubble);

            Launch.Tap(Player.Current.Entities.GetEntity("achievements_hall"));
            var window = Launch.Window<UIAchievementInterface>();
            Assert.True(window.IsOpened);
            EngineLoop.Run(1f);
            // Exactly one achievement line may show an active reward button.
            var line = window.GetComponentsInChildren<AchievementLine>().Single(l => Launch.Part<Button>(l, "takeRewardButton").gameObject.activeInHierarchy);
            int gems = Count(ItemDatabase.instance.bankCurrency);
            Launch.Click(line, "takeRewardButton");
            // The reward pays three gems, raises the achievement to level 1, closes the window and
            // removes the bubble.
            Assert.Equal(gems + 3, Count(ItemDatabase.instance.bankCurrency));
            Assert.Equal(1, builder.level);
            Assert.False(window.IsOpened);
            Assert.Null(AchievementManager.Instance.AchievementBuildingView.BubbleNode.GetComponentInChildren<IconBubble>());
            // The save stores the level under the achievement's index plus "_l"; index 4, for
            // example, gives the key "4_l".
            Assert.Equal(1, Player.Current.AchievementSaveData.Serialize().Get(AchievementManager.Instance.Achivements.IndexOf(builder) + "_l", 0));
        }

        [Fact]
        public void J42_GuideThePlayer()
        {
            Loaded();
            var dialog = GUIManager.Instance.GetWindow<UITutorialInterface>();
            // After Loaded, the tutorial dialog is already open with its next button showing.
            Assert.True(dialog.IsOpened);
            Assert.True(UITutorialInterface.NextButton.gameObject.activeSelf);
            int wheat = Count(Wheat);
            Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
            Assert.False(dialog.IsOpened);
            // Pressing next closes the dialog and grants 2 wheat.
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
            // Pressing next once records one play of first_day.
            Assert.Equal(1, Tutorials.PlayCount("first_day"));
            int gems = Count(ItemDatabase.instance.bankCurrency);
            // Ten wheat end the tutorial, which pays three gems and saves first_day as 1.
            Player.Current.Items.AddItem(Wheat.id, 10, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            EngineLoop.Run(1f);
            Assert.False(tutorial.IsPlaying());
            Assert.Equal(gems + 3, Count(ItemDatabase.instance.bankCurrency));
            Assert.Equal(1, Player.Current.GetComponent<Tutorials>().Serialize().Get("first_day", 0));
            // Once finished, TryBegin does not start the tutorial again.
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
            // After four seconds the camera pivot is within 0.5 of (-4, 0, -10).
            Assert.True(Vector3.Distance(new Vector3(-4, 0, -10), GameCamera.instance.GetPivot()) < 0.5f);
            // The town tutorial is playing a cutscene whose only UI target is the mayor, standing
            // at (-4, 0, -12).
            Assert.IsType<TutorialActionPlayCutscene>(town.Stage);
            var mayor = town.UITargets.Single().GetComponent<TownUnit>();
            Assert.Equal(new Vector3(-4, 0, -12), mayor.transform.position);
            // During the cutscene the HUD is hidden, and tapping the bakery does not open its
            // factory window.
            Assert.False(Launch.Part<bool>(hud, "isUIVisible"));
            Launch.Tap(bakery);
            Assert.False(GUIManager.Instance.GetWindow<UIFactory>().IsOpened);
            EngineLoop.Run(2f);
            Assert.Equal(3f, mayor.Speed);
            Assert.False(mayor.MoveAroundWithNavigator);
            Said("tut_mayor_hello", 6f);
            var body = mayor.GetComponentInChildren<Animator>();
            // The mayor has walked from z = -12 to within 0.5 of z = -7, appears reverted and
            // plays "hello" with the animator paused.
            Assert.True(Vector3.Distance(new Vector3(-4, 0, -7), mayor.transform.position) < 0.5f);
            Assert.True(mayor.appearance.Reverted);
            Assert.True(body.GetBool("hello"));
            Assert.False(body.enabled);
            Assert.NotEmpty(mayor.GetComponentsInChildren<BubbleGroup>());
            Assert.Contains("congrats", AudioController.Played);
            // Advancing resumes the animator, starts the mayor moving and shows the HUD again.
            Next();
            Assert.True(body.enabled);
            Assert.True(mayor.IsMoving);
            Assert.True(Launch.Part<bool>(hud, "isUIVisible"));
            Said("tut_mill_broken");
            Assert.Empty(town.UITargets);
            // While the mill line is shown, the shop button does not open the shop.
            Launch.Click(hud, "shopButton");
            Assert.False(GUIManager.Instance.GetWindow<ShopWindow>().IsOpened);
            var mill = (EntityRepairable)Player.Current.Entities.GetEntity("mill");
            Next();
            // Next starts the repair with a playing Puff particle system, and three seconds later
            // the mill counts as repaired.
            Assert.True(mill.IsRepairing);
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("Puff") && p.isPlaying);
            EngineLoop.Run(3f);
            Assert.True(mill.IsRepaired);
            int exp = Count(ItemDatabase.instance.exp);
            // Tapping until the repair ends pays 10 experience.
            Launch.TapUntil(mill, () => !mill.IsRepairing);
            Assert.Equal(exp + 10, Count(ItemDatabase.instance.exp));
            Assert.False(mill.IsRepairing);

            Said("tut_gift_box");
            var box = Player.Current.Entities.GetEntity("flowers");
            Assert.IsType<EntityBuilder>(box);
            // The gift box is a builder placed at the house's view position offset by -3 on z.
            Assert.Equal(Player.Current.Entities.GetEntity("house").ViewObjectPosition + new Vector3(0, 0, -3), box.ViewObjectPosition);
            Next();
            // Tapping until the box starts opening, plus two seconds, replaces the builder with a
            // different entity.
            Launch.TapUntil(box, () => Launch.Part<bool>(box, "isOpening"));
            EngineLoop.Run(2f);
            Assert.IsNotType<EntityBuilder>(Player.Current.Entities.GetEntity("flowers"));
            var bushes = Player.Current.Entities.GetEntities(EntityDatabase.instance["berry bush"]);
            Assert.Equal(3, bushes.Count);
            // Three berry bushes exist, and the only ready one stands at (-4, 0, -18).
            Assert.Equal(new Vector3(-4, 0, -18), bushes.Single(b => b.CurrentEntityState == EntityState.READY).ViewObjectWorldPosition);
            var stones = Player.Current.Entities.GetEntity("stones");
            Said("tut_stones");
            // The stones cannot be clicked until Next, which removes them from the entity list.
            Assert.False(stones.GetData<ComponentMapObjectData>().IsClickable);
            Next();
            EngineLoop.Run(1f);
            Assert.DoesNotContain(stones, Player.Current.Entities.GetEntities());
            Said("tut_pick_up");
            int wheat = Count(Wheat);
            Next();
            // Tapping the most recently spawned item object picks up 3 wheat.
            Launch.Tap(ItemObject.Items.Last().transform.position);
            Assert.Equal(wheat + 3, Count(Wheat));

            Said("tut_citizen_order");
            var milk = ItemDatabase.instance.GetByName("milk");
            Assert.Equal(1, Count(milk));
            // Single requires exactly one citizen whose order asks for one milk and nothing else.
            var citizen = Player.Current.Entities.GetEntities<EntityCitizen>().Single(c => c.Quest != null && c.Quest.tasks.Count == 1 && c.Quest.tasks[0].itemID == milk.id && c.Quest.tasks[0].itemCount == 1);
            Next();
            var mobs = GUIManager.Instance.GetWindow<UIMobsInterface>();
            Launch.Scroll(citizen.ViewObjectPosition);
            // Scrolls to the citizen and taps until the mobs window is open for that citizen.
            Launch.TapUntil(citizen, () => mobs.IsOpened && Launch.Part<EntityCitizen>(mobs, "_entityCustomer") == citizen);
            var order = mobs.GetComponentsInChildren<DragItemPrefab>().First().gameObject;
            // Dragging the order item 200 px to the right hands over the one milk.
            Launch.Drag(order, (Vector2)order.transform.position + new Vector2(200, 0));
            Assert.Equal(0, Count(milk));

            Said("tut_mill_flour");
            var grinding = mill.GetData<ComponentJobQueueData>().GetCurrentJob();
            Assert.Equal("flour", grinding.AsItem.name);
            // The mill's current job grinds flour, with a timer of at most 180.
            Assert.True(grinding.Timer <= 180);
            var ship = Steamship.instance.transform.position;
            Next();
            EngineLoop.Run(1f);
            // Advancing sets the steamship moving.
            Assert.NotEqual(ship, Steamship.instance.transform.position);
            Said("tut_ship_later");
            var delivery = Player.Current.Entities.GetEntity<EntityDelivery>();
            Next();
            // Up to twenty seconds for the helicopter line; once it shows, the delivery vehicle is
            // available.
            Said("tut_helicopter", 20f);
            Assert.True(delivery.Vehicle.available);
            Next();
            Assert.True(AreaManager.instance[1].Unlocked);
            int saves = 0;
            // Counts OnSaved calls over the new-land and shop steps.
            System.Action<Player> saved = p => saves++;
            Player.OnSaved += saved;
            Said("tut_new_land");
            Next();
            Assert.Same(Launch.Part<UnityEngine.UI.Button>(hud, "shopButton").gameObject, town.UITargets.Single());
            Said("tut_shop");
            Next();
            // Unsubscribed before the assertion, so saves later in the test are not counted;
            // exactly one happened in between.
            Player.OnSaved -= saved;
            Assert.Equal(1, saves);
            Assert.True(GUIManager.Instance.GetWindow<ShopWindow>().IsOpened);
            Launch.Click(GUIManager.Instance.GetWindow<ShopWindow>(), "closeButton");
            Assert.Equal(2, Player.Current.level);
            Assert.False(town.IsPlaying());
            Assert.Equal(1, Tutorials.PlayCount("town_end"));
            // Unity's overloaded equality makes the destroyed mayor compare equal to null.
            Assert.True(mayor == null);
            EngineLoop.Run(1f);
            Launch.Click(Launch.Window<UILevelUpInterface>(), "takeRewardButton");
            EngineLoop.Run(1f);

            Launch.OpenPort();
            var pier = Player.Current.Entities.GetEntity<EntityPortPlane>();
            // The zoo tutorial is marked weak.
            Assert.True(Tutorial("zoo").IsWeak);
            Launch.Scroll(pier.ViewObjectPosition);
            // Taps the pier until the tutorial dialog opens.
            Launch.TapUntil(pier, UITutorialInterface.IsOpen);
            Said("tut_hydroplane");
            Assert.False(pier.Unlocked);
            Next();
            Assert.True(pier.Unlocked);
            // Unlocking the pier does not make its airplane available at once; the next line waits
            // up to six seconds for that.
            Assert.False(pier.Airplane.available);
            Said("tut_hydroplane_tap", 6f);
            Assert.True(pier.Airplane.available);
            Next();
            // After Next the dialog is closed; the same text is then awaited for up to ten
            // seconds.
            Assert.False(UITutorialInterface.IsOpen());
            Said("tut_hydroplane_tap", 10f);
            var timer = GUIManager.Instance.GetWindow<UITouristsTimerWindow>();
            // Taps the pier until its tourists timer window opens; advancing the dialog closes it.
            Launch.TapUntil(pier, () => timer.IsOpened);
            Said("tut_hydroplane_timer");
            Next();
            Assert.False(timer.IsOpened);
            Said("tut_tourists", 4f);
            // After the tourists line, at least one tourist entity exists.
            Assert.NotEmpty(Player.Current.Entities.GetEntities<EntityTourist>());
            Next();
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, 200, null, StatisticTag.NONE, ProcessMethod.Force); // level 3, when James comes

            Said("tut_james");
            Next();
            var friends = GUIManager.Instance.GetWindow<UIFriendsInterface>();
            Assert.True(friends.IsOpened);
            // The tutorial's single UI target is that friend's entry in the friends window.
            Assert.Same(friends.GetFriend("James").gameObject, Tutorial("james").UITargets.Single());
            Said("tut_james_friend");
            Next();
            Assert.False(friends.IsOpened);
            Launch.Click(Launch.Window<UILevelUpInterface>(), "takeRewardButton");
            EngineLoop.Run(1f);
            int coins = Count(ItemDatabase.instance.basicCurrency);
            var gift = FriendReward.Instance.GetGift("James").transform;
            for (int i = 0; i < 5; i++) Launch.WaitClear(gift.position, gift); // a customer may stand a while in front of the gift
            Launch.Tap(gift.position);
            // Tapping the friend's gift pays 20 coins.
            Assert.Equal(coins + 20, Count(ItemDatabase.instance.basicCurrency));
            Said("tut_james_helps");
            Next();

            var glade = Player.Current.Entities.GetEntity("festival");
            Launch.Scroll(glade.ViewObjectPosition);
            // The glade is tapped until the repair window opens, then again until the tutorial
            // speaks.
            Launch.TapUntil(glade, () => GUIManager.Instance.GetWindow<UIRepairFestival>().IsOpened);
            Launch.Click(GUIManager.Instance.GetWindow<UIRepairFestival>(), "okButton");
            Launch.TapUntil(glade, UITutorialInterface.IsOpen);
            Said("tut_festival_free");
            Next();
            // Advancing does not open the new-festival window, yet the festival is active.
            Assert.False(GUIManager.Instance.GetWindow<UINewFestivalInterface>().IsOpened);
            Assert.True(Player.Current.Quests.IsFestivalActive());
            Said("tut_festival_on");
            Next();
            Assert.False(Tutorial("first_festival").IsPlaying());
        }

        /// <summary>Runs until the tutorial's dialog shows the given text.</summary>
        static void Said(string text, float seconds = 2f)
        {
            var dialog = GUIManager.Instance.GetWindow<UITutorialInterface>();
            // Polls in quarter-second steps until the dialog is open with the given text, or until
            // seconds run out; the default of 2 allows up to 8 steps.
            for (float t = 0; t < seconds && !(UITutorialInterface.IsOpen() && Launch.Part<UnityEngine.UI.Text>(dialog, "text").text == text); t += 0.25f) EngineLoop.Run(0.25f);
            // Asserted even after a timeout, so a failure reports the text actually shown.
            Assert.Equal(text, Launch.Part<UnityEngine.UI.Text>(dialog, "text").text);
            Assert.True(UITutorialInterface.IsOpen());
        }

        /// <summary>
        /// Finds the tutorial by its save key; First throws if no such tutorial is in the scene.
        /// </summary>
        static Mimenia.SDK.Tutorial.Tutorial Tutorial(string key) { return Object.FindObjectsOfType<Mimenia.SDK.Tutorial.Tutorial>().First(t => t.SavegameKey == key); }

        /// <summary>The player drags a window's item onto an entity on the map, holding it there a moment.</summary>
        static void DragOnto(GameObject item, EntityBase entity) { Launch.Drag(item, GameCamera.instance.camera.WorldToScreenPoint(entity.ViewObjectPosition)); }

        static void Next()
        {
            // Fails at the step itself if no dialog is open to advance.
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
            // Removes all wheat, so the count of 2 checked below comes only from the steps in
            // between.
            Player.Current.Items.RemoveItem(Wheat.id, Count(Wheat), null, StatisticTag.NONE);
            // The field card is dragged from the shop onto the map at (900, 300).
            Pointer.Drag(shop.items.GetComponentsInChildren<ShopItem>().First(c => c.entity.name == "field").gameObject, new Vector2(100, 300), new Vector2(900, 300));
            EngineLoop.Run(1f);
            var training = GUIManager.Instance.GetWindow<UITraningAnimation>();
            Assert.True(training.IsOpened);
            Pointer.Click(training.OkButton.gameObject);
            EngineLoop.Run(1f);
            Assert.IsType<TutorialPrefabJobStart>(lessons.Stage);
            Assert.Equal(2, Count(Wheat));

            var bakery = (EntityProducer)Player.Current.Entities.GetEntity("bakery");
            // Taps the bakery until the bread recipe object exists; it must be one of the lesson's
            // UI targets.
            Launch.TapUntil(bakery, () => UIFeedBase.GetItemObject(ItemDatabase.instance.GetByName("bread")) != null);
            var recipe = UIFeedBase.GetItemObject(ItemDatabase.instance.GetByName("bread"));
            Assert.Contains(recipe, lessons.UITargets);
            DragOnto(recipe, bakery);
            Assert.True(bakery.IsWorking());
            Assert.IsType<TutorialPrefabSpeedup>(lessons.Stage);

            int gems = Count(ItemDatabase.instance.bankCurrency), bread = Count(ItemDatabase.instance.GetByName("bread"));
            // Taps until the speed-up button is shown, then clicks it.
            Launch.TapUntil(bakery, () => UISpeedUpButton.Current != null && UISpeedUpButton.Current.gameObject.activeInHierarchy);
            Pointer.Click(UISpeedUpButton.Current.gameObject);
            EngineLoop.Run(1f);
            Assert.True(bakery.IsReady());
            // The speed-up costs no gems, and leaves the bakery ready and the lesson on the
            // collect stage.
            Assert.Equal(gems, Count(ItemDatabase.instance.bankCurrency));
            Assert.IsType<TutorialPrefabJobCollect>(lessons.Stage);
            var factory = GUIManager.Instance.GetWindow<UIFactory>();
            // Taps until the factory window shows the collector image on its first item, the
            // basket.
            Launch.TapUntil(bakery, () => factory.IsOpened && Launch.Part<UnityEngine.UI.Image>(factory.GetComponentsInChildren<SowItemPrefab>().First(), "image").sprite == bakery.GetSettings<ComponentJobQueueSettings>().CollectorImage);
            DragOnto(factory.GetComponentsInChildren<SowItemPrefab>().First().gameObject, bakery);
            // Collecting yields one bread and ends the lessons tutorial.
            Assert.Equal(bread + 1, Count(ItemDatabase.instance.GetByName("bread")));
            Assert.False(lessons.IsPlaying());
        }
    }
}
