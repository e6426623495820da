// The data of transport: the railway with its train and wagons, the port with its ship, boxes and captain, the hydroplane pier (both on the port's locked land); the speed-up windows' scene parts.
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Start
{
    public sealed partial class GameData
    {
        public EntityData Railway, TrainEntry, Port, Hydroplane;

        partial void AddTransport()
        {
            var db = Entities;
            var coins = Items.basicCurrency;
            // The railway's map size and its collider are both 2×1×2, so taps cover its whole
            // footprint.
            Railway = Entity(db, "railway", EntityCategory.Administration, typeof(MapObject));
            Railway.IndividualBehaviour = typeof(EntityRailway);
            Railway.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Railway).Size = new Vector3(2, 1, 2);
            Railway.prefab.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
            Recipe(Railway, Items.exp, 5, 0, new Item(coins, 50));
            // The bank currency's id is spliced into the saved JSON. If that id were 2, the reward
            // would read "_id":2 with a count of 3.
            Place(Railway, new Vector3(14, 0, 10)).SerializedInfo = "{\"Level\":1,\"FirstReward\":[{\"_id\":" + Items.bankCurrency.id + ",\"Count\":{\"Value\":3,\"cnt1\":0}}]}";
            TrainEntry = Entity(db, "train", EntityCategory.Unknown, typeof(MapObject));
            TrainEntry.IndividualBehaviour = typeof(EntityTrain);
            TrainEntry.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(TrainEntry).Size = Vector3.one;
            // The collider is added during the train's setup, so it exists before the layer is
            // set.
            var train = Prefabs.Make<Train>("Train", TrainEntry.prefab.transform, setup: t => t.gameObject.AddComponent<BoxCollider>());
            train.FixedRotation = true;
            train.gameObject.layer = LayersManager.clickableLayer;
            // wagonPrefab is read through reflection and used straight away, so the Make call must
            // have filled it.
            var wagon = (Carriage)typeof(Train).GetField("wagonPrefab", AnyField).GetValue(train);
            wagon.gameObject.AddComponent<BoxCollider>();
            wagon.gameObject.layer = LayersManager.clickableLayer;
            // The wagon sits two units behind the train on x.
            wagon.transform.localPosition = new Vector3(-2, 0, 0);
            Set(train, "defaultSpeed", 4f);
            Set(train, "speedUpSpeed", 4f);
            // Each of the four paths is a separate route of 4 nodes spaced 4 apart on x.
            foreach (var path in new[] { "path", "path2", "pathSpeedUp", "pathLocked" })
                Set(train, path, Route(path, TrainEntry.prefab.transform, 4, new Vector3(4, 0, 0)));
            Set(train, "reversePath", null);
            // The price is inserted as the coin id with a count of 100, and there are 2 carriages
            // on each side.
            Place(TrainEntry, new Vector3(14, 0, 14)).SerializedInfo = "{\"Level\":1,\"Price\":[{\"id\":" + coins.id + ",\"Count\":100}],\"requestGenerator\":1,\"carriageCount\":{\"Left\":2,\"Right\":2}}";
            Port = Entity(db, "port", EntityCategory.Administration, typeof(MapObject));
            Port.IndividualBehaviour = typeof(EntityPort);
            Port.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Port).Size = new Vector3(3, 1, 3);
            Port.prefab.AddComponent<BoxCollider>().size = new Vector3(3, 1, 3);
            Settings<ComponentAnimator, ComponentAnimatorSettings>(Port);
            Recipe(Port, Items.exp, 5, 0, new Item(coins, 50));
            var ship = Prefabs.Make<Steamship>("Ship", Port.prefab.transform, setup: t => t.gameObject.AddComponent<BoxCollider>());
            ship.FixedRotation = true;
            ship.gameObject.layer = LayersManager.clickableLayer;
            // The chained assignment gives the ship the same speed, 4, normally and when sped up.
            ship.defaultSpeed = ship.speedUpSpeed = 4f;
            Set(ship, "path", Route("path", Port.prefab.transform, 4, new Vector3(0, 0, 4)));
            Set(ship, "pathLocked", Route("pathLocked", Port.prefab.transform, 4, new Vector3(0, 0, 4)));
            Set(ship, "reversePath", null);
            Prefabs.Make<DeskShipController>("Desk", Port.prefab.transform, setup: d =>
            {
                d.FirstReward.Add(new Item(Items.bankCurrency, 3));
                // The three boxes sit at x −2.5, with z = 1.5·(i − 1): −1.5, 0 and 1.5.
                d.BoatBox = Enumerable.Range(0, 3).Select(i => Prefabs.Make<BoatBox>("Box " + i, d.transform, setup: b =>
                {
                    b.gameObject.AddComponent<BoxCollider>();
                    b.gameObject.layer = LayersManager.clickableLayer;
                    b.transform.localPosition = new Vector3(-2.5f, 0, 1.5f * (i - 1));
                })).ToArray();
            });
            // BoxCount 3 matches the three boxes the desk was given.
            Place(Port, new Vector3(-29, 0, 14)).SerializedInfo = "{\"Level\":1,\"requestGenerator\":3,\"BoxCount\":3}";
            var captain = Mob("captain", typeof(EntityCaptain));
            // The captain's first filter entry becomes task index 3. If AddQuests' loop filled an
            // empty task list, that index is the Boat generator.
            Settings<ComponentFilter, ComponentFilterSettings>(captain).GetValue<FilterDatabaseLocalData>().entries[0] = Tasks.entries[3];
            Place(captain, new Vector3(-29, 0, 18));
            Hydroplane = Entity(db, "hydroplane", EntityCategory.Administration, typeof(MapObject));
            Hydroplane.IndividualBehaviour = typeof(EntityPortPlane);
            Hydroplane.shopPacks = new EntityBuildData[0];
            ((ComponentMapObject)db.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Administration, Window = typeof(UITouristsTimerWindow) });
            Settings<ComponentMapObject, ComponentMapObjectSettings>(Hydroplane).Size = new Vector3(2, 1, 2);
            Hydroplane.prefab.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
            var plane = Prefabs.Make<Airplane>("Airplane", Hydroplane.prefab.transform, setup: a =>
            {
                a.gameObject.AddComponent<BoxCollider>();
                a.gameObject.layer = LayersManager.clickableLayer;
                a.FixedRotation = true;
                Set(a, "speed", 4f);
                // The plane gets two propeller particle systems and a reward clicker template.
                Set(a, "propellersParticles", new[] { Prefabs.Make<ParticleSystem>("Propeller 0", a.transform), Prefabs.Make<ParticleSystem>("Propeller 1", a.transform) });
                a.RewardPrefab = Template<ClickerObject>("Reward");
            });
            Set(plane, "path", Route("path", Hydroplane.prefab.transform, 4, new Vector3(4, 0, 0)));
            Set(plane, "reversePath", null);
            // The reward type is the bank currency's id, inserted into the JSON. The cooldowns are
            // 15 for departure and 60 for arrival.
            Place(Hydroplane, new Vector3(-27, 0, -4)).SerializedInfo = "{\"Level\":1,\"rewardType\":" + Items.bankCurrency.id + ",\"departCooldown\":15,\"arrivalCooldown\":60}";
        }

        /// <summary>The speed-up windows' scene parts: the mob they show and the reward list's item template; the train's price list; the hydroplane's speed-up price.</summary>
        public void SetupTransport(GUIManager gui)
        {
            // Visitor setup runs first, before the speed-up windows get their mob.
            SetupVisitors(gui);
            Set(gui.GetWindow<UITouristsTimerWindow>(), "speedUpPrice", new Item(Items.bankCurrency, 5));
            // Passing true also reaches windows that are inactive.
            foreach (var window in gui.GetComponentsInChildren<UIBaseSpeedUp>(true))
            {
                Set(window, "mobEntityData", Citizen);
                // Only the template call's effect on rewardItems is needed; its return value is
                // dropped.
                Windows.Template<ClickableItemPrefab>(typeof(UIBaseSpeedUp).GetField("rewardItems", AnyField).GetValue(window));
            }
            ElementTemplate<ClickableItemPrefab>(gui.GetWindow<UIBuyTrain>());
        }

        /// <summary>A vehicle's route: nodes a step apart.</summary>
        static BezierPath Route(string name, Transform parent, int count, Vector3 step)
        {
            // Each node i sits at step·(i − count + 1), so the last node is at the route's origin.
            // For count 4 and step (4, 0, 0), x runs −12, −8, −4, 0.
            var route = Prefabs.Make<BezierPath>(name, parent);
            route.nodes = Enumerable.Range(0, count).Select(i => Prefabs.Make<Transform>("Node " + i, route.transform, setup: t => t.localPosition = step * (i - count + 1))).ToArray();
            return route;
        }
    }
}
