// The tutorials that follow the lessons, as the scene's tutorial roots hold them: the town tour on the second day, the tourists' hydroplane at level 2, the neighbour James, the first festival.
using System.Linq;
using CinemaDirector;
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
        /// <summary>The town tour, once the lessons are played: the mayor walks in and greets the player, has the old mill repaired and grinding,
        /// gives a flowerbed in a box, clears the stones, plants a ripe berry bush by the path, drops wheat, sends a citizen with an order, shows a ship passing the locked port and calls the delivery helicopter,
        /// opens the east land, points at the shop and opens its decorations, saves and raises the player to level 2.</summary>
        void AddTutorials(System.Reflection.FieldInfo autoStart)
        {
            // The tutorial window's animator list gets one entry, the SowFields state, whose
            // Animator is a new child of that window. The list is written by field name, so it
            // replaces whatever list the window held.
            var training = GUIManager.Instance.GetWindow<UITraningAnimation>();
            Set(training, "animatorList", new[] { new UITraningAnimation.TraningAnimation { State = TraningAnimationEnum.SowFields, Animator = Prefabs.Make<Animator>("Sow fields", training.transform) } });
            // The mill's data is fetched once and used twice: its id picks the camera's target,
            // and the repair step works on the entity itself.
            var mill = (EntityData)Entities.GetByName("mill");
            // The tour takes the auto-start setting. Its cleanup gets none and runs only when the
            // tour's ExecuteOnEnd step hands it over. The cleanup's one step shows the main UI
            // again, which the tour hides early on.
            var town = Tutorial("town", autoStart);
            var cleanup = Tutorial("town_end", null);
            Step<TutorialActionMainUI>(cleanup, s => s.Show = true);
            // The tour waits for the tutorial keyed "lessons". The later tutorials chain the same
            // way: james on "town" and first_festival on "james", each key being the SavegameKey
            // given to Tutorial.
            Played(town, "lessons");
            Step<TutorialActionConditionsEnd>(town);
            // Saving stays off for the whole tour and comes back on only after the explicit save
            // step at its end.
            Step<TutorialActionSaveAllow>(town, s => s.IsAllowed = false);
            Step<TutorialActionExecuteOnEnd>(town, s => s.Actions = cleanup);
            // The camera first jumps to (-20, 0, -20), the first point of the flight below, so the
            // path starts where the camera already is.
            Step<TutorialActionCameraMoveAt>(town, s => { s.CameraTransformPosition = new Vector3(-20, 0, -20); s.Duration = 0.5f; });
            Step<TutorialActionCameraPath>(town, s =>
            {
                // Each point becomes a one-element array of the stage's nested PathElement type,
                // with its Position and a Time of 1. The three points give three such arrays.
                var flight = new[] { new Vector3(-20, 0, -20), new Vector3(0, 0, 0), new Vector3(-4, 0, -10) }.Select(p => Values(s, "PathElement", "Position", p, "Time", 1f)).ToArray();
                // The element type is read from the first array, so the new array has the type of
                // the stage's own path field. The single value of each array is copied in, giving
                // a three-element path in flight order.
                var path = System.Array.CreateInstance(flight[0].GetType().GetElementType(), flight.Length);
                for (int i = 0; i < flight.Length; i++) path.SetValue(flight[i].GetValue(0), i);
                Set(s, "path", path);
            });
            Step<TutorialActionCtrl>(town);
            Step<TutorialActionBlockWindow>(town, s => { s.Types = new TypeSerialized[] { typeof(ShopWindow) }; s.BlockText = new StringLocale("tut_shop_later"); });
            Step<TutorialActionMainUI>(town, s => s.Show = false);
            var mayor = Template<TownUnit>("mayor", typeof(NavAgent), typeof(DynamicTarget));
            Appearance(mayor);
            // The flag true also reaches inactive children, so every node of the mayor is switched
            // on. The template itself still sits under the inactive templates root.
            foreach (var node in mayor.GetComponentsInChildren<Transform>(true)) node.gameObject.SetActive(true);
            // The name "mayor" is what the SetTargetDynamic step below looks up.
            mayor.GetComponent<DynamicTarget>().Name = "mayor";
            // The mayor spawns at (-4, 0, -12). The move below takes him to (-4, 0, -7), the first
            // node of his road, so the later path walk starts where he stands.
            Step<TutorialActionSpawn>(town, s => { s.SpawnType = TutorialActionSpawn.Option.GameObject; s.Object = mayor.gameObject; s.Position = new Vector3(-4, 0, -12); });
            Step<TutorialActionSetTargetDynamic>(town, s => s.TargetName = "mayor");
            var carriage = Prefabs.Make<Cutscene>("Mayor's carriage", town.transform);
            carriage.Duration = 2f;
            Step<TutorialActionPlayCutscene>(town, s => s.Target = carriage);
            Step<TutorialActionCameraMove>(town, s => s.Time = 1f);
            Step<TutorialActionUnitSpeed>(town, s => s.Speed = 3f);
            // With the navigator off, the move below is given a plain target point rather than a
            // navigated route.
            Step<TutorialActionUnitNavigation>(town, s => s.UseNavigator = false);
            Step<TutorialActionMove>(town, s => s.Target = new Vector3(-4, 0, -7));
            Step<TutorialActionReverseUnit>(town);
            Step<TutorialActionPlayAnim>(town, s => { s.UsageMode = TutorialActionPlayAnim.Mode.Trigger; s.AnimationName = "hello"; });
            Step<TutorialActionWaitForAnim>(town);
            // Animation blocking is lifted for the greeting's bubble, sound and dialog, and it is
            // restored right after them.
            Step<TutorialActionBlockAnim>(town, s => s.IsEnabled = false);
            Step<TutorialActionShowBubble>(town, s => { s.Icon = Windows.Sprites(1)[0]; s.Time = 3f; });
            Step<TutorialActionSFX>(town, s => s.Sound = "congrats");
            Dialog(town, "tut_mayor_hello");
            Step<TutorialActionBlockAnim>(town, s => s.IsEnabled = true);
            var road = Prefabs.Make<BezierPath>("Mayor's way", town.transform);
            road.nodes = new[] { new Vector3(-4, 0, -7), new Vector3(-8, 0, -9), new Vector3(-12, 0, -9) }.Select(p => Prefabs.Make<Transform>("Node", road.transform, setup: t => t.position = p)).ToArray();
            // WaitForComplete is false, so the mayor walks off along his road while the tour goes
            // on.
            Step<TutorialActionMovePath>(town, s => { s.Path = road; s.WaitForComplete = false; });
            Step<TutorialActionMainUI>(town, s => s.Show = true);
            // The main UI and full camera control come back here, after the mayor's scene.
            Step<TutorialActionCtrl>(town, s => { s.Restrictions = GameCamera.Restrictions.None; s.Permissions = GameCamera.Restrictions.Everything; });
            Step<TutorialActionClearTarget>(town);

            // The mill becomes the target and is stored with Replace. The Load step before the
            // flour job brings it back after the flowers, bush, stones and customer targets have
            // replaced it.
            Target(town, TutorialActionSetTarget.SortType.ByEntity, mill.id);
            Step<TutorialActionTargetsStore>(town, s => s.Action = TutorialActionTargetsStore.StoreAction.Replace);
            Step<TutorialActionCameraMove>(town, s => s.Time = 1f);
            Dialog(town, "tut_mill_broken");
            // Repair, puff and a two-second wait come before the job is completed. The mill is
            // then made clickable, and the arrow shows until the player taps it.
            Step<TutorialActionRepairEntity>(town, s => s.Entity = mill);
            Step<TutorialActionPlayEffect>(town, s => s.EffectName = "Puff");
            Step<TutorialActionWait>(town, s => s.Seconds = 2f);
            Step<TutorialActionJobComplete>(town);
            Step<TutorialActionSetClickable>(town, s => s.IsClickable = TutorialActionSetClickable.ClickType.Yes);
            Step<TutorialActionArrow>(town);
            Step<TutorialStageClickEntity>(town);
            Step<TutorialActionArrow>(town, s => s.ArrowMode = TutorialActionArrow.Mode.Hide);
            Step<TutorialActionPlaySound>(town, s => s.SoundName = "congrats");

            var flowers = (EntityData)Entities.GetByName("flowers");
            // The flowerbed spawns three units toward -z from the house and becomes the target, so
            // the pack step boxes that one object. It is targeted again by id for the arrow and
            // the click.
            Step<TutorialActionSpawnNearEntity>(town, s => { s.SpawnEntity = flowers; s.PlaceEntity = (EntityData)Entities.GetByName("house"); s.Offset = new Vector3(0, 0, -3); s.SetTarget = true; });
            Step<TutorialActionPackEntity>(town);
            Target(town, TutorialActionSetTarget.SortType.ByEntity, flowers.id);
            Dialog(town, "tut_gift_box");
            Step<TutorialActionArrow>(town);
            Step<TutorialStageClickEntity>(town);
            Step<TutorialActionArrow>(town, s => s.ArrowMode = TutorialActionArrow.Mode.Hide);

            // Three bushes spawn at (-4, 0, -16) without updating the ones already placed. After
            // all bushes are targeted, sorted and the secondary targets dropped, the steps below
            // move what remains to (-4, 0, -18) and make it ready.
            Step<TutorialActionSpawn>(town, s => { s.Entity = Bush; s.Count = 3; s.Position = new Vector3(-4, 0, -16); s.UpdateExistingEntities = false; });
            Target(town, TutorialActionSetTarget.SortType.ByEntity, Bush.id);
            Step<TutorialActionSort>(town);
            Step<TutorialActionDropSecondaryTargets>(town);
            Step<TutorialActionSetPosition>(town, s => s.Position = new Vector3(-4, 0, -18));
            Step<TutorialActionChangeState>(town, s => s.NewState = EntityState.READY);

            Target(town, TutorialActionSetTarget.SortType.ByEntity, Stones.id);
            Step<TutorialActionBlockEntity>(town);
            Step<TutorialActionCameraMove>(town, s => s.Time = 1f);
            Dialog(town, "tut_stones");
            // The stones are targeted and blocked before the camera moves to them. Destroying them
            // uses the Puff effect, which the particles pool set up in Setup holds.
            Step<TutorialActionDestroy>(town, s => { s.UsePuffEffect = true; s.WaitForAnimation = true; });
            // Three quest goods fall at (6, 0, 14), the spot of the first placed stones. The tour
            // then waits until any item is collected.
            Step<TutorialActionSpawnItem>(town, s => { s.Item = new Item(QuestGood, 3); s.Position = new Vector3(6, 0, 14); });
            Dialog(town, "tut_pick_up");
            Step<TutorialConditionAnyCollected>(town);

            // The first task entry is reset before the customers are targeted. The category value
            // goes through Target, which narrows it to ushort.
            Step<TutorialActionResetPremades>(town, s => s.Data = (TaskData)Tasks.entries[0]);
            Target(town, TutorialActionSetTarget.SortType.ByCategory, (int)EntityCategory.Customer);
            Step<TutorialActionNPCResetQuest>(town);
            Step<TutorialActionGiveItem>(town, s => s.Items = new[] { new Item(QuestGoodRare, 1) });
            // The citizen quest is given with RequiredQuests 2, after the rare quest good is
            // handed over. The tour waits until the citizen's quest is done.
            Step<TutorialActionGiveQuest>(town, s => { s.QuestType = typeof(QuestManagerCitizen); s.RequiredQuests = 2; });
            Step<TutorialActionDropUnclikable>(town);
            Step<TutorialActionCameraMove>(town, s => s.Time = 1f);
            Dialog(town, "tut_citizen_order");
            Step<TutorialConditionCitizenQuestDone>(town);

            Step<TutorialActionTargetsStore>(town, s => s.Action = TutorialActionTargetsStore.StoreAction.Load);
            // The flour job is added without finishing instantly, so the partial speedup step has
            // a running job to act on.
            Step<TutorialActionJobAdd>(town, s => { s.Job = Items.GetByName("flour"); s.InstantFinished = false; });
            Step<TutorialActionPartialSpeedup>(town);
            Dialog(town, "tut_mill_flour");

            Step<TutorialActionPreviewShip>(town);
            Dialog(town, "tut_ship_later");
            Step<TutorialActionStartDeliveryStation>(town);
            Dialog(town, "tut_helicopter");
            // Area 1 opens, and the camera moves to (24, 0, 0) to show it.
            Step<TutorialActionOpenArea>(town, s => s.areaIndex = 1);
            Step<TutorialActionCameraMoveAt>(town, s => { s.CameraTransformPosition = new Vector3(24, 0, 0); s.Duration = 1f; });
            Dialog(town, "tut_new_land");
            // An empty type list lifts the shop block set at the start of the tour.
            Step<TutorialActionBlockWindow>(town, s => s.Types = new TypeSerialized[0]);
            var shopButton = new System.Collections.Generic.List<string>();
            // The loop walks from the shop button up through its parents, inserting each name at
            // the front, so the list is root first. For a button "Shop" under "Canvas" and "Main",
            // it gives Canvas, Main, Shop, and the step below puts the main scene's name and a
            // slash before the joined path.
            for (var t = ((Component)Windows.Get(UIMainInterface.MainInterface, "shopButton")).transform; t != null; t = t.parent) shopButton.Insert(0, t.name);
            Step<TutorialActionSetUITarget>(town, s => Set(s, "objectPath", new[] { Game.MainScene + "/" + string.Join("/", shopButton) }));
            Step<TutorialActionArrow>(town, s => s.ArrowMode = TutorialActionArrow.Mode.FirstUI);
            Dialog(town, "tut_shop");
            // The shop opens on the decoration category. Both fields are written by name.
            Step<TutorialActionOpenShop>(town, s => { Set(s, "targetType", TutorialActionOpenShop.Type.Category); Set(s, "targetIndex", (int)EntityCategory.Decoration); });
            Step<TutorialActionSave>(town);
            Step<TutorialActionSaveAllow>(town, s => s.IsAllowed = true);
            // Last, the player gets the experience up to the next level, without waiting for its
            // animation.
            Step<TutorialActionGiveExp>(town, s => { s.GiveType = TutorialActionGiveExp.Type.ToNextLevel; s.WaitForAnim = false; });
            // Cleanup and tour are activated only now, after all their stages exist. A component
            // added to an inactive object gets its Awake only when the object is activated.
            Finish(cleanup);
            Finish(town);
            // The zoo, james and festival tutorials are built after the tour.
            AddZoo(autoStart);
        }

        /// <summary>The tourists' tutorial, from level 2 once the player taps the pier: the hydroplane is unlocked and flies in, a tap on it shows its timer (the hint repeats until then), the tourists walk out.
        /// After the town tour, at level 3, James, the neighbour, sends a gift; after that the first festival is free once its window is opened.</summary>
        void AddZoo(System.Reflection.FieldInfo autoStart)
        {
            var zoo = Tutorial("zoo", autoStart);
            // SetWeak with its default values comes before the start conditions, and SetWeak false
            // comes after them. The same pair frames the conditions of james and first_festival.
            Step<TutorialActionSetWeak>(zoo);
            Step<TutorialConditionOnLevel>(zoo, s => { s.Level = 2; s.WaitForAnimation = false; });
            Target(zoo, TutorialActionSetTarget.SortType.ByEntity, Hydroplane.id);
            // Besides level 2, the start waits for the targeted hydroplane's map object data to
            // raise OnSelectSecond.
            Step<TutorialConditionEvent>(zoo, s => { s.TargetType = typeof(ComponentMapObjectData); s.EventName = "OnSelectSecond"; s.Type = TutorialConditionEvent.EventType.AnyTarget; });
            Step<TutorialActionSetWeak>(zoo, s => s.IsWeak = false);
            Step<TutorialActionCameraMove>(zoo, s => s.Time = 1f);
            Dialog(zoo, "tut_hydroplane");
            Step<TutorialActionStartHydroplane>(zoo);
            Step<TutorialActionSelectVehicle>(zoo, s => s.VehicleType = typeof(Airplane));
            Step<TutorialActionArrow>(zoo, s => s.ArrowMode = TutorialActionArrow.Mode.FirstUI);
            // The tap dialog does not block, so the parallel stage right after it runs while it
            // shows.
            var tap = Dialog(zoo, "tut_hydroplane_tap");
            tap.DoNotWait = true;
            // With AnyIsFine, the parallel ends as soon as one branch does. The first branch ends
            // when the tourists' timer window opens. The second waits 8 seconds and goes back to
            // the tap dialog.
            var wait = Step<TutorialParallel>(zoo, s => s.AnyIsFine = true);
            // Each branch is a TutorialPrefab stage of the parallel. Step is given the branch as
            // its owner, so the branch's stages go to the branch's own list.
            Step<TutorialConditionWindowOpened>(Step<TutorialPrefab>(wait), s => s.Target = typeof(UITouristsTimerWindow));
            var remind = Step<TutorialPrefab>(wait);
            Step<TutorialActionWait>(remind, s => s.Seconds = 8f);
            Step<TutorialActionGoTo>(remind, s => s.Target = tap);
            Step<TutorialActionArrow>(zoo, s => s.ArrowMode = TutorialActionArrow.Mode.Hide);
            Dialog(zoo, "tut_hydroplane_timer");
            // The window instance is taken from GUIManager while the tutorial is built, as for the
            // friends and festival windows below.
            Step<TutorialActionUIClose>(zoo, s => s.Target = GUIManager.Instance.GetWindow<UITouristsTimerWindow>());
            Step<TutorialActionWait>(zoo, s => s.Seconds = 2f);
            Target(zoo, TutorialActionSetTarget.SortType.ByEntity, Tourist.id);
            Step<TutorialActionCameraMove>(zoo, s => s.Time = 1f);
            Dialog(zoo, "tut_tourists");
            Finish(zoo);

            // The neighbour's tutorial needs the town tour played and level 3.
            var james = Tutorial("james", autoStart);
            Step<TutorialActionSetWeak>(james);
            Played(james, "town");
            Step<TutorialConditionOnLevel>(james, s => { s.Level = 3; s.WaitForAnimation = false; });
            Step<TutorialActionSetWeak>(james, s => s.IsWeak = false);
            Dialog(james, "tut_james");
            // The friends window opens with a friend selected, the arrow points at it during the
            // dialog, and the window is then closed.
            Step<TutorialActionUIOpen>(james, s => s.Target = typeof(UIFriendsInterface));
            Step<TutorialActionSelectFriend>(james);
            Step<TutorialActionArrow>(james, s => s.ArrowMode = TutorialActionArrow.Mode.FirstUI);
            Dialog(james, "tut_james_friend");
            Step<TutorialActionUIClose>(james, s => s.Target = GUIManager.Instance.GetWindow<UIFriendsInterface>());
            // The gift step and the taken condition both name the sender James. The arrow shows
            // from the camera move until that gift is taken.
            Step<TutorialActionSelectGift>(james, s => s.Sender = "James");
            Step<TutorialActionCameraMove>(james, s => s.Time = 1f);
            Step<TutorialActionArrow>(james, s => s.ArrowMode = TutorialActionArrow.Mode.FirstUI);
            Step<TutorialConditionGiftTaken>(james, s => s.Sender = "James");
            Step<TutorialActionArrow>(james, s => s.ArrowMode = TutorialActionArrow.Mode.Hide);
            Step<TutorialActionFriendDoRequest>(james);
            Dialog(james, "tut_james_helps");
            Finish(james);

            var festival = Tutorial("first_festival", autoStart);
            Step<TutorialActionSetWeak>(festival);
            Played(festival, "james");
            // The festival tutorial has no level condition: after james, it waits only for the
            // festival window to open.
            Step<TutorialConditionWindowOpened>(festival, s => s.Target = typeof(UINewFestivalInterface));
            Step<TutorialActionSetWeak>(festival, s => s.IsWeak = false);
            Dialog(festival, "tut_festival_free");
            Step<TutorialActionUIClose>(festival, s => s.Target = GUIManager.Instance.GetWindow<UINewFestivalInterface>());
            Step<TutorialActionFestivalStart>(festival);
            Dialog(festival, "tut_festival_on");
            Finish(festival);
        }

        static void Target(Component owner, TutorialActionSetTarget.SortType type, int id)
        {
            // The id is narrowed to ushort, which wraps any value above 65535. The data array
            // always holds one value, so each call selects by a single entity id or category.
            Step<TutorialActionSetTarget>(owner, s => { s.Type = type; s.Data = new[] { (ushort)id }; });
        }

        Mimenia.SDK.Tutorial.Tutorial Tutorial(string key, System.Reflection.FieldInfo autoStart)
        {
            // The object starts inactive, so the Tutorial and every stage added later stay dormant
            // until Finish activates it.
            var go = new GameObject("Tutorial " + key);
            go.SetActive(false);
            var tutorial = go.AddComponent<Mimenia.SDK.Tutorial.Tutorial>();
            tutorial.SavegameKey = key;
            // The value 2 is converted to the auto-start field's enum type and written by
            // reflection. With a null field, as for the cleanup, the component keeps its default.
            if (autoStart != null) autoStart.SetValue(tutorial, System.Enum.ToObject(autoStart.FieldType, 2));
            return tutorial;
        }

        /// <summary>
        /// Must be the last call for a tutorial, since its stages are added while the object is
        /// inactive.
        /// </summary>
        static void Finish(Component tutorial) { tutorial.gameObject.SetActive(true); }

        /// <summary>A condition stage: the tutorial of the given key has been played.</summary>
        static void Played(Component tutorial, string key)
        {
            // The tag is written by field name. It must equal the other tutorial's SavegameKey,
            // the key given to Tutorial.
            Step<TutorialConditionPlayCount>(tutorial, s => { Set(s, "tutorialTag", key); s.Type = TutorialConditionPlayCount.ConditionType.Played; });
        }

        /// <summary>A stage of a tutorial or of a branch: a component on its object, set up and appended to its stage list.</summary>
        static T Step<T>(Component owner, System.Action<T> setup = null) where T : TutorialStage
        {
            // All stages of one owner are components on the same object. Setup runs before the
            // stage joins the list, so the list follows the order of the Step calls.
            var stage = owner.gameObject.AddComponent<T>();
            if (setup != null) setup(stage);
            ((System.Collections.IList)Windows.Get(owner, "Stages")).Add(stage);
            return stage;
        }

        static TutorialStageDialog Dialog(Component owner, string text)
        {
            // Every dialog speaks through the UI speaker at the top left. The stage is returned so
            // a caller can change it, as the hydroplane tap dialog does with DoNotWait.
            return Step<TutorialStageDialog>(owner, s => { s.Text = new StringLocale(text); s.ForceUISpeaker = true; s.Position = UITutorialInterface.TutorialPosition.TopLeft; });
        }
    }
}
