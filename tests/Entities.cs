using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Road;
using Start;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class Entities
    {
        static EntityBase Town(string name)
        {
            return Player.Current.Entities.GetEntity(name);
        }

        static int Count(string item)
        {
            return Player.Current.Items.ItemCount(ItemDatabase.instance.GetByName(item).id);
        }

        [Fact]
        public void J18_KeepTheTownsEntities()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var entities = Player.Current.Entities;
            foreach (var name in new[] { "house", "bakery", "field" })
                Assert.True(Town(name).IsDefault && Town(name).ViewObject.transform.parent == entities.transform);
            var flowers = EntityBase.Create(EntityDatabase.instance["flowers"], new Vector3(8, 0, 8));
            EngineLoop.Run(1f);
            Assert.NotNull(flowers.ViewObject);
            Player.Current.Save(true);
            Game.Boot();
            EngineLoop.Run(3f);
            var loaded = Player.Current.Entities.GetEntity("flowers");
            Assert.NotNull(loaded);
            Assert.Equal(new Vector3(8, 0, 8), loaded.ViewObjectPosition);
            Assert.Equal(EntityState.PRODUCE, Town("house").CurrentEntityState);
        }

        [Fact]
        public void J19_ConstructABuilding()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var coins = Count("coins");
            var exp = Count("exp");
            var builder = EntityBuilder.CreateDraggable(EntityDatabase.instance["bakery"], true);
            builder.GetViewComponentInChildren<MapObject>().transform.position = new Vector3(12.5f, 0, -12.5f);
            GameCamera.instance.onDragCellProgress();
            GameCamera.instance.onEmptySpaceClick();
            Assert.Equal(coins - 200, Count("coins"));
            Assert.False(builder.IsComplete);
            EngineLoop.Run(21f);
            Assert.True(builder.IsComplete);
            builder.GetViewComponent<MapObject>().OnTap();
            EngineLoop.Run(6f);
            Assert.Equal(2, Player.Current.Entities.GetEntities(EntityDatabase.instance["bakery"]).Count);
            Assert.Equal(exp + 5, Count("exp"));
        }

        [Fact]
        public void J20_ProduceGoods()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var bakery = (EntityProducer)Town("bakery");
            bakery.GetViewComponent<MapObject>().OnTap();
            EngineLoop.RunFrames(2);
            Assert.Same(bakery, UIFeedBase.CurrentFeedWindow.GetTargets()[0]);
            UIFeedBase.CurrentFeedWindow.Close();
            var wheat = Count("wheat");
            bakery.StartJob(ItemDatabase.instance.GetByName("bread"));
            Assert.Equal(wheat - 2, Count("wheat"));
            Assert.True(bakery.IsWorking());
            EngineLoop.Run(32f);
            Assert.True(bakery.IsReady());
            var bread = Count("bread");
            Assert.True(bakery.TryCollect());
            Assert.Equal(bread + 1, Count("bread"));
            Assert.True(bakery.IsIdle());
        }

        [Fact]
        public void J21_CollectRent()
        {
            Launch.Boot();
            EngineLoop.Run(65f);
            var house = (EntityProducer)Town("house");
            Assert.True(house.IsReady());
            EntityBase.Create(EntityDatabase.instance["flowers"], house.ViewObjectPosition + new Vector3(1.5f, 0, 0.5f));
            EngineLoop.Run(1f);
            var coins = Count("coins");
            Assert.True(house.TryCollect());
            EngineLoop.Run(1f);
            Assert.Equal(coins + 22, Count("coins"));
            Assert.True(house.IsWorking());
        }
    
        [Fact]
        public void J29_UnlockTerritory()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var east = AreaManager.instance[1];
            Assert.False(east.Unlocked);
            Assert.True(east.IsClickable);
            var coins = Count("coins");
            var gems = Count("gems");
            Assert.True(east.CheckUnlockable());
            Assert.True(east.DoUnlock());
            Assert.Equal(coins - 100, Count("coins"));
            Assert.True(east.UnlockFinishTime > 0);
            EngineLoop.Run(31f);
            UIExtendBigAreaInterface.Show(east);
            Assert.True(east.Unlocked);
            Assert.Equal(gems + 5, Count("gems"));
            Assert.Contains(east, AreaManager.instance.AreasUnlocked);
        }
    
        [Fact]
        public void J23_UpgradeProducers()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var bakery = (EntityProducer)Town("bakery");
            var settings = bakery.jobs.Settings;
            var coins = Count("coins");
            Assert.True(settings.TryUpgrade(ComponentJobQueue.UpgradeType.Time, bakery.ViewGameObject));
            Assert.Equal(coins - 50, Count("coins"));
            Assert.Equal(0.8f, settings.GetUpgradeKoef(ComponentJobQueue.UpgradeType.Time), 3);
            bakery.StartJob(ItemDatabase.instance.GetByName("bread"));
            Assert.Equal(24, bakery.jobs.GetCurrentJob().Length);
            Assert.False(settings.TryUpgrade(ComponentJobQueue.UpgradeType.Time, bakery.ViewGameObject));
        }

        [Fact]
        public void J26_SelectAndMoveObjects()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var bakery = Town("bakery");
            var mo = bakery.GetViewComponent<MapObject>();
            var grid = AstarPath.active.astarData.gridGraph;
            Assert.Same(mo, grid.GetNearest(bakery.ViewObjectWorldPosition).node.mapObject);
            var from = bakery.ViewObjectWorldPosition;
            mo.OnLongPress();
            mo.transform.position = new Vector3(10.5f, 0, 10.5f);
            GameCamera.instance.onDragCellProgress();
            GameCamera.instance.onEmptySpaceClick();
            EngineLoop.RunFrames(2);
            Assert.Equal(new Vector3(10.5f, 0, 10.5f), bakery.ViewObjectWorldPosition);
            Assert.Same(mo, grid.GetNearest(new Vector3(10.5f, 0, 10.5f)).node.mapObject);
            Assert.Null(grid.GetNearest(from).node.mapObject);
        }
    
        [Fact]
        public void J27_BuildRoads()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var coins = Count("coins");
            var builder = EntityRoadBuilder.CreateDraggable(EntityDatabase.instance["Highway"]);
            builder.GetViewComponent<MapObject>().transform.position = new Vector3(-10.5f, 0, -10.5f);
            GameCamera.instance.onDragCellProgress();
            GameCamera.instance.onEmptySpaceClick();
            EngineLoop.Run(1f);
            var road = TheRoad.Instance;
            Assert.NotEmpty(road.UnconfirmedPoints);
            var tiles = road.UnconfirmedPoints.Count;
            road.ConfirmChanges();
            Assert.Equal(coins - 5 * tiles, Count("coins"));
            Assert.Empty(road.UnconfirmedPoints);
            Assert.True(road.Points.Count >= tiles);
        }
    
        [Fact]
        public void J28_FenceAHouse()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var house = Town("house");
            var coins = Count("coins");
            var builder = EntityBuilder.CreateDraggable(EntityDatabase.instance["fence_wood"], true);
            builder.GetViewComponent<MapObject>().transform.position = house.ViewObjectWorldPosition + new Vector3(0.5f, 0, 0.5f);
            GameCamera.instance.onDragCellProgress();
            GameCamera.instance.onEmptySpaceClick();
            EngineLoop.Run(1f);
            var fences = Mimenia.SDK.Fences.HouseFenceBuilder.Instance;
            Assert.True(fences.FenceExists(house.ID));
            Assert.Equal(coins - 20, Count("coins"));
            Assert.Equal(0.05f, fences.GetCoinBonus(house.ID), 3);
            Assert.NotNull(fences.Serialize(Player.Current));
        }
    
        [Fact]
        public void J22_RepairBuildings()
        {
            Launch.Boot();
            EngineLoop.Run(3f);
            var mill = (EntityRepairable)Town("mill");
            Player.Current.Items.AddItem(ItemDatabase.instance.GetByName("hammer").id, 1, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
            var hammers = Count("hammer");
            Assert.False(mill.IsRepaired);
            Assert.True(mill.TryRepair());
            Assert.Equal(hammers - 1, Count("hammer"));
            Assert.True(mill.IsRepairing);
            Assert.NotNull(mill.ViewObject.GetComponent<TentGenerator>());
            EngineLoop.Run(16f);
            Assert.True(mill.IsRepaired);
            var exp = Count("exp");
            mill.GetViewComponent<MapObject>().OnTap();
            EngineLoop.Run(6f);
            Assert.Equal(exp + 10, Count("exp"));
            Assert.Null(mill.ViewObject.GetComponent<TentGenerator>());
        }
    }
}
