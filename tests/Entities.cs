/*
 * Exercises the town's entities end to end: default buildings surviving a save and reload,
 * construction, production, rent, area unlocking, upgrades, moving objects, roads, paths, fences
 * and repairs. Each test starts the game through Launch.Play or Launch.Boot and acts through the
 * Launch and Pointer helpers, which simulate taps and drags. EngineLoop.Run and RunFrames advance
 * simulated time so timers and animations finish before the assertions run. Results are mostly
 * checked as differences from item counts read through Count just before an action. Town and Count
 * read Player.Current and the database singletons, so they only work after the game has been
 * started.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Fences;
using Mimenia.SDK.Road;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class Entities
    {
        /// <summary>
        /// Looks up one of the current player's entities by name. Callers cast the result to a
        /// concrete type such as EntityProducer, so a name that resolves to another kind of entity
        /// throws InvalidCastException at that cast.
        /// </summary>
        static EntityBase Town(string name)
        {
            return Player.Current.Entities.GetEntity(name);
        }

        /// <summary>
        /// Resolves the item name to its id through ItemDatabase and returns how many the player
        /// holds. Tests read it before and after an action and assert the difference, so they do
        /// not depend on starting balances.
        /// </summary>
        static int Count(string item)
        {
            return Player.Current.Items.ItemCount(ItemDatabase.instance.GetByName(item).id);
        }

        [Fact]
        public void J18_KeepTheTownsEntities()
        {
            // Three simulated seconds let the boot finish before the town's entities are
            // inspected.
            Launch.Boot();
            EngineLoop.Run(3f);
            var entities = Player.Current.Entities;
            foreach (var name in new[] { "house", "bakery", "field" })
                Assert.True(Town(name).IsDefault && Town(name).ViewObject.transform.parent == entities.transform);
            var flowers = EntityBase.Create(EntityDatabase.instance["flowers"], new Vector3(8, 0, 8));
            // One second gives the new entity time to spawn its view object, which the next
            // assertion checks.
            EngineLoop.Run(1f);
            Assert.NotNull(flowers.ViewObject);
            Player.Current.Save(true);
            // Saving and then booting with true reloads the world from the saved data. The flowers
            // must be found again at (8, 0, 8), and the house must be back in its PRODUCE state.
            Launch.Boot(true);
            EngineLoop.Run(3f);
            var loaded = Player.Current.Entities.GetEntity("flowers");
            Assert.NotNull(loaded);
            Assert.Equal(new Vector3(8, 0, 8), loaded.ViewObjectPosition);
            Assert.Equal(EntityState.PRODUCE, Town("house").CurrentEntityState);
        }

        [Fact]
        public void J19_ConstructABuilding()
        {
            Launch.Play();
            var coins = Count("coins");
            var exp = Count("exp");
            var place = new Vector3(4.5f, 0, 10.5f);
            // The bakery comes from shop tab 1 and costs 200 coins.
            Launch.Buy("bakery", 1, place);
            Assert.Equal(coins - 200, Count("coins"));
            // Single throws unless exactly one EntityBuilder exists, so this also checks that the
            // purchase placed one construction site rather than the finished building.
            var builder = Player.Current.Entities.GetEntities<EntityBuilder>().Single();
            Assert.Equal(place, builder.ViewObjectWorldPosition);
            Assert.NotNull(builder.GetViewComponent<TentGenerator>());
            Assert.False(builder.IsComplete);
            // Construction takes up to 21 simulated seconds, and IsComplete stays false before
            // that.
            EngineLoop.Run(21f);
            Assert.True(builder.IsComplete);
            // Tapping the finished site turns it into a bakery. Six seconds later there are two
            // bakeries, the town's own and the new one at place, and the player has gained 5
            // experience.
            Launch.Tap(builder);
            EngineLoop.Run(6f);
            var bakeries = Player.Current.Entities.GetEntities(EntityDatabase.instance["bakery"]);
            Assert.Equal(2, bakeries.Count);
            Assert.Contains(bakeries, b => b.ViewObjectWorldPosition == place);
            Assert.Equal(exp + 5, Count("exp"));
        }

        [Fact]
        public void J20_ProduceGoods()
        {
            Launch.Play();
            var bakery = (EntityProducer)Town("bakery");
            // Tapping the bakery opens the factory window, whose feed targets exactly this bakery.
            Launch.Tap(bakery);
            var factory = Launch.Window<UIFactory>();
            Assert.Same(bakery, UIFeedBase.CurrentFeedWindow.GetTargets()[0]);
            var wheat = Count("wheat");
            // Dragging the bread card onto the bakery starts a job that takes 2 wheat, and the
            // bakery is ready after 32 simulated seconds.
            Launch.Drag(Launch.Card(factory, ItemDatabase.instance.GetByName("bread").id), bakery);
            Assert.Equal(wheat - 2, Count("wheat"));
            Assert.True(bakery.IsWorking());
            EngineLoop.Run(32f);
            Assert.True(bakery.IsReady());
            Launch.Tap(bakery);
            var bread = Count("bread");
            // The card fetched with -1 instead of an item id is the one dragged to collect the
            // finished goods. The bread count rises by one and the bakery returns to idle.
            Launch.Drag(Launch.Card(factory, -1), bakery);
            Assert.Equal(bread + 1, Count("bread"));
            Assert.True(bakery.IsIdle());

            var field = (EntityProducer)Town("field");
            Launch.Tap(field);
            var farm = Launch.Window<UIFarm>();
            Assert.True(farm.IsOpened);
            wheat = Count("wheat");
            // Sowing takes one wheat. With W wheat before sowing, the count is W - 1 while the
            // crop grows and W + 1 after the harvest below, so one harvest yields two wheat.
            Launch.Drag(Launch.Card(farm, ItemDatabase.instance.GetByName("wheat").id), field);
            Assert.Equal(wheat - 1, Count("wheat"));
            Assert.True(field.IsWorking());
            // Twenty-two seconds let the crop finish before the tap and the drag collect it.
            EngineLoop.Run(22f);
            Launch.Tap(field);
            Launch.Drag(Launch.Card(farm, -1), field);
            Assert.Equal(wheat + 1, Count("wheat"));
            Assert.True(field.IsIdle());
        }

        [Fact]
        public void J21_CollectRent()
        {
            Launch.Play();
            var house = (EntityProducer)Town("house");
            // The flowers come from tab 2 and go 2.5 units along x and 0.5 along z from the house.
            var beside = house.ViewObjectWorldPosition + new Vector3(2.5f, 0, 0.5f);
            Launch.Buy("flowers", 2, beside);
            var flowers = Town("flowers");
            Assert.Equal(beside, flowers.ViewObjectWorldPosition);
            Launch.WaitClear(house.ViewObjectWorldPosition, house.ViewObject.transform);
            // Holding the press for 1.5 seconds shows the house's hint bubble with a +10% bonus,
            // and the flowers show a "bonus" bubble. Releasing the press removes the hint.
            Pointer.Press(GameCamera.instance.gameObject, Launch.Screen(house.ViewObjectWorldPosition));
            EngineLoop.Run(1.5f);
            var hint = Bubbles.GetBubbles<HouseHintBubble>(house.BubbleNode).Single();
            Assert.Equal("+10%", Launch.Part<UnityEngine.UI.Text>(hint, "textBonus").text);
            Assert.NotNull(Bubbles.Get(flowers.BubbleNode, "bonus"));
            Pointer.Release();
            EngineLoop.Run(1f);
            Assert.Empty(Bubbles.GetBubbles<HouseHintBubble>(house.BubbleNode));
            // After 60 seconds the rent is ready. Collecting it adds 22 coins and starts the house
            // working again.
            EngineLoop.Run(60f);
            Assert.True(house.IsReady());
            var coins = Count("coins");
            Launch.Tap(house);
            EngineLoop.Run(1f);
            Assert.Equal(coins + 22, Count("coins"));
            Assert.True(house.IsWorking());
        }

        [Fact]
        public void J29_UnlockTerritory()
        {
            Launch.Play();
            var east = AreaManager.instance[1];
            Assert.Single(Player.Current.Entities.GetEntities<EntityAreaAnimal>());
            var coins = Count("coins");
            var gems = Count("gems");
            Launch.TapGround(east.Center);
            var offer = Launch.Window<UIExtendBigAreaInterface>();
            Assert.True(offer.IsOpened);
            // The first price row shows the player's coins against the 100 required, for example
            // "350/100" when holding 350 coins.
            Assert.Equal(coins + "/100", Launch.Part<Text>(Launch.Part<GUIList>(offer, "itemsList")[0], "countText").text);
            // Paying takes 100 coins but does not unlock the area yet. The area animal is removed
            // and four border fences surround the area.
            Launch.Click(offer, "okButton");
            Assert.Equal(coins - 100, Count("coins"));
            Assert.False(east.Unlocked);
            Assert.Empty(Player.Current.Entities.GetEntities<EntityAreaAnimal>());
            Assert.Equal(4, east.AreaFence.GetComponentsInChildren<ZoneBorderFence>().Length);
            // A tap 20 units further along z from the centre opens the progress window, which
            // shows a speed-up button and a remaining time.
            Launch.TapGround(east.Center + new Vector3(0, 0, 20));
            var progress = Launch.Window<UIProgressInterface>();
            Assert.True(progress.IsOpened);
            Assert.True(Launch.Part<Button>(progress, "speedUpButton").gameObject.activeSelf);
            Assert.NotEmpty(Launch.Part<Text>(progress, "timeText").text);
            // After 31 seconds the work is done: the window closes and the fence is destroyed.
            EngineLoop.Run(31f);
            Assert.False(progress.IsOpened);
            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // not, because it checks the plain reference.
            Assert.True(east.AreaFence == null);
            // The next tap there completes the unlock. It grants 5 gems, adds the area to
            // AreasUnlocked and leaves no mower entity.
            Launch.TapGround(east.Center + new Vector3(0, 0, 20));
            Assert.True(east.Unlocked);
            Assert.Equal(gems + 5, Count("gems"));
            Assert.Contains(east, AreaManager.instance.AreasUnlocked);
            Assert.Empty(Player.Current.Entities.GetEntities<EntityMower>());
        }

        [Fact]
        public void AnAreaUnlockIsSpedUpWithGems()
        {
            Launch.Play();
            var east = AreaManager.instance[1];
            Launch.TapGround(east.Center);
            Launch.Click(Launch.Window<UIExtendBigAreaInterface>(), "okButton");
            Launch.TapGround(east.Center + new Vector3(0, 0, 20));
            var gems = Count("gems");
            // The speed-up price is computed from the same finish time before clicking. With G
            // gems, speeding up leaves G - price, and the unlock tap afterwards adds 5, giving G -
            // price + 5.
            var price = GamePricing.SpeedUpPrice(east.UnlockFinishTime);
            Launch.Click(Launch.Window<UIProgressInterface>(), "speedUpButton");
            Assert.Equal(gems - price, Count("gems"));
            Assert.False(Launch.Window<UIProgressInterface>().IsOpened);
            Launch.TapGround(east.Center + new Vector3(0, 0, 20));
            Assert.True(east.Unlocked);
            Assert.Equal(gems - price + 5, Count("gems"));
        }
    
        [Fact]
        public void J23_UpgradeProducers()
        {
            Launch.Play();
            var academy = Town("academy");
            var bakery = (EntityProducer)Town("bakery");
            // The academy shows an "upg" bubble while an upgrade is available. Clicking its button
            // and waiting two frames opens the academy list with a single row.
            var upg = Bubbles.Get(academy.BubbleNode, "upg");
            Assert.NotNull(upg);
            Pointer.Click(upg.GetComponentInChildren<BubbleButton>().gameObject);
            EngineLoop.RunFrames(2);
            var row = Launch.Window<UIAcademyInterface>().GetComponentsInChildren<UIAcademyInterfaceItem>().Single();
            Assert.Equal("50", Launch.Part<UnityEngine.UI.Text>(row.UpdatePrice.GetComponentInChildren<ItemPrefab>(), "countText").text);
            // The row's upgrade costs 50 coins. The upgrade window offers one time option of -20%,
            // which is confirmed through the first button of the dialog.
            Launch.Click(row, "UpdateButton");
            var upgrade = Launch.Window<UIUpgradeInterface>();
            Assert.True(upgrade.IsOpened);
            var time = upgrade.GetComponentsInChildren<UIUpgradeInterfaceButton>().Single();
            Assert.Equal("-20%", time.Text.text);
            var coins = Count("coins");
            Launch.Click(time, "UpdateButton");
            Launch.Click(Launch.Window<UIDialog>().GetComponentsInChildren<UIDialogButton>()[0], "Button");
            Assert.Equal(coins - 50, Count("coins"));
            // A -20% time upgrade leaves a factor of 0.8, compared to three decimal places.
            Assert.Equal(0.8f, bakery.jobs.Settings.GetUpgradeKoef(ComponentJobQueue.UpgradeType.Time), 3);
            // Two seconds later the window is still open and shows level 2, and the academy's
            // bubble is gone.
            EngineLoop.Run(2f);
            Assert.True(upgrade.IsOpened);
            Assert.Equal("2", upgrade.UpdateLevel.text);
            Assert.Null(Bubbles.Get(academy.BubbleNode, "upg"));
            Launch.Tap(bakery);
            // A bread job started after the upgrade has a length of 24.
            Launch.Drag(Launch.Card(Launch.Window<UIFactory>(), ItemDatabase.instance.GetByName("bread").id), bakery);
            Assert.Equal(24, bakery.jobs.GetCurrentJob().Length);
        }

        [Fact]
        public void J26_SelectAndMoveObjects()
        {
            Launch.Play();
            var bakery = Town("bakery");
            var mo = bakery.GetViewComponent<MapObject>();
            var grid = AstarPath.active.astarData.gridGraph;
            // The bakery's MapObject is registered on the grid node beneath it.
            Assert.Same(mo, grid.GetNearest(bakery.ViewObjectWorldPosition).node.mapObject);
            var from = bakery.ViewObjectWorldPosition;
            var camera = GameCamera.instance;
            Launch.WaitClear(from, mo.transform);
            // A 1.5-second hold picks the bakery up, and moving the pointer drags it to (10.5, 0,
            // 10.5). Tapping the ground at (0, 0, 12) after the release confirms the move.
            Pointer.Press(camera.gameObject, camera.camera.WorldToScreenPoint(from));
            EngineLoop.Run(1.5f);
            Pointer.Move(camera.camera.WorldToScreenPoint(new Vector3(10.5f, 0, 10.5f)));
            Pointer.Release();
            Launch.TapGround(new Vector3(0, 0, 12));
            Assert.Equal(new Vector3(10.5f, 0, 10.5f), bakery.ViewObjectWorldPosition);
            // The grid registration follows the building: the new node holds the MapObject and the
            // old one holds none.
            Assert.Same(mo, grid.GetNearest(new Vector3(10.5f, 0, 10.5f)).node.mapObject);
            Assert.Null(grid.GetNearest(from).node.mapObject);
        }
    
        /// <summary>The player opens the shop from the HUD, picks a tab, drags a card onto the map at a point and taps the grass to confirm.</summary>
        static void Buy(int tab, string entity, Vector3 at)
        {
            // The tab comes first here but second in Launch.Buy. The ground tap at (0, 0, 12)
            // confirms the placement, and one simulated second lets it settle.
            Launch.Buy(entity, tab, at);
            Launch.TapGround(new Vector3(0, 0, 12));
            EngineLoop.Run(1f);
        }

        [Fact]
        public void J27_BuildRoads()
        {
            Launch.Play();
            var coins = Count("coins");
            Buy(3, "Highway", new Vector3(3.5f, 0, 9.5f));
            var road = TheRoad.Instance;
            // A highway bought from tab 3 opens the road edit window at once.
            var edit = Launch.Window<UIRoadEditInterface>();
            Assert.True(edit.IsOpened);
            var flag = road.Flags[1].transform.position;
            var camera = GameCamera.instance.camera;
            Pointer.Press(GameCamera.instance.gameObject, camera.WorldToScreenPoint(flag));
            // The second flag is pressed and moved in six steps to x offsets of -0.1, -1.1 and so
            // on down to -5.1, dragging it about five units toward -x.
            for (int i = 0; i < 6; i++) Pointer.Move(camera.WorldToScreenPoint(flag + Vector3.right * (-0.1f - i)));
            Pointer.Release();
            // The drawn road is priced at 15 coins, which are charged on confirm. Confirming also
            // closes the window, hides every flag and clears the unconfirmed points.
            Assert.Equal("15", Launch.Part<Text>(edit, "PaymentText").text);
            Launch.Click(edit, "ConfirmButton");
            Assert.Equal(coins - 15, Count("coins"));
            Assert.False(edit.IsOpened);
            Assert.All(road.Flags, f => Assert.False(f.gameObject.activeSelf));
            Assert.Empty(road.UnconfirmedPoints);
            // Reads the road points at x = -3, 0 and 3 on z = 9. Each point's node tags are joined
            // with commas and the three points with spaces, so nine tags are expected per point.
            Assert.Equal("2,2,2,2,1,2,2,1,2 2,1,2,2,1,2,2,1,2 2,1,2,2,1,2,2,2,2", string.Join(" ", new[] { -3, 0, 3 }.Select(x => string.Join(",", road.Points[RoadBase.PointAddress(new Vector2(x, 9))].GetPointNodes().Select(n => n.Tag)))));
        }

        [Fact]
        public void APathTagsItsCellAndATappedPieceGoesAfterAConfirm()
        {
            Launch.Play();
            var coins = Count("coins");
            Buy(3, "Path", new Vector3(6.5f, 0, 11.5f));
            Launch.Click(Launch.Window<UIRoadEditInterface>(), "ConfirmButton");
            // A path piece costs 5 coins once confirmed and tags its grid node with 3.
            Assert.Equal(coins - 5, Count("coins"));
            var node = AstarPath.active.astarData.gridGraph.GetNearest(new Vector3(6.5f, 0, 11.5f)).node;
            Assert.Equal(3u, node.Tag);
            // Tapping the piece shows the path's delete button. Its first bubble asks for
            // confirmation, and two frames after confirming, the points are gone and the node's
            // tag is back to 0.
            Launch.TapGround(new Vector3(6.5f, 0, 11.5f));
            var delete = Mimenia.SDK.Road.Path.Instance.DeleteButton;
            Assert.True(delete.gameObject.activeSelf);
            Pointer.Click(delete.bubbles[0].gameObject);
            Launch.Click(Launch.Window<UIConfirmAction>(), "ConfirmButton");
            EngineLoop.RunFrames(2);
            Assert.Empty(Mimenia.SDK.Road.Path.Instance.Points);
            Assert.Equal(0u, node.Tag);
            // Deleting gives no refund, so the balance stays 5 below the start.
            Assert.Equal(coins - 5, Count("coins"));
        }
    
        [Fact]
        public void J28_FenceAHouse()
        {
            Launch.Play();
            var house = Town("house");
            var coins = Count("coins");
            // A wooden fence from tab 4, dropped on the house, builds 24 tiles around it for 20
            // coins.
            Buy(4, "fence_wood", house.ViewObjectWorldPosition);
            var fences = HouseFenceBuilder.Instance;
            var tiles = fences.GetComponentsInChildren<FenceView>();
            Assert.Equal(24, tiles.Length);
            Assert.Equal(coins - 20, Count("coins"));
            // The gate is the single tile whose sprite is the Door sprite. It sits at (-0.5, 0,
            // -2.5) from the house.
            var gate = tiles.Single(t => t.GetComponent<SpriteRenderer>().sprite == Launch.Part<Sprite>(t, "Door"));
            Assert.Equal(house.ViewObjectWorldPosition + new Vector3(-0.5f, 0, -2.5f), (Vector3)gate.Tile.Node.position);
            // With the fence in place, the rent collected after 60 seconds is 21 coins.
            EngineLoop.Run(60f);
            coins = Count("coins");
            Launch.Tap(house);
            EngineLoop.Run(1f);
            Assert.Equal(coins + 21, Count("coins"));
            Player.Current.Save(true);
            // Saving first writes the fence data, so "fence" holds one entry pairing the fence's
            // entity id with the house's ID.
            Assert.Equal("{\"fence\":[{\"eId\":" + EntityDatabase.instance["fence_wood"].id + ",\"houseID\":" + house.ID + "}]}", PlayerData.Get<JsonObject>("fence").ToJson());
            // Tapping any tile facing UP other than the gate selects the fence. Deleting it
            // through the bubble and the confirmation removes the whole fence, its tiles and its
            // coin bonus.
            var tile = tiles.First(t => t.Tile.Direction == Pathfinding.Direction.UP && t != gate).transform;
            Launch.WaitClear(tile.position, tile);
            Launch.Tap(tile.position);
            Pointer.Click(fences.DeleteButton.bubbles[0].gameObject);
            Launch.Click(Launch.Window<UIConfirmAction>(), "ConfirmButton");
            Assert.False(fences.FenceExists(house.ID));
            Assert.Equal(0f, fences.GetCoinBonus(house.ID));
            Assert.Empty(fences.GetComponentsInChildren<FenceView>());
        }
    
        [Fact]
        public void J22_RepairBuildings()
        {
            Launch.Play();
            var mill = (EntityRepairable)Town("mill");
            // A hammer is added first so the repair does not depend on the starting stock, and the
            // count is read after adding it.
            Player.Current.Items.AddItem(ItemDatabase.instance.GetByName("hammer").id, 1, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
            var hammers = Count("hammer");
            Assert.False(mill.IsRepaired);
            Launch.Tap(mill);
            // Confirming the need-item window uses one hammer and starts the repair under a tent.
            Launch.Click(Launch.Window<UIDefaultNeedItem>(), "okButton");
            Assert.Equal(hammers - 1, Count("hammer"));
            Assert.True(mill.IsRepairing);
            Assert.NotNull(mill.ViewObject.GetComponent<TentGenerator>());
            // After 16 seconds the mill is repaired. Tapping it and waiting 6 seconds grants 10
            // experience and removes the tent.
            EngineLoop.Run(16f);
            Assert.True(mill.IsRepaired);
            var exp = Count("exp");
            Launch.Tap(mill);
            EngineLoop.Run(6f);
            Assert.Equal(exp + 10, Count("exp"));
            Assert.Null(mill.ViewObject.GetComponent<TentGenerator>());

            var puppy = (EntityPet)Town("puppy");
            // Taming the puppy costs the one bread given here. After 11 seconds, tapping it grants
            // 5 experience and marks it repaired.
            Player.Current.Items.AddItem(ItemDatabase.instance.GetByName("bread").id, 1, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
            var bread = Count("bread");
            Launch.Tap(puppy);
            var tame = Launch.Window<UITamePets>();
            Assert.True(tame.IsOpened);
            Launch.Click(tame, "okButton");
            Assert.Equal(bread - 1, Count("bread"));
            Assert.True(puppy.IsRepairing);
            EngineLoop.Run(11f);
            exp = Count("exp");
            Launch.Tap(puppy);
            EngineLoop.Run(6f);
            Assert.Equal(exp + 5, Count("exp"));
            Assert.True(puppy.IsRepaired);
        }
    }
}
