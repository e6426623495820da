// The data of town life and mini-games: walkers, cars, animals and garbage, clickers, the heart chest, the gift platform, the casino and its roulette, the spawners' and pools' settings, the audio items.
using System;
using System.Linq;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Road;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public sealed partial class GameData
    {
        /// <summary>
        /// These flags cover instance fields of any visibility, so GetField can reach the private
        /// fields that Clickers and Citizens fill.
        /// </summary>
        const BindingFlags AnyField = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// AddVehicles fills these. The tutorials, the clicker setup and the citizen filter in
        /// Setup read them, so AddVehicles must run first.
        /// </summary>
        public EntityData Cow, CowYard, Citizen, Stones, Helipad, Bush;
        /// <summary>
        /// The heart chest's scene placement is kept so ChestRewards can write its serialized info
        /// once the rewards' task id is known.
        /// </summary>
        EntitiesController.EntityDefault chestPlace;
        public ItemData Shovel;

        partial void AddVehicles()
        {
            var db = Entities;
            Category(db, EntityCategory.Animal, typeof(EntityAnimal));
            Category(db, EntityCategory.Yard, typeof(EntityYard));
            // The cow is a yard unit on the map with a 1×1×1 footprint and its own appearance.
            // Buying it plays cow_moo, one of the SFX items that Setup registers.
            Cow = Entity(db, "cow", EntityCategory.Animal, typeof(YardUnit), typeof(MapObject));
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Cow).Size = Vector3.one;
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Cow).ObjectType = MapObject.Type.YardUnit;
            Appearance(Cow.prefab.GetComponent<Unit>());
            Cow.soundOnPurchase = "cow_moo";
            // The cow's recipe makes milk from one wheat.
            Recipe(Cow, Items.GetByName("milk"), 1, 30, new Item(Items.GetByName("wheat"), 1));
            CowYard = Building("cow yard", EntityCategory.Yard, 4, Items.basicCurrency, 100, 0);
            // The yard takes cows, between 2 and 4 of them.
            FilterValues(CowYard, "animal", Cow, "min", 2, "max", 4);
            Settings<ComponentAnimator, ComponentAnimatorSettings>(CowYard);
            Place(CowYard, new Vector3(-10, 0, 8));
            CowYard.prefab.GetComponent<BoxCollider>().size = new Vector3(4, 0.1f, 4);
            // The walk path runs between (-11, 0, 9) and (-9, 0, 7), one unit each way around the
            // yard's place at (-10, 0, 8).
            Prefabs.Make<UnitPathMono>("Path", CowYard.prefab.transform).Path = Places(new Vector3(-11, 0, 9), new Vector3(-9, 0, 7));
            Category(db, EntityCategory.Garbage, typeof(EntityGarbage));
            // The shovel is the tool that the stones require below.
            Shovel = Item(Items, "shovel", ItemCategory.Tool);
            Shovel.SourceBasicPrice = 1000;
            Stones = Entity(db, "stones", EntityCategory.Garbage, typeof(MapObject), typeof(BoxCollider));
            ((ComponentMapObject)db.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Garbage, Window = typeof(UIGarbageInterface) });
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Stones).Size = new Vector3(2, 1, 2);
            Settings<ComponentAnimator, ComponentAnimatorSettings>(Stones);
            // Stones have two lives and need the shovel. Three are placed, the first at (6, 0,
            // 14), where the town tour drops its quest goods.
            FilterValues(Stones, "Lives", (byte)2, "Required", Shovel);
            Place(Stones, new Vector3(6, 0, 14));
            Place(Stones, new Vector3(9, 0, 17));
            Place(Stones, new Vector3(6, 0, 17));
            Category(db, EntityCategory.Clicker, typeof(EntityClicker));
            Bush = Entity(db, "berry bush", EntityCategory.Clicker, typeof(MapObject), typeof(BoxCollider));
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Bush).Size = Vector3.one;
            Settings<ComponentAnimator, ComponentAnimatorSettings>(Bush);
            // A bush has one life. Two are placed, and the town tour spawns three more.
            FilterValues(Bush, "Lives", (byte)1);
            Place(Bush, new Vector3(-8, 0, -16));
            Place(Bush, new Vector3(-6, 0, -16));
            // The chest, the platform and the casino get empty shop packs and a 2×1×2 footprint.
            // The chest and platform have a BoxCollider of that size added to the prefab, while
            // the casino lists BoxCollider among its components.
            var chest = Entity(db, "heart chest", EntityCategory.Administration, typeof(MapObject), typeof(ClickerObject));
            chest.IndividualBehaviour = typeof(EntityHeartChest);
            chest.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(chest).Size = new Vector3(2, 1, 2);
            chest.prefab.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
            chestPlace = Place(chest, new Vector3(8, 0, -14));
            var platform = Entity(db, "platform", EntityCategory.Administration, typeof(MapObject));
            platform.IndividualBehaviour = typeof(EntityPlatform);
            platform.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(platform).Size = new Vector3(2, 1, 2);
            platform.prefab.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
            // Two presents, "Present 0" and "Present 1", are each their own transform target and
            // have their top shown.
            for (int i = 0; i < 2; i++) Prefabs.Make<Present>("Present " + i, platform.prefab.transform, setup: p => { p.TransformTarget = p.transform; p.Top.gameObject.SetActive(true); });
            Place(platform, new Vector3(12, 0, -14));
            var casino = Entity(db, "casino", EntityCategory.Decorator, typeof(MapObject), typeof(BoxCollider));
            casino.IndividualBehaviour = typeof(EntityCasino);
            casino.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(casino).Size = new Vector3(2, 1, 2);
            ((ComponentMapObject)db.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Decorator, Window = typeof(UIRoulette) });
            Place(casino, new Vector3(0, 0, 20));
            Helipad = Entity(db, "helipad", EntityCategory.Administration, typeof(MapObject), typeof(EntityDeliveryView));
            Helipad.IndividualBehaviour = typeof(EntityDelivery);
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Helipad).Size = new Vector3(3, 1, 3);
            Helipad.prefab.AddComponent<BoxCollider>().size = new Vector3(3, 1, 3);
            // The helipad gets job queue settings. Its delivery view holds the helicopter set up
            // below.
            Settings<ComponentJobQueue, ComponentJobQueueSettings>(Helipad);
            var view = Helipad.prefab.GetComponent<EntityDeliveryView>();
            // A blank 4×4 texture with the pivot in the middle becomes the single text image.
            Set(view, "TextImages", new[] { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one / 2) });
            var route = Prefabs.Make<BezierPath>("Route", view.transform);
            // Node i sits at local (0, 15 − i, 3i − 45). Node 0 is at (0, 15, −45) and node 15 at
            // (0, 0, 0), so the route comes down 15 units over a 45-unit approach and ends at the
            // view's origin.
            route.nodes = Enumerable.Range(0, 16).Select(i => Prefabs.Make<Transform>("Node " + i, route.transform, setup: t => t.localPosition = new Vector3(0, 15 - i, i * 3 - 45))).ToArray();
            var helicopter = view.GetComponentInChildren<Helicopter>(true);
            helicopter.gameObject.AddComponent<BoxCollider>();
            // The helicopter gets a collider and follows this route; its reverse path is cleared.
            Set(helicopter, "path", route);
            Set(helicopter, "reversePath", null);
            Place(Helipad, new Vector3(12, 0, -2));
            Category(db, EntityCategory.Customer, typeof(EntityCitizen));
            // Citizens walk with a nav agent and belong to the Customer category, which the tour
            // targets when it gives the citizen order.
            Citizen = Entity(db, "citizen", EntityCategory.Customer, typeof(MapObject), typeof(TownUnit), typeof(NavAgent));
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Citizen).Size = Vector3.one;
            Appearance(Citizen.prefab.GetComponent<Unit>());
        }

        /// <summary>The scene's settings of the audio, spawners, clickers and pools, as the scene file holds them.</summary>
        public Component Setup(Component c)
        {
            // Each check tests c's type with an as-cast and Unity's null test, so one call handles
            // whichever kind c is and leaves the other blocks alone. c is returned as passed.
            var audio = c as AudioController;
            if (audio)
                audio.AudioCategories = new[]
                {
                    new AudioCategory { Name = "Music", AudioItems = new[] { new AudioItem { Name = "music_town", Loop = true } } },
                    new AudioCategory { Name = "SFX", AudioItems = new[] { "congrats", "coins_get", "coins_spend", "cow_moo", "RouletteTick", "RouletteTakeReward", "sow", "bake" }.Select(n => new AudioItem { Name = n }).ToArray() },
                };
            var sound = c as SoundManager;
            if (sound)
            {
                // Each field gets a one-element array of the manager's nested type built by
                // Values. The basic currency plays coins_get when gained and coins_spend when
                // spent, the cow plays cow_moo when idle, and the bakery plays bake when it
                // starts.
                Set(sound, "soundsOnGet", Values(sound, "ItemSound", "id", Items.basicCurrency.id, "soundID", "coins_get"));
                Set(sound, "soundsOnSpend", Values(sound, "ItemSound", "id", Items.basicCurrency.id, "soundID", "coins_spend"));
                Set(sound, "congrats", "congrats");
                Set(sound, "soundsOnIdle", Values(sound, "EntitySound", "id", Cow.id, "soundID", "cow_moo"));
                Set(sound, "soundsOnStart", Values(sound, "EntitySound", "id", Entities["bakery"].id, "soundID", "bake"));
            }
            var pool = c as SpawnPool;
            // Pools are told apart by poolName. The particles pool gets templates for Puff,
            // Confetti and castSuccess.
            if (pool && pool.poolName == "particles")
                foreach (var name in new[] { "Puff", "Confetti", "castSuccess" })
                    pool.perPrefabPoolOptions.Add(new PrefabPool(Template<ParticleSystem>(name).transform));
            if (pool && pool.poolName == "clickers")
            {
                // The clicker item gets a sprite renderer, and a new box collider is stored in its
                // cldr field.
                var itemObject = Template<ItemObject>("ItemObject", typeof(SpriteRenderer));
                Set(itemObject, "cldr", itemObject.gameObject.AddComponent<BoxCollider>());
                pool.perPrefabPoolOptions.Add(new PrefabPool(itemObject.transform));
            }
            if (pool && pool.poolName == "gui")
            {
                // The gui pool gets the tutorial arrow with an Image child, and the hand, with a
                // preload amount of 0.
                var arrow = Template<TutorialArrow>("TutorialArrow", typeof(TweenAlpha));
                Prefabs.Make<UnityEngine.UI.Image>("Arrow", arrow.transform);
                pool.perPrefabPoolOptions.Add(new PrefabPool(arrow.transform));
                pool.perPrefabPoolOptions.Add(new PrefabPool(Template<TutorialHand>("FT2Arrow", typeof(TweenAlpha), typeof(UnityEngine.UI.Image)).transform) { preloadAmount = 0 });
            }
            // Bubbles are looked for only under a Canvas, inactive children included. The icon
            // prefab is replaced only when it lacks an IconBubble.
            var bubbles = c is Canvas ? c.GetComponentInChildren<Bubbles>(true) : null;
            if (bubbles)
            {
                bubbles.AnimalBubble = Template<AnimalBubble>("AnimalBubble").transform;
                if (!bubbles.BubbleIconPrefab.GetComponent<IconBubble>())
                    bubbles.BubbleIconPrefab = Template<IconBubble>("BubbleIcon").transform;
            }
            var gui = c as GUIManager;
            if (gui)
            {
                // On the GUI manager, the roulette inside it is built and the chest rewards are
                // added to the task database. ChestRewards needs chestPlace, which AddVehicles
                // sets.
                Roulette(gui.GetComponentInChildren<UIRoulette>(true));
                ChestRewards();
            }
            var cars = c as CarSpawner;
            if (cars)
                Cars(cars);
            var citizens = c as CitizenSpawner;
            if (citizens)
                Citizens(citizens);
            var clickers = c as ClickerManager;
            if (clickers)
                Clickers(clickers);
            return c;
        }

        /// <summary>A group of mushrooms (tapped on their own collider) that grow in one clicker area; the berry bushes, two picks per level, one back each minute.</summary>
        void Clickers(ClickerManager manager)
        {
            var mushroom = Template<ClickerObject>("Mushroom", typeof(BoxCollider));
            // The mushroom template's own box collider goes into cldr.
            Set(mushroom, "cldr", mushroom.GetComponent<BoxCollider>());
            // Mushrooms form a prefab group with index 1 and at most 5 objects. Collect count and
            // restore speed are refreshed at the group's unlock level, the group goes to temps,
            // and the mushroom also becomes the manager's default object.
            var group = new ClickerManager.PrefabGroup { Owner = manager, index = 1, MaxCount = 5, Name = "Mushrooms" };
            group.Clickers.Add(new ClickerManager.ClickerObjectInfo { ObjectMode = ClickerManager.ClickerObjectInfo.Mode.Object, Object = mushroom });
            group.CollectCount.Refresh(group.UnlockLevel);
            group.RestoreSpeed.Refresh(group.UnlockLevel);
            manager.temps.Add(group);
            manager.DefaultObject = mushroom;
            // Bushes form an entity group with index 2 and at most 2 objects, whose expressions
            // "2" and "1" are refreshed at level 1.
            var bushes = new ClickerManager.EntityGroup { Owner = manager, index = 2, MaxCount = 2, CollectCount = new ClickerManager.ClickerGroup.ExpressionCache("2"), RestoreSpeed = new ClickerManager.ClickerGroup.ExpressionCache("1") };
            bushes.Clickers.Add(Bush);
            bushes.CollectCount.Refresh(1);
            bushes.RestoreSpeed.Refresh(1);
            manager.groups.Add(bushes);
            // The serialized link lists pair Bush with 0, matched by position between keys and
            // values. maxGroup is set to 2.
            Set(manager, "_groupLinks_keys", new System.Collections.Generic.List<EntityData> { Bush });
            Set(manager, "_groupLinks_values", new System.Collections.Generic.List<int> { 0 });
            Set(manager, "maxGroup", 2);
            // The area has owner and index 1 and at most 3 objects. Its one group holds the
            // mushrooms in bounds centred at (20, 0, 20) with size 6 × 0 × 6, so x and z run from
            // 17 to 23.
            var area = Prefabs.Make<ClickerArea>("Clicker area", manager.transform, setup: a =>
            {
                Set(a, "owner", manager);
                Set(a, "index", 1);
                a.MaxCount = 3;
                a.Groups.Add(new ClickerArea.ClickerGroup(a, group, new Bounds(new Vector3(20f, 0f, 20f), new Vector3(6f, 0f, 6f))));
            });
            manager.Areas.Add(area);
            // The saved temps links are private. A new element of the list's own element type is
            // made from 1 and an array holding the area's index.
            var links = (System.Collections.IList)manager.GetType().GetField("_tempsLinksSaved", AnyField).GetValue(manager);
            links.Add(Activator.CreateInstance(links.GetType().GetGenericArguments()[0], 1, new[] { area.Index }));
            // OnAfterDeserialize comes last, so it sees every serialized list filled above.
            manager.OnAfterDeserialize();
        }

        /// <summary>The roulette's wheel: eight sectors on a turning body, the arrow's tip to the right of it (angle 0, where GetSectorAngle turns the held prize), a ring of lights; a spin costs one chip.</summary>
        void Roulette(UIRoulette roulette)
        {
            // The wheel is a Rigidbody2D with angular drag 2. The sectors and the light are its
            // children, so they turn with it.
            var wheel = Prefabs.Make<Rigidbody2D>("Wheel", roulette.transform);
            wheel.angularDrag = 2f;
            var sectors = new UIRouletteSector[8];
            for (int i = 0; i < sectors.Length; i++)
            {
                sectors[i] = Prefabs.Make<UIRouletteSector>("Sector " + i, wheel.transform);
                // Sector i sits 100 units out at −45°·i. Sector 0 is straight up at (0, 100), and
                // sector 2 is at (100, 0), to the right, where the arrow is.
                sectors[i].transform.localPosition = Quaternion.Euler(0f, 0f, -45f * i) * Vector3.up * 100f;
            }
            var detector = Prefabs.Make<RectTransform>("Arrow", roulette.transform);
            // The arrow hangs on the roulette itself rather than on the wheel, 130 units to the
            // right, outside the sector ring at 100.
            detector.localPosition = Vector3.right * 130f;
            var light = Prefabs.Make<Image>("Light", wheel.transform);
            light.rectTransform.anchoredPosition = Vector2.up * 110f;
            Set(roulette, "sectors", sectors);
            Set(roulette, "rouletteBody", wheel);
            // The hinge joint is added on the wheel's own object.
            Set(roulette, "rouletteJoint", wheel.gameObject.AddComponent<HingeJoint2D>());
            Set(roulette, "rouletteDetector", detector);
            Set(roulette, "pointImage", light);
            // All four point sprites are the light's own sprite.
            Set(roulette, "pointSprites", new[] { light.sprite, light.sprite, light.sprite, light.sprite });
            var label = (UILocale)Windows.Get(roulette, "rollLocale");
            label.gameObject.AddComponent<Text>();
            // The label gets a Text and moves under the roll button. With false, it keeps its
            // local position rather than its world one.
            label.transform.SetParent(((Component)Windows.Get(roulette, "rollButton")).transform, false);
            // The prize generator draws basic or bank currency, up to 2, with item levels
            // unchecked. It is owned by Tasks but held by the roulette's field. A spin costs one
            // casino currency.
            var prizes = ScriptableObject.CreateInstance<TaskData>();
            prizes.name = "roulette_prizes";
            prizes.Owner = Tasks;
            prizes.RequestList.CheckItemLevels = false;
            prizes.RequestList.SourceList.Add(new TaskData.WeightedItems { Items = { new TaskData.TagItem { Item = Items.basicCurrency }, new TaskData.TagItem { Item = Items.bankCurrency } }, MaxCount = 2 });
            Set(roulette, "rewardGenerator", prizes);
            roulette.Price = new Item(Items.casinoCurrency, 1);
        }

        /// <summary>The heart chest's rewards, a generator of the task database; the chest's scene data names it and the price item.</summary>
        void ChestRewards()
        {
            var rewards = ScriptableObject.CreateInstance<TaskData>();
            rewards.name = "chest_rewards";
            // The id is the entry count before the Add below, so it equals the generator's index.
            // With 5 entries, it gets id 5 and becomes entries[5].
            rewards.id = Tasks.entries.Count;
            rewards.Owner = Tasks;
            rewards.RequestList.CheckItemLevels = false;
            // Unlike the roulette, the chest gives at most one item, basic or bank currency.
            rewards.RequestList.SourceList.Add(new TaskData.WeightedItems { Items = { new TaskData.TagItem { Item = Items.basicCurrency }, new TaskData.TagItem { Item = Items.bankCurrency } }, MaxCount = 1 });
            Tasks.entries.Add(rewards);
            // The chest's scene data is written as JSON: level 1, this generator's id and the
            // heart item as price. With id 5, it reads
            // {"LevelRequired":1,"RewardGenerator":5,"PriceItem":…} with the heart's id last.
            chestPlace.SerializedInfo = "{\"LevelRequired\":1,\"RewardGenerator\":" + rewards.id + ",\"PriceItem\":" + Items.heart.id + "}";
        }

        /// <summary>One car that drives from the road to a house and out of town; a straight road along the town's south side.</summary>
        void Cars(CarSpawner spawner)
        {
            var car = Template<TownUnit>("Cadillac", typeof(NavAgent));
            Appearance(car);
            spawner.Cars = new[] { car };
            // One car starts in town, heading for houses. It enters at (-12, 0, -8) and leaves at
            // (12, 0, -8).
            spawner.UnitsOnStart = 1;
            spawner.PossibleTargets = new[] { EntityCategory.House };
            spawner.InPoint = new Vector3(-12f, 0f, -8f);
            spawner.OutPoint = new Vector3(12f, 0f, -8f);
            var road = TheRoad.Instance;
            // If the road already has points, it is left alone, so a second call sets only the
            // spawner.
            if (road.InitPoints.Length > 0) return;
            road.Settings = new[] { new RoadPointSettings { sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one / 2) } };
            // Range(-4, 8) gives x = −4 … 3, so eight points run from −4 to 3 cell widths at −9 on
            // the second axis. Each is marked NotDeleted.
            road.InitPoints = Enumerable.Range(-4, 8).Select(x => new RoadPoint(new Vector2(x * road.CellWidth, -9f), road) { NotDeleted = true }).ToArray();
        }

        /// <summary>Citizens who walk the town and ask for the items of the citizen orders; Granny comes first.</summary>
        void Citizens(CitizenSpawner spawner)
        {
            var orders = ScriptableObject.CreateInstance<FilterDatabaseLocalData>();
            // Enumerable.First throws when no task has the Citizen category, so such an order must
            // exist before this runs.
            orders.entries.Add(Enumerable.First(Tasks.entries.OfType<TaskData>(), t => t.Category == QuestType.Citizen));
            var filter = Settings<ComponentFilter, ComponentFilterSettings>(Citizen);
            ((System.Collections.Generic.List<FilterLocalData>)typeof(ComponentFilterSettings).GetField("FilterDataLocal", AnyField).GetValue(filter)).Add(orders);
            // At most 2 walkers at a time. Granny is forced, once at most, and the others are
            // citizens, up to 4, with no quests needed for either.
            spawner.MaxMobs = 2;
            Set(spawner, "forcedMobs", Values(spawner, "MobKind", "Entity", Granny, "MaxCount", 1, "NeededCompletedQuests", new QuestData[0]));
            Set(spawner, "mobs", Values(spawner, "MobKind", "Entity", Citizen, "MaxCount", 4, "NeededCompletedQuests", new QuestData[0]));
        }

        /// <summary>A unit that moves itself, with its own 2D appearance, whose animator holds the idle, walk, hello and joy states.</summary>
        static void Appearance(Unit unit)
        {
            // The unit's transform is cached, and the appearance and animator are added on the
            // unit's own object, then filled.
            unit.Trans = unit.transform;
            unit.appearance = unit.gameObject.AddComponent<UnitAppearance2D>();
            unit.appearance.Animator = unit.gameObject.AddComponent<Animator>();
            Prefabs.Fill(unit.appearance, unit.transform);
            // The controller has five one-second clips. Idle serves as the idle state and as the
            // pause animation.
            unit.appearance.Animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { "Idle", "Move", "stay_hello", "stay_joy", "stay_joy2" }.Select(n => new AnimationClip { name = n, length = 1f }).ToArray() };
            unit.appearance.IdleAnimationStates.Add(new UnitAppearance.AnimationState("Idle"));
            unit.appearance.OnPauseAnimation = "Idle";
            unit.appearancePrefab = null;
        }

        static Transform templates;

        /// <summary>An inactive template holding a T and the given components, their fields filled as Prefabs.Make does.</summary>
        public static T Template<T>(string name, params Type[] components) where T : Component
        {
            // The root is created once and kept in a static field. It is inactive, so every
            // template under it is inactive in the hierarchy, whatever its own flag.
            if (templates == null)
            {
                templates = new GameObject("Templates").transform;
                templates.gameObject.SetActive(false);
            }
            var main = Prefabs.Make<T>(name, templates);
            foreach (var t in components)
                Prefabs.Fill(main.gameObject.GetComponent(t) ?? main.gameObject.AddComponent(t), main.transform);
            return main;
        }

        /// <summary>An array of one serializable value of the owner's nested type, with the fields given as name, value pairs.</summary>
        static Array Values(object owner, string type, params object[] fields)
        {
            // The nested type is found by name, public or not, and the instance is made even if
            // its constructor is non-public.
            var t = owner.GetType().GetNestedType(type, BindingFlags.Public | BindingFlags.NonPublic);
            var value = Activator.CreateInstance(t, true);
            // Fields come as name, value pairs, so their count must be even. For example, "id", x,
            // "soundID", "coins_get" sets two fields.
            for (int i = 0; i < fields.Length; i += 2) t.GetField((string)fields[i], AnyField).SetValue(value, fields[i + 1]);
            // The value is wrapped in a one-element array of that exact type, so it can be
            // assigned to an array field of the nested type.
            var array = Array.CreateInstance(t, 1);
            array.SetValue(value, 0);
            return array;
        }
    }
}
