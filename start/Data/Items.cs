// The economy's data: goods, seeds and tools with their prices, the storage rules, the speed-up and drop tables, and the Player prefab's parts as the editor leaves them.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;

namespace Start
{
    public sealed partial class GameData
    {
        /// <summary>
        /// Sets the base prices of the three built-in currencies, then adds "goods" as the
        /// secondary currency and registers the category rules and the starting goods.
        /// </summary>
        partial void AddItems()
        {
            var items = Items;
            items.bankCurrency.SourceBasicPrice = 100;
            items.basicCurrency.SourceBasicPrice = 1;
            items.casinoCurrency.SourceBasicPrice = 100;
            items.secondaryCurrency = Item(items, "goods", ItemCategory.Currency);
            // Runs after "goods" is created on the line above, so the new currency is also
            // weightless.
            foreach (ItemData currency in items.getByCategory(ItemCategory.Currency)) currency.Weightless = true;
            // Tools are never craft products and finished products are never craft components;
            // resources and seeds are both.
            foreach (var c in new[] { ItemCategory.Resource, ItemCategory.Product, ItemCategory.Seed, ItemCategory.Tool })
                items.categorySettings.Add(new ItemDatabase.CategorySettings { category = c, craftProduct = c != ItemCategory.Tool, craftComponent = c != ItemCategory.Product });
            // The numbers are price, experience on use and level: bread sells for 20, gives 5
            // experience and needs level 2.
            Good("wheat", ItemCategory.Seed, 2, 1, 1);
            Good("milk", ItemCategory.Resource, 5, 2, 1);
            Good("bread", ItemCategory.Product, 20, 5, 2);
            Good("hammer", ItemCategory.Tool, 30, 0, 1);
            Good("nail", ItemCategory.Tool, 30, 0, 1);
            Good("mushroom", ItemCategory.Resource, 5, 1, 1);
            Good("berries", ItemCategory.Resource, 5, 1, 1);
        }

        /// <summary>
        /// Creates the item in the shared item database, sets its price, experience and level, and
        /// returns it so AddMine and AddProfile can keep a reference.
        /// </summary>
        ItemData Good(string name, ItemCategory category, int price, float exp, int level)
        {
            var item = Item(Items, name, category);
            item.SourceBasicPrice = price;
            item.SourceExpOnUse = exp;
            item.Level = level;
            return item;
        }

        /// <summary>The Player prefab as the editor leaves it: one active child per part the Player adds (named by its NameFull), its fields filled, with the economy's settings (the room for people comes from the town's administration only).</summary>
        public void SetupPlayer(Player player)
        {
            // Clears any earlier parts, inactive ones included, so running this again does not
            // leave two children of the same part.
            foreach (var part in player.GetComponentsInChildren<PlayerStored>(true)) Object.DestroyImmediate(part.gameObject);
            // The part types are every field type of Player that derives from PlayerStored, plus
            // every non-optional PlayerStored type in that assembly; Union drops the duplicates,
            // so each type gets one child.
            var parts = typeof(Player).GetFields().Select(f => f.FieldType).Where(t => typeof(PlayerStored).IsAssignableFrom(t))
                .Union(typeof(PlayerStored).Assembly.GetTypes().Where(t => typeof(PlayerStored).IsAssignableFrom(t) && !t.IsDefined(typeof(PlayerStoredOptionalAttribute), true)));
            // Each concrete part type must expose a public static NameFull, found on the type or a
            // base class, because it names the child.
            foreach (var t in parts.Where(t => !t.IsAbstract))
                Prefabs.Make(t, (string)t.GetField("NameFull", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null), player.transform, true);
            var storage = player.GetComponentInChildren<PlayerItems>(true);
            // The player starts with 500 of the basic currency, 20 of the bank currency and 5
            // wheat; wheat must already exist, so AddItems has to run first.
            Set(storage, "itemsDefault", new List<Item> { new Item(Items.basicCurrency, 500), new Item(Items.bankCurrency, 20), new Item(Items.GetByName("wheat"), 5) });
            player.GetComponentInChildren<Population>(true).LimitStart = 0;
            // The level-0 storage upgrade costs one hammer and one nail.
            storage.storageUpgradeItems.Add(new PlayerItems.UpgradeItemsLevel { Level = 0, UpgradeItems = new List<Item> { new Item(Items.GetByName("hammer"), 1), new Item(Items.GetByName("nail"), 1) } });
        }

        /// <summary>The scene's settings of the pricing and the bonus drops: tools from the bakery, mushrooms from the mushroom group (clicker group 1), berries from the bushes (group 2); the drop tables get their running weights as Unity's loader gives them, by OnAfterDeserialize.</summary>
        public Component SetupEconomy(Component c)
        {
            // Takes any component and fills it only if it is a GamePricing or a ToolsDropper; any
            // other component is returned unchanged.
            var pricing = c as GamePricing;
            if (pricing)
            {
                // Each row maps a value to a price in ascending order, e.g. 3600 costs 10.
                pricing.TimeToGems.AddRange(new[] { new GamePricing.ValuePrice { Value = 60, Price = 1 }, new GamePricing.ValuePrice { Value = 3600, Price = 10 }, new GamePricing.ValuePrice { Value = 86400, Price = 50 } });
                pricing.CoinToGems.AddRange(new[] { new GamePricing.ValuePrice { Value = 100, Price = 1 }, new GamePricing.ValuePrice { Value = 1000, Price = 5 }, new GamePricing.ValuePrice { Value = 10000, Price = 30 } });
                // One slot per enum value; the slots are left empty, and the mass-discount array
                // takes the length of the category array.
                pricing.CategoryFormula = new Expression[System.Enum.GetValues(typeof(EntityCategory)).Length];
                pricing.QuestFormula = new Expression[System.Enum.GetValues(typeof(QuestType)).Length];
                pricing.CategoryMassDiscount = new Expression[pricing.CategoryFormula.Length];
                // Turns on hints for the item cards in the need-resources window's list.
                var card = Windows.Template<ClickableItemPrefab>(typeof(UINeedItem).GetField("itemsList", AnyField).GetValue(Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UINeedResourcesInterface>()));
                typeof(ClickableItemPrefab).GetField("showHint", AnyField).SetValue(card, true);
            }
            var dropper = c as ToolsDropper;
            if (dropper)
            {
                var factory = (DropSettings)dropper.GetType().GetField("FactoryDrops", AnyField).GetValue(dropper);
                // By default each drop is one hammer or one nail.
                factory.DropChanceDefault.Items = new[] { Items.GetByName("hammer"), Items.GetByName("nail") }.Select(i => new DropSetting.ItemDropSetting { Item = new Item(i, 1) }).ToArray();
                factory.DropChance.Add(new DropSetting("bakery"));
                var clickers = (DropSettings)Windows.Get(dropper, "ClickerDrops");
                // UseDefaults is false, so clicker group 1 drops only mushrooms, never the default
                // tools.
                clickers.DropChance.Add(new DropSetting("1") { UseDefaults = false, Items = new[] { new DropSetting.ItemDropSetting { Item = new Item(Items.GetByName("mushroom"), 1) } } });
                clickers.DropChance.Add(new DropSetting("2") { UseDefaults = false, Items = new[] { new DropSetting.ItemDropSetting { Item = new Item(Items.GetByName("berries"), 1) } } });
                // The lists were filled in code rather than loaded, so each DropSettings field is
                // rebuilt here as the loader would rebuild it.
                foreach (var field in typeof(ToolsDropper).GetFields(AnyField).Where(f => f.FieldType == typeof(DropSettings)))
                    ((DropSettings)field.GetValue(dropper)).OnAfterDeserialize();
            }
            // The same component comes back, filled or not.
            return c;
        }
    }
}
