/*
 * Drives the mine minigame through its UI and checks the model behind it. Open starts a run,
 * grants three pickaxes, taps the mine entity and returns the opened window. Each test then clicks
 * or drags onto the UIMineTile whose Target is a chosen model tile, steps the engine loop, and
 * compares tile state, inventory counts and window widgets. The first test digs a tile open,
 * checks that the serialized tiles survive a return to the mine, and collects the revealed ore.
 * The second drops bombs until the mine descends one level.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class Mine
    {
        /// <summary>
        /// Resolves an item name to its database id, so inventory counts can be compared by name.
        /// </summary>
        static int Id(string item)
        {
            return ItemDatabase.instance.GetByName(item).id;
        }

        /// <summary>A new run; the player taps the mine and the mine window opens.</summary>
        static UIMine Open(out EntityMine mine)
        {
            Launch.Play();
            mine = (EntityMine)Player.Current.Entities.GetEntity("mine");
            // Each pickaxe pays for one click, so three are available before any digging.
            Player.Current.Items.AddItem(Id("pickaxe"), 3, null, StatisticTag.NONE);
            Launch.Tap(mine);
            var window = Launch.Window<UIMine>();
            Assert.True(window.IsOpened);
            // Target must be the very entity that was tapped, not merely another mine.
            Assert.Same(mine, window.Target);
            EngineLoop.Run(1f);
            return window;
        }

        static UIMineTile Tile(UIMine window, EntityMine.Tile tile)
        {
            // Maps a model tile to its view by reference; First throws if no child view targets
            // that tile.
            return window.GetComponentsInChildren<UIMineTile>().First(t => t.Target == tile);
        }

        [Fact]
        public void J47_Mine()
        {
            var window = Open(out var mine);
            // Tiles is jagged: seven rows, with one view per tile, which gives the 49 views below.
            Assert.Equal(7, mine.Tiles.Length);
            Assert.Equal(7 * 7, window.GetComponentsInChildren<UIMineTile>().Length);
            // Forcing the first ore type onto a visible, diggable, still-solid tile in row 0 makes
            // the dig below reveal an ore.
            var target = mine.Tiles[0].First(t => t.IsVisible && t.IsDestructable && !t.Transparent);
            target.Ore = mine.Settings.OreTypes[0];
            var hp = target.HP;
            var pickaxes = Player.Current.Items.ItemCount(Id("pickaxe"));
            Pointer.Click(Tile(window, target).gameObject);
            EngineLoop.Run(1f);
            // One click costs exactly one HP and one pickaxe.
            Assert.Equal(hp - 1, target.HP);
            Assert.Equal(pickaxes - 1, Player.Current.Items.ItemCount(Id("pickaxe")));
            while (!target.Transparent)
            {
                Pointer.Click(Tile(window, target).gameObject);
                EngineLoop.Run(1f);
            }
            Assert.True(target.Transparent);
            // A dug-through tile's view hides its block image.
            Assert.False(Tile(window, target).Block.enabled);
            // Single requires exactly one ore in the mine, and the window must show it.
            Assert.NotNull(window.OreFind(mine.Ores.Single()));
            // Snapshots every tile's serialized form row by row, so it can be compared after
            // Launch.Return reloads the entity.
            var saved = mine.Tiles.SelectMany(l => l).Select(t => t.Serialize().ToString()).ToArray();
            Launch.Return();
            // Re-read from the entity registry so the comparison checks the state that exists
            // after the return.
            mine = (EntityMine)Player.Current.Entities.GetEntity("mine");
            Assert.Equal(saved, mine.Tiles.SelectMany(l => l).Select(t => t.Serialize().ToString()).ToArray());
            Launch.Tap(mine);
            window = GUIManager.Instance.GetWindow<UIMine>();
            Assert.True(window.IsOpened);
            var ore = mine.Ores.Single();
            Assert.NotNull(window.OreFind(ore));
            var coal = Player.Current.Items.ItemCount(Id("coal"));
            var exp = Player.Current.Items.ItemCount(ItemDatabase.instance.expId);
            // The ore's tile is located through its X and YLocal, the same coordinates mine.Get
            // takes.
            Pointer.Click(Tile(window, mine.Get(ore.X, ore.YLocal)).gameObject);
            EngineLoop.Run(2f);
            // Collecting the ore yields one coal and two experience, and removes the ore from the
            // mine.
            Assert.Equal(coal + 1, Player.Current.Items.ItemCount(Id("coal")));
            Assert.Equal(exp + 2, Player.Current.Items.ItemCount(ItemDatabase.instance.expId));
            Assert.Empty(mine.Ores);
            // Any exception the engine loop logged with Mine in its stack trace fails the test.
            Assert.DoesNotContain(EngineLoop.Exceptions, e => e.StackTrace.Contains("Mine"));
        }

        [Fact]
        public void Mine_BombDraggedOnGridBreaksBoxAndDescends()
        {
            var window = Open(out var mine);
            // AddItem must report success, so the count read next includes the ten bombs.
            Assert.True(Player.Current.Items.AddItem(Id("bomb"), 10, null, StatisticTag.NONE));
            var bombs = Player.Current.Items.ItemCount(Id("bomb"));
            var bomb = window.GetComponentsInChildren<UIMineTool>().Single(t => t.Tool.Name == "bomb");
            var depth = mine.Depth;
            // At most ten drags; the loop stops as soon as the depth changes.
            for (int i = 0; i < 10 && mine.Depth == depth; i++)
            {
                // Targets the visible tile with a block that has the largest Y; among ties, Last
                // picks the last one in row order.
                var target = mine.Tiles.SelectMany(l => l).Where(t => t.IsVisible && mine.GotBlock(t)).OrderBy(t => t.Y).Last();
                // The blast area is computed before the drop, so it can be checked afterwards.
                var box = bomb.Tool.Logic.GetTargets(mine, target.X, target.YLocal);
                Pointer.Drag(bomb.gameObject, Vector2.zero, Vector2.one, Tile(window, target).gameObject);
                // Every tile in the blast area ends up open, unless it could not be destroyed.
                Assert.All(box, t => Assert.True(t.Transparent || !t.IsDestructable));
                // The tool's counter shows the bombs left; with 10 bombs at the start, the first
                // drag (i = 0) leaves "9".
                Assert.Equal((bombs - i - 1).ToString(), bomb.Count.text);
                // Steps at least 30 frames and at most 300, ending early once the window accepts
                // input again.
                for (int f = 0; f < 300 && (f < 30 || !window.IsInteractable); f++) EngineLoop.Frame();
            }
            Assert.Equal(depth + 1, mine.Depth);
            Assert.Equal(mine.Depth.ToString(), window.DepthCounter.text);
            // After the descent the grid is rebuilt with the same 49 tile views.
            Assert.Equal(7 * 7, window.GetComponentsInChildren<UIMineTile>().Length);
        }
    }
}
