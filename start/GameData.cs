// The game's data as Unity's asset files would hold it: the databases that DataManager publishes, in their plainest working form.
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Start
{
    public sealed partial class GameData
    {
        /// <summary>
        /// Make creates all five databases, and the Add* parts fill them. Assign then passes them
        /// to the scene's DataManager.
        /// </summary>
        public ItemDatabase Items;
        public EntityDatabase Entities;
        public TaskDatabase Tasks;
        public UnitDatabase Units;
        public QuestDatabase Quests;

        public static GameData Make()
        {
            // Each database is a new ScriptableObject instance with no entries.
            var data = new GameData
            {
                Items = ScriptableObject.CreateInstance<ItemDatabase>(),
                Entities = ScriptableObject.CreateInstance<EntityDatabase>(),
                Tasks = ScriptableObject.CreateInstance<TaskDatabase>(),
                Units = ScriptableObject.CreateInstance<UnitDatabase>(),
                Quests = ScriptableObject.CreateInstance<QuestDatabase>(),
            };
            // Currencies come first, so Item gives them ids in order: coins 0, gems 1, exp 2,
            // letter 3, heart 4, chips 5.
            var items = data.Items;
            items.basicCurrency = Item(items, "coins", ItemCategory.Currency);
            items.bankCurrency = Item(items, "gems", ItemCategory.Currency);
            items.exp = Item(items, "exp", ItemCategory.Currency);
            items.letter = Item(items, "letter", ItemCategory.Currency);
            items.heart = Item(items, "heart", ItemCategory.Currency);
            items.casinoCurrency = Item(items, "chips", ItemCategory.Currency);
            // Order matters: later parts read earlier entries. AddWarehouse looks up "house" and
            // others by name, and AddVisitors uses basicCurrency, Cow and the first task, so
            // AddVisitors runs last.
            data.AddItems();
            data.AddEntities();
            data.AddVehicles();
            data.AddQuests();
            data.AddServices();
            data.AddProfile();
            data.AddWarehouse();
            data.AddMine();
            data.AddFestival();
            data.AddTransport();
            data.AddVisitors();
            return data;
        }

        // Each part of the game adds its own entries (start/Data/*.cs).
        partial void AddItems();
        /// <summary>
        /// A partial method that no file implements does nothing when called.
        /// </summary>
        partial void AddEntities();
        partial void AddVehicles();
        partial void AddQuests();
        partial void AddServices();
        partial void AddProfile();
        partial void AddWarehouse();
        partial void AddMine();
        partial void AddFestival();
        partial void AddTransport();
        partial void AddVisitors();

        /// <summary>
        /// The id is the entry count before adding, so an item's id equals its index in db.entries.
        /// This holds as long as entries are added only here.
        /// </summary>
        public static ItemData Item(ItemDatabase db, string name, ItemCategory category)
        {
            var item = ScriptableObject.CreateInstance<ItemData>();
            item.name = name;
            item.id = db.entries.Count;
            item.Owner = db;
            item.Category = category;
            // Each item gets its own 4 by 4 placeholder icon.
            item.icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            db.entries.Add(item);
            return item;
        }

        /// <summary>Hands the databases to the scene's DataManager, as its serialized fields would.</summary>
        public void Assign(DataManager manager)
        {
            // Set writes private fields by name, as the serialized values would arrive.
            Set(manager, "_items", Items);
            Set(manager, "_entities", Entities);
            Set(manager, "_tasks", Tasks);
            Set(manager, "_units", Units);
            Set(manager, "_quests", Quests);
            // Ten levels needing 100 × (i + 1) experience: 100 for the first, 1000 for the tenth.
            var levels = manager.gameObject.AddComponent<PlayerExperience>();
            levels.levels = new SingleLevedData[10];
            for (int i = 0; i < levels.levels.Length; i++) levels.levels[i] = new SingleLevedData { experience = 100 * (i + 1) };
            Set(manager, "_levelData", levels);
        }

        /// <summary>
        /// Thin wrapper so the partial parts can write private fields through Windows.Set.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            Windows.Set(target, field, value);
        }
    }
}
