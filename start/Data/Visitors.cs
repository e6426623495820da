// The data of visitors: the crying girl and her cat, Granny, the Tale-house customers, the tourists and their aviary; the citizens' and customers' windows.
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
    public sealed partial class GameData
    {
        /// <summary>
        /// Filled by AddVisitors and read later: SetupVisitors hands Girl, Cat, Tourist and
        /// Customer to the spawners, so those calls must come after this data is built.
        /// </summary>
        public EntityData Girl, Cat, Customer, Tourist, Aviary, Granny;

        partial void AddVisitors()
        {
            Girl = Mob("girl", typeof(EntityGirl));
            Cat = Mob("cat", typeof(EntityCat));
            // Both fields are set to true in one chained assignment. This works only because Girl
            // and Cat are made as units, which carry a TownUnit. Customer, made with unit false,
            // has no TownUnit.
            Girl.prefab.GetComponent<TownUnit>().MoveAroundWithNavigator = Cat.prefab.GetComponent<TownUnit>().MoveAroundWithNavigator = true;
            Granny = Mob("granny", typeof(EntityGranny));
            // Granny's filter settings get the first task entry once more, on top of what Mob
            // added. Like Mob, this needs Tasks.entries to hold at least one entry.
            Settings<ComponentFilter, ComponentFilterSettings>(Granny).GetValue<FilterDatabaseLocalData>().entries.Add(Tasks.entries[0]);
            // Not a unit: this mob gets UnitAppearance2D and Billboard and a "Body" Animator
            // child. It has no TownUnit or NavAgent, so it cannot walk by itself.
            Customer = Mob("customer", typeof(EntityCustomer), false);
            // Three customers stand at x = 16, 18 and 20 on z = -12. That row lies between the
            // walk path at z = -10 and the queue places at z = -14 set in SetupVisitors.
            foreach (var x in new[] { 16, 18, 20 }) Place(Customer, new Vector3(x, 0, -12));
            Tourist = Mob("tourist", typeof(EntityTourist));
            Aviary = Building("aviary", EntityCategory.Yard, 4, Items.basicCurrency, 100, 0);
            Aviary.IndividualBehaviour = typeof(EntityAviary);
            // Cow must already be set when this runs. Make calls AddVisitors after AddEntities and
            // the other parts.
            FilterValues(Aviary, "animal", Cow, "min", 1, "max", 2);
            Settings<ComponentAnimator, ComponentAnimatorSettings>(Aviary);
            Place(Aviary, new Vector3(-20, 0, -4));
            // A flat 4 by 0.1 by 4 box, so taps land on the aviary's 4-cell footprint.
            Aviary.prefab.GetComponent<BoxCollider>().size = new Vector3(4, 0.1f, 4);
            // The child path runs from (-21,-3) to (-19,-5), one unit to each side of the aviary's
            // centre (-20,-4), so it stays inside the collider.
            Prefabs.Make<UnitPathMono>("Path", Aviary.prefab.transform).Path = Places(new Vector3(-21, 0, -3), new Vector3(-19, 0, -5));
        }

        /// <summary>A mob of the Customer category with its own behaviour, asking for the citizen orders: a unit, or the appearance a unit is made around.</summary>
        EntityData Mob(string name, Type behaviour, bool unit = true)
        {
            // The unit flag picks the component set. A unit gets MapObject, TownUnit and NavAgent;
            // an appearance gets MapObject, UnitAppearance2D and Billboard.
            var entry = unit ? Entity(Entities, name, EntityCategory.Customer, typeof(MapObject), typeof(TownUnit), typeof(NavAgent)) : Entity(Entities, name, EntityCategory.Customer, typeof(MapObject), typeof(UnitAppearance2D), typeof(Billboard));
            entry.IndividualBehaviour = behaviour;
            // Every visitor is a free-walking map object of size one.
            var map = Settings<ComponentMapObject, ComponentMapObjectSettings>(entry);
            map.Size = Vector3.one;
            map.ObjectType = MapObject.Type.FreeWalker;
            // Only the unit branch has a Unit component to pass to Appearance. The other branch
            // gets a bare "Body" Animator child instead.
            if (unit) Appearance(entry.prefab.GetComponent<Unit>());
            else Prefabs.Make<Animator>("Body", entry.prefab.transform);
            // A fresh database listing the first task is added to the private FilterDataLocal
            // list, which is reached by reflection. This throws if Tasks has no entries.
            var orders = ScriptableObject.CreateInstance<FilterDatabaseLocalData>();
            orders.entries.Add(Tasks.entries[0]);
            ((List<FilterLocalData>)typeof(ComponentFilterSettings).GetField("FilterDataLocal", AnyField).GetValue(Settings<ComponentFilter, ComponentFilterSettings>(entry))).Add(orders);
            return entry;
        }

        /// <summary>The spawners' entries, the customers' walk and queue places; a tap on a citizen opens the citizens' window.</summary>
        void SetupVisitors(GUIManager gui)
        {
            GirlSpawner.Instance.EntityGirl = Girl;
            GirlSpawner.Instance.EntityCat = Cat;
            Set(TouristSpawner.Instance, "mobs", new[] { Tourist });
            // A CustomerSpawner must already exist in the scene. MainSceneBuilder creates one in
            // its spawner loop.
            var customers = Object.FindObjectOfType<CustomerSpawner>();
            // Two queue places at (18,-14) and (20,-14).
            customers.PlayerBase = Places(new Vector3(18, 0, -14), new Vector3(20, 0, -14));
            // The private Pathes list is used through the non-generic IList, so its element type
            // need not be named here.
            var info = (System.Collections.IList)typeof(CustomerSpawner).GetField("Pathes", AnyField).GetValue(customers);
            // Values builds an array; its first element is a UnitPathInfo that pairs Customer with
            // the walk from (16,-10) to (22,-10).
            info.Add(Values(customers, "UnitPathInfo", "Unit", Customer, "Path", Places(new Vector3(16, 0, -10), new Vector3(22, 0, -10))).GetValue(0));
            ((ComponentMapObject)Entities.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Customer, Window = typeof(UIMobsInterface) });
            // The citizens' window and the tourist shop need list templates for their task and
            // reward rows.
            var mobs = gui.GetWindow<UIMobsInterface>();
            ListTemplate<DragItemPrefab>(mobs, "taskItems");
            ListTemplate<ItemPrefab>(mobs, "rewardItems");
            ListTemplate<DragItemPrefab>(gui.GetWindow<UIShopInTouristZoneInterface>(), "taskItems");
        }

        /// <summary>A walk graph of one-cell places around the given centres.</summary>
        static UnitPath Places(params Vector3[] centers)
        {
            // Each centre becomes one UnitPathPosition, in argument order. With no arguments, the
            // path has no positions.
            var path = new UnitPath();
            foreach (var c in centers) path.Positions.Add(new UnitPathPosition { Center = c });
            return path;
        }

        /// <summary>The element template of a window's GroupLayoutPool or GUIList, holding T.</summary>
        static void ListTemplate<T>(WindowBase window, string list) where T : Component
        {
            // If no field has the given name, GetField returns null and the GetValue call throws.
            Windows.Template<T>(window.GetType().GetField(list, AnyField).GetValue(window));
        }
    }
}
