// The mine: its entity with the dig grid's settings (blocks, ores, tools), standing whole (its repair asks for nothing), so its tap opens the mine window; the tools' and ores' items, and the mine window's templates.
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public sealed partial class GameData
    {
        partial void AddMine()
        {
            // Good returns the items, so the tools and ores below can store their ids.
            var pickaxe = Good("pickaxe", ItemCategory.Tool, 10, 0, 1);
            var bomb = Good("bomb", ItemCategory.Tool, 30, 0, 1);
            var coal = Good("coal", ItemCategory.Resource, 5, 2, 1);
            var gold = Good("gold", ItemCategory.Resource, 50, 10, 1);
            var entry = Entity(Entities, "mine", EntityCategory.Administration, typeof(MapObject), typeof(EntityMineSettings));
            entry.IndividualBehaviour = typeof(EntityMine);
            entry.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(entry).Size = new Vector3(2, 1, 2);
            entry.prefab.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
            Recipe(entry, Items.exp, 0, 0);
            ((ComponentMapObject)Entities.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Administration, Window = typeof(UIMine) });
            var settings = entry.prefab.GetComponent<EntityMineSettings>();
            // Rock has HP -1 and an ore chance multiplier of 0, so ore is never placed in rock.
            settings.TileTypes = new[]
            {
                new EntityMineSettings.BlockType { id = 0, Name = "dirt", Weight = 3, HP = 2 },
                new EntityMineSettings.BlockType { id = 1, Name = "sand", Weight = 2, HP = 1 },
                new EntityMineSettings.BlockType { id = 2, Name = "rock", Weight = 0.5f, HP = -1, OreChanceMultiplier = 0 },
            };
            settings.OreChance = 0.2f;
            // Ore ids 0 and 1 match the array positions; coal has three times gold's weight.
            settings.OreTypes = new[] { Ore(0, "coal", coal, 3), Ore(1, "gold", gold, 1) };
            // The pickaxe hits one block for 1 damage and needs a block; the bomb hits a box area
            // for 2 damage and can be placed anywhere.
            settings.Tools = new[] { Tool("pickaxe", pickaxe, typeof(EntityMineSettings.ToolLogicSingle), 1, EntityMineSettings.Tool.PlacementType.AtBlocks), Tool("bomb", bomb, typeof(EntityMineSettings.ToolLogicBox), 2, EntityMineSettings.Tool.PlacementType.Anywhere) };
            Place(entry, new Vector3(-12, 0, 4));
        }

        static EntityMineSettings.OreType Ore(int id, string name, ItemData item, float weight)
        {
            // DataID ties the ore to its item's id; the prefab is the template named "ore coal" or
            // "ore gold".
            return new EntityMineSettings.OreType { id = id, Name = name, Weight = weight, DataID = item.id, Prefab = Template<UIMineItem>("ore " + name) };
        }

        static EntityMineSettings.Tool Tool(string name, ItemData item, System.Type logic, int damage, EntityMineSettings.Tool.PlacementType placement)
        {
            var tool = new EntityMineSettings.Tool { Name = name, Item = item.id, Damage = damage, Placement = placement, ToolPrefab = Template<UIMineToolAnimation>("strike " + name) };
            tool.ToolPrefab.Duration = 0.2f;
            // The logic is stored by reflection as a TypeSerialized built from the given
            // System.Type.
            Set(tool, "logic", (TypeSerialized)logic);
            return tool;
        }

        /// <summary>The mine window's tile template with its four sides, and its tool list's element template.</summary>
        public static void SetupMine(GUIManager gui)
        {
            var mine = gui.GetWindow<UIMine>();
            var tile = mine.TilePrefab;
            // Fills every slot of the template's Sides array, whose length comes from the tile
            // template.
            for (int i = 0; i < tile.Sides.Length; i++) tile.Sides[i] = Prefabs.Make<Image>("side " + i, tile.transform);
            // Gives the tool list its element template.
            Windows.Template<UIMineTool>(mine.Tools);
        }
    }
}
