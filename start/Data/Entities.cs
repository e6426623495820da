// The town's entities: the entity database's entries with their category settings and component settings, their view prefabs, the scene's pre-placed entities and areas.
using System;
using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public sealed partial class GameData
    {
        public readonly List<EntitiesController.EntityDefault> EntityDefaults = new List<EntitiesController.EntityDefault>();

        partial void AddEntities()
        {
            var db = Entities;
            db.DefaultBehaviour = typeof(EntityStatic);
            Category(db, EntityCategory.House, typeof(EntityHouse));
            Category(db, EntityCategory.Factory, typeof(EntityFarm));
            Category(db, EntityCategory.Farm, typeof(EntityFarmField));
            Category(db, EntityCategory.Decoration, typeof(EntityDecoration));
            Category(db, EntityCategory.Fence, typeof(EntityDecoration));
            Category(db, EntityCategory.Administration, typeof(EntityStatic));
            var map = (ComponentMapObject)db.Components.RequestComponent(typeof(ComponentMapObject));
            map.Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.House, Window = typeof(UIProduceInterface) });
            map.Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Factory, Window = typeof(UIFactory) });
            map.Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Farm, Window = typeof(UIFarm) });
            Category(db, EntityCategory.Housing, typeof(EntityStatic));
            map.Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Housing, Window = typeof(UIAcademyInterface) });
            var coins = Items.basicCurrency;
            var builder = Entity(db, "builder", EntityCategory.Unknown, typeof(MapObject), typeof(TentGenerator));
            builder.IndividualBehaviour = typeof(EntityBuilder);
            typeof(EntityBuilder).GetField("databaseEntry", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, builder);
            var tent = builder.prefab.GetComponent<TentGenerator>();
            tent.BalloonsPrfab.AddComponent<UnityEngine.Rendering.SortingGroup>();
            tent.ShadowBox.AddComponent<MeshRenderer>();
            builder.prefab.AddComponent<BoxCollider>();
            builder.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(builder).Size = new Vector3(1, 1, 1);
            Settings<ComponentJobQueue, ComponentJobQueueSettings>(builder);
            var house = Building("house", EntityCategory.House, 2, coins, 100, 10);
            Settings<ComponentMapObject, ComponentMapObjectSettings>(house).ObjectType = MapObject.Type.NormalWithSafety;
            Settings<ComponentMapObject, ComponentMapObjectSettings>(house).EntrancePosition = new Vector3(-0.5f, 0, -2.5f);
            Recipe(house, coins, 20, 60);
            var bakery = Building("bakery", EntityCategory.Factory, 3, coins, 200, 20);
            Recipe(bakery, Items.GetByName("bread"), 1, 30, new Item(Items.GetByName("wheat"), 2));
            var bakeryJobs = Settings<ComponentJobQueue, ComponentJobQueueSettings>(bakery);
            bakeryJobs.AllowUpgrades = true;
            bakeryJobs.CollectorImage = Windows.Sprites(1)[0];
            bakeryJobs.UpgradeSettings = new[] { 0f, 0f, -0.2f, 0f };
            bakeryJobs.Upgrades.Add(new ComponentJobQueueSettings.UpgradeLevel { Prices = new[] { new ComponentJobQueueSettings.UpgradeLevel.Price { Items = new[] { new Item(coins, 50) } } } });
            var field = Building("field", EntityCategory.Farm, 2, coins, 10, 0);
            Recipe(field, Items.GetByName("wheat"), 2, 20, new Item(Items.GetByName("wheat"), 1));
            FilterValues(Building("flowers", EntityCategory.Decoration, 1, coins, 50, 0), "coins", (short)10);
            var fence = Entity(db, "fence_wood", EntityCategory.Fence, typeof(Mimenia.SDK.Fences.FenceView), typeof(SpriteRenderer), typeof(Animator));
            Settings<ComponentMapObject, ComponentMapObjectSettings>(fence).Size = Vector3.one;
            fence.prefab.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.2f);
            fence.prefab.layer = LayersManager.clickableLayer;
            fence.prefab.GetComponent<Animator>().enabled = false;
            fence.shopPacks = new[] { new EntityBuildData { itemType = coins, price = 20, FinalizePrice = new List<Item>() } };
            FilterValues(fence, "coins", (short)5);
            foreach (var road in new[] { "Highway", "Path" })
            {
                var entry = Building(road, EntityCategory.Road, 1, coins, 5, 0);
                entry.IndividualBehaviour = typeof(EntityRoadBuilder);
                Settings<ComponentMapObject, ComponentMapObjectSettings>(entry).ObjectType = MapObject.Type.FreeWalker;
                Settings<ComponentJobQueue, ComponentJobQueueSettings>(entry);
            }
            var mill = Building("mill", EntityCategory.Administration, 2, coins, 0, 0);
            mill.IndividualBehaviour = typeof(EntityRepairable);
            mill.shopPacks = new EntityBuildData[0];
            Recipe(mill, Items.exp, 10, 15, new Item(Items.GetByName("hammer"), 1));
            Recipe(mill, Good("flour", ItemCategory.Product, 8, 2, 1), 1, 600, new Item(Items.GetByName("wheat"), 1));
            var puppy = Building("puppy", EntityCategory.Administration, 1, coins, 0, 0);
            puppy.IndividualBehaviour = typeof(EntityPet);
            puppy.shopPacks = new EntityBuildData[0];
            puppy.prefab.AddComponent<IPet>().Name = "puppy";
            Recipe(puppy, Items.exp, 5, 10, new Item(Items.GetByName("bread"), 1));
            var academy = Building("academy", EntityCategory.Housing, 2, coins, 0, 0);
            academy.shopPacks = new EntityBuildData[0];
            var upgrades = academy.prefab.AddComponent<AcademyView>();
            upgrades.UpgradeBubble = Template<BubbleButton>("BubbleUpgrade");
            upgrades.ItemsChecking = new[] { coins.id };
            Place(academy, new Vector3(-8, 0, 0));
            Place(puppy, new Vector3(-6.5f, 0, 4.5f));
            // The shop's rules: a house houses 60 people, the town hall makes room for 100; one fountain per town, once there are two houses.
            FilterValues(house, "population", 60);
            var hall = Building("town_hall", EntityCategory.Administration, 3, coins, 300, 30);
            FilterValues(hall, "maxPopulation", 100);
            var fountain = Building("fountain", EntityCategory.Decoration, 2, coins, 150, 0);
            FilterValues(fountain, "coins", (short)15);
            fountain.shopPacks[0].maxSelfCount = 1;
            fountain.shopPacks[0].Parent = house;
            fountain.shopPacks[0].minParentCount = 2;
            Place(mill, new Vector3(-12, 0, -12));
            var signpost = Building("signpost", EntityCategory.Administration, 1, coins, 0, 0);
            signpost.IndividualBehaviour = typeof(EntityCameraMover);
            signpost.shopPacks = new EntityBuildData[0];
            Place(signpost, new Vector3(-20.5f, 0, 8.5f)).SerializedInfo = "{\"CameraTarget\":{\"x\":-14,\"y\":0,\"z\":14}}";
            Place(house, new Vector3(-4, 0, -4));
            Place(bakery, new Vector3(4, 0, -4));
            Place(field, new Vector3(0, 0, 4));
            Place(hall, new Vector3(4, 0, 20));
        }

        /// <summary>A building of the shop: a map object of the given size, with a collider over its ground, and its first shop pack (price, build time in seconds).
        /// Its MapObject is the one the map component adds to the view's root, so that the builder drags and builds at the root.</summary>
        EntityData Building(string name, EntityCategory category, int size, ItemData currency, int price, int time)
        {
            var entry = Entity(Entities, name, category);
            Settings<ComponentMapObject, ComponentMapObjectSettings>(entry).Size = new Vector3(size, 1, size);
            entry.prefab.AddComponent<BoxCollider>().size = new Vector3(size, 1, size);
            entry.shopPacks = new[] { new EntityBuildData { itemType = currency, price = price, time = time, expOnBuild = 5, FinalizePrice = new List<Item>() } };
            return entry;
        }

        /// <summary>The entry's filter values (FilterValues), given as name, value pairs.</summary>
        static FilterValuesLocalData FilterValues(EntityData entry, params object[] values)
        {
            var settings = Settings<ComponentFilter, ComponentFilterSettings>(entry);
            var list = (List<FilterLocalData>)typeof(ComponentFilterSettings).GetField("FilterDataLocal", AnyField).GetValue(settings);
            var local = list.Find(l => l is FilterValuesLocalData) as FilterValuesLocalData;
            if (local == null) list.Add(local = ScriptableObject.CreateInstance<FilterValuesLocalData>());
            for (int i = 0; i < values.Length; i += 2) local.SetValue((string)values[i], values[i + 1]);
            return local;
        }

        ItemCraftData Recipe(EntityData entry, ItemData item, int count, int time, params Item[] components)
        {
            var recipe = new ItemCraftData(item) { Count = count, Time = time, Level = 1, Components = new List<Item>(components) };
            Settings<ComponentJobQueue, ComponentJobQueueSettings>(entry).RecipeList.Add(recipe);
            var basket = Settings<ComponentJobQueue, ComponentJobQueueSettings>(entry);
            if (basket.CollectorImage == null) basket.CollectorImage = Windows.Sprites(1)[0];
            return recipe;
        }

        EntitiesController.EntityDefault Place(EntityData entry, Vector3 position)
        {
            var def = new EntitiesController.EntityDefault { ID = EntityID.GetValue((ushort)(EntitiesController.START_ID + EntityDefaults.Count), true), Entity = entry, Position = position, SerializedInfo = "", Owns = new ushort[0] };
            EntityDefaults.Add(def);
            return def;
        }

        /// <summary>The map's territories under AreaManager: the home area, open from the start, a locked area to the east and the locked port area on the west shore (index 14, with no mower or animal), which holds the entities placed on it;
        /// the unlock order's price, reward and time; what animates a locked area: its roaming animal, the mower and the fence while it unlocks.</summary>
        public void SetupAreas(AreaManager manager)
        {
            var home = Area(manager, 0, 6, 42, true);
            var east = Area(manager, 1, 48, 16, false);
            var port = Area(manager, 14, 0, 6, false);
            Set(port, "hideMower", true);
            port.OwnedEntities = EntityDefaults.FindAll(d => new Bounds(port.transform.position, port.Size).Contains(d.Position)).ConvertAll(d => d.ID).ToArray();
            east.Neighbours.Add(home);
            port.Neighbours.Add(home);
            home.Neighbours.AddRange(new[] { east, port });
            Set(manager, "maxID", 14);
            Set(manager, "allAreas", new List<Area> { home, east, port });
            Set(manager, "areas", new List<Area> { home, east, port });
            var ordered = new Area[15];
            ordered[0] = home;
            ordered[1] = east;
            ordered[14] = port;
            Set(manager, "areasOrdered", ordered);
            ((AreaInfoByOrder)manager.CustomController).OrderedInfo = new[] { new AreaInfoByOrder.UnlockInfo { Level = 1, UnlockTime = 30, Price = new List<Item> { new Item(Items.basicCurrency, 100) }, Rewards = new List<Item> { new Item(Items.bankCurrency, 5) } } };

            Set(manager.CustomController, "mower", Walker("mower", typeof(EntityMower)));
            Set(manager.CustomController, "areaAnimal", Walker("deer", typeof(EntityAreaAnimal)));
            Set(manager.CustomController, "areaFencePrefab", AreaFence());
        }

        /// <summary>A temporary walker of an area: a unit that moves itself, tapped through its collider, holding no cells.</summary>
        EntityData Walker(string name, Type behaviour)
        {
            var entry = Entity(Entities, name, EntityCategory.Unknown, typeof(MapObject), typeof(TownUnit), typeof(NavAgent), typeof(BoxCollider));
            entry.IndividualBehaviour = behaviour;
            entry.shopPacks = new EntityBuildData[0];
            var map = Settings<ComponentMapObject, ComponentMapObjectSettings>(entry);
            map.Size = Vector3.one;
            map.ObjectType = MapObject.Type.FreeWalker;
            Appearance(entry.prefab.GetComponent<Unit>());
            return entry;
        }

        /// <summary>The fence put up on an area while it unlocks: a border fence piece for each side, laid out as the editor's border tool leaves them.</summary>
        static GameObject AreaFence()
        {
            var fence = Template<Transform>("area fence");
            foreach (ZoneBorderElement.Side side in Enum.GetValues(typeof(ZoneBorderElement.Side)))
                Prefabs.Make<ZoneBorderFence>(side.ToString(), fence, setup: f => { Set(f, "Trans", f.transform); f.Init(side); });
            return fence.gameObject;
        }

        static Area Area(AreaManager manager, int index, int fromX, int width, bool open)
        {
            const int size = MainSceneBuilder.GridSize;
            return Prefabs.Make<Area>("Area " + index, manager.transform, setup: a =>
            {
                a.transform.position = new Vector3(fromX + width * 0.5f - size * 0.5f, 0, 0);
                a.Size = new Vector3(width, 1, size);
                a.UnlockedByDefault = open;
                Set(a, "index", index);
                var nodes = new List<int>();
                for (int z = 0; z < size; z++)
                    for (int x = fromX; x < fromX + width; x++) nodes.Add(x + z * size);
                Set(a, "nodesSerialized", nodes.ToArray());
            });
        }

        /// <summary>The map's roots as a freshly loaded scene holds them: no map object waiting for its colliders from an unloaded scene; the road and path tiles with a sprite for each joint type; their and the fences' delete bubble;
        /// a road tile covers 3x3 grid cells (road, sidewalks), a path tile one, both laid from a cell's centre; the flags of their edit mode.</summary>
        public static Component SetupMap(Component c)
        {
            if (c is Map)
            {
                typeof(MapObject).GetField("routine", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                ((List<MapObject>)typeof(MapObject).GetField("ActivationQueue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            }
            var road = c as Mimenia.SDK.Road.RoadBase;
            var fences = c as Mimenia.SDK.Fences.HouseFenceBuilder;
            if (road == null && fences == null) return c;
            var delete = fences != null ? fences.DeleteButton : road is Mimenia.SDK.Road.TheRoad ? ((Mimenia.SDK.Road.TheRoad)road).DeleteButton : ((Mimenia.SDK.Road.Path)road).DeleteButton;
            delete.bubbles = new Bubble[] { Prefabs.Make<BubbleButton>("Delete", delete.transform) };
            if (fences != null) return c;
            road.CellWidth = road.CellHeight = road is Mimenia.SDK.Road.TheRoad ? 3 : 1;
            road.transform.position = new Vector3(0.5f, 0, 0.5f);
            if (road is Mimenia.SDK.Road.TheRoad)
                ((Mimenia.SDK.Road.TheRoad)road).Flags = new[] { Flag<RoadFlag>(road, Vector3.right * 3), Flag<RoadFlag>(road, Vector3.right * -3) };
            else
                ((Mimenia.SDK.Road.Path)road).Flags = new Mimenia.SDK.Road.RoadFlagBase[] { Flag<PathFlag>(road, Vector3.right) };
            var tiles = new List<Mimenia.SDK.Road.RoadPointSettings>();
            foreach (Mimenia.SDK.Road.RoadPointType type in Enum.GetValues(typeof(Mimenia.SDK.Road.RoadPointType)))
                tiles.Add(new Mimenia.SDK.Road.RoadPointSettings { Type = type, sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)) });
            road.Settings = tiles.ToArray();
            return c;
        }

        /// <summary>A flag the player drags to extend a road or path in edit mode, hidden until then; its place beside a lone tile.</summary>
        static T Flag<T>(Component road, Vector3 side) where T : Mimenia.SDK.Road.RoadFlagBase
        {
            return Prefabs.Make<T>("Flag", road.transform, false, f => f.defaultPosition = side);
        }

        /// <summary>The scene's pre-placed entities on the Player's Entities part.</summary>
        public void SetupEntities(Player player)
        {
            Set(player.GetComponentInChildren<EntitiesController>(true), "defaults", EntityDefaults.ToArray());
        }

        /// <summary>The feed windows' recipe lists as their prefabs hold them: a grid with a recipe element template, its count on a badge of its own; the line drawn across the producers a drag reaches; the houses' window collects on a tap; houses and fields are sped up together.</summary>
        public static void SetupFeeds(GUIManager gui)
        {
            foreach (var feed in gui.GetComponentsInChildren<UIFeedBase>(true))
            {
                feed.LineDrawer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
                var list = feed.getRecieptItems;
                list.gameObject.AddComponent<GridLayoutGroup>();
                var prefab = (Transform)typeof(GroupLayoutPool).GetField("prefab", AnyField).GetValue(list);
                if (prefab.GetComponent<SowItemPrefab>() != null) continue;
                prefab.gameObject.SetActive(false);
                Prefabs.Fill(prefab.gameObject.AddComponent<SowItemPrefab>(), prefab);
                ((Component)Windows.Get(prefab.GetComponent<SowItemPrefab>(), "countText")).transform.SetParent(Prefabs.Make<RectTransform>("Count Panel", prefab), false);
            }
            // The garbage window draws no line: garbage has no jobs for it to run across, and a line across none closes the window.
            gui.GetWindow<UIGarbageInterface>().LineDrawer = null;
            var houses = gui.GetWindow<UIProduceInterface>();
            houses.CollectInTap = true;
            Set(houses, "massSelectCategories", new[] { EntityCategory.House });
            Set(gui.GetWindow<UIFarm>(), "massSelectCategories", new[] { EntityCategory.Farm });
        }

        /// <summary>The academy's list of upgradable producers (a card with the producer's bonuses, upgrade price and button) and the upgrade window's rows, one per upgrade type with its button; the taming window's item template.</summary>
        public static void SetupUpgrades(GUIManager gui)
        {
            var academy = gui.GetWindow<UIAcademyInterface>();
            var card = academy.ScrollPanel.ElementPrefab.AddComponent<UIAcademyInterfaceItem>();
            card.Owner = academy;
            Prefabs.Fill(card, card.transform);
            Windows.Template<UIUpgradeInterfaceItem>(card.UpdateBonuses);
            Windows.Template<ItemPrefab>(card.UpdatePrice);
            academy.ScrollPanel.Scroller.content = Prefabs.Make<RectTransform>("content", academy.ScrollPanel.Scroller.transform);
            Windows.Template<UIUpgradeInterfaceButton>(gui.GetWindow<UIUpgradeInterface>().UpdateList).UpdateButton.gameObject.AddComponent<Image>();
            Windows.Template<BuyItemPrefab>(Windows.Get(gui.GetWindow<UITamePets>(), "itemsList"));
        }

        /// <summary>An entry of the entity database; its view prefab is an inactive template holding the given components (their fields filled as Prefabs.Make does).
        /// The game adds an EntityView when the prefab has none; give an EntityView subclass when the entity code reads one.</summary>
        public static EntityData Entity(EntityDatabase db, string name, EntityCategory category, params Type[] viewComponents)
        {
            var entry = ScriptableObject.CreateInstance<EntityData>();
            entry.name = name;
            entry.id = db.entries.Count;
            entry.Owner = db;
            Set(entry, "category", category);
            db.entries.Add(entry);
            Category(db, category);
            var view = Template<Transform>(name, viewComponents);
            foreach (var node in view.GetComponentsInChildren<Transform>(true)) node.gameObject.SetActive(true);
            entry.prefab = view.gameObject;
            return entry;
        }

        /// <summary>The settings of a category (made when absent); a behaviour given replaces its CustomBehaviour.</summary>
        public static EntityDatabase.CategorySettings Category(EntityDatabase db, EntityCategory category, Type behaviour = null)
        {
            var settings = db.GetSettings(category);
            if (settings == null) db.categorySettings.Add(settings = new EntityDatabase.CategorySettings { category = category });
            if (behaviour == null) return settings;
            settings.CustomBehaviour = behaviour;
            foreach (RequireComponent req in behaviour.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && typeof(iComponent).IsAssignableFrom(t) && !settings.Components.Contains((ScriptableObject)db.Components.RequestComponent(t)))
                        settings.Components.Add((ScriptableObject)db.Components.RequestComponent(t));
            return settings;
        }

        /// <summary>The entry's own settings of a component (the component is added to the database and to the entry's category).</summary>
        public static TSettings Settings<TComponent, TSettings>(EntityData entry) where TComponent : ScriptableObject, iComponent where TSettings : class, iComponentSettings
        {
            var db = (EntityDatabase)entry.Owner;
            var component = db.Components.RequestComponent(typeof(TComponent));
            var list = Category(db, entry.Category).Components;
            if (!list.Contains((ScriptableObject)component)) list.Add((ScriptableObject)component);
            return (TSettings)component.GetSettings().Find(s => ReferenceEquals(s.Data, entry)) ?? (TSettings)component.MakeSettings(entry, db, entry.GetCategoryKey());
        }
    }
}
