// The warehouse's data: the storage building, storeable buildings, the storage window's tabs and list templates, and the HUD's "to storage" and "sell" drop buttons.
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
        partial void AddWarehouse()
        {
            foreach (var name in new[] { "house", "bakery", "flowers", "town_hall" })
                Settings<ComponentMapObject, ComponentMapObjectSettings>(Entities[name]).Storeable = true;
            // The warehouse: the one building of its category (None: the HUD offers it neither to storage nor for sale); a tap opens the storage window.
            var storage = Building("Storage", EntityCategory.None, 3, Items.basicCurrency, 0, 0);
            storage.shopPacks = new EntityBuildData[0];
            ((ComponentMapObject)Entities.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.None, Window = typeof(UINewStorage) });
            Place(storage, new Vector3(-4, 0, 14));
        }

        /// <summary>The storage window's tabs (goods, buildings) with its tab and card templates; the shop-side storage window's categories (houses, buildings, goods), tabs, building cards and shop toggle; and the HUD's drop buttons under the house button panel.</summary>
        public static void SetupWarehouse(GUIManager gui, UIMainInterface main)
        {
            var storage = gui.GetWindow<UINewStorage>();
            var icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            Set(storage, "Categories", new[]
            {
                new StorageCategories { name = "goods", icon = icon, EntityCategory = new EntityCategory[0], ItemCategory = new[] { ItemCategory.Resource, ItemCategory.Product, ItemCategory.Seed, ItemCategory.Tool } },
                new StorageCategories { name = "buildings", icon = icon, EntityCategory = new[] { EntityCategory.House, EntityCategory.Factory, EntityCategory.Decoration }, ItemCategory = new ItemCategory[0] },
            });
            Windows.Template<StorageItem>(typeof(UINewStorage).GetField("items", AnyField).GetValue(storage));
            Windows.Template<TabItem>(typeof(UINewStorage).GetField("tabs", AnyField).GetValue(storage));
            var shelf = gui.GetWindow<UIStorage>();
            Set(shelf, "Categories", new[]
            {
                new StorageCategories { name = "houses", icon = icon, EntityCategory = new[] { EntityCategory.House }, ItemCategory = new ItemCategory[0] },
                new StorageCategories { name = "buildings", icon = icon, EntityCategory = new[] { EntityCategory.Factory, EntityCategory.Decoration }, ItemCategory = new ItemCategory[0] },
                new StorageCategories { name = "goods", icon = icon, EntityCategory = new EntityCategory[0], ItemCategory = new[] { ItemCategory.Resource, ItemCategory.Product, ItemCategory.Seed } },
            });
            Windows.Template<TabItem>(Windows.Get(shelf, "tabs"));
            Windows.Cards((PooledScrollPanel)Windows.Get(shelf, "items"));
            var toggle = ((Button)Windows.Get(shelf, "shopButton")).gameObject.AddComponent<ImageToggle>();
            Prefabs.Fill(toggle, toggle.transform);
            var panel = ((GameObject)typeof(UIMainInterface).GetField("houseButtonPanel", AnyField).GetValue(main)).transform;
            Prefabs.Make<InStorageHousesButton>("toStorageButton", panel).gameObject.AddComponent<Image>();
            Prefabs.Make<SaleHousesButton>("sellButton", panel).gameObject.AddComponent<Image>();
        }
    }
}
