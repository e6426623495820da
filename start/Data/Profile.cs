// The profile's scene parts as the scene holds them: the version-control packs that migrate old saves, the dialog's item template, the level rewards and a level-2 building; the items' icons.
using System.Collections.Generic;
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
        public static readonly GameVersion MigrateTo = new GameVersion(1, 0);

        partial void AddProfile()
        {
            var dairy = Building("dairy", EntityCategory.Factory, 3, Items.basicCurrency, 300, 20);
            dairy.shopPacks[0].level = 2;
            Recipe(dairy, Good("cheese", ItemCategory.Product, 40, 8, 2), 1, 60, new Item(Items.GetByName("milk"), 2)).Level = 2;
            foreach (var item in Items.entries.Where(i => i.icon == null)) item.icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        }

        /// <summary>Adds the migration reactors; called once the scene's roots exist.</summary>
        public static void SetupProfile(GameData data)
        {
            var levels = PlayerExperience.instance.levels;
            for (int i = 0; i < levels.Length; i++) levels[i].reward = new List<Item> { new Item(data.Items.basicCurrency, 50 * (i + 1)), new Item(data.Items.bankCurrency, 1 + i / 3) };
            Prefabs.Make<VCGiveItems>("VCGiveItems", setup: v => { v.MessageTitle = "Update"; v.MessageDescription = "Gifts for the update"; v.MessageConfirm = "Take"; v.Packs = new[] { new VCGiveItems.ItemPack { UpdateTo = MigrateTo, Items = new[] { new VCGiveItems.ItemFormula { Item = data.Items.basicCurrency, Count = new Expression("50") } } } }; });
        }

        /// <summary>Gives the dialog's item list the item template its prefab holds: without it the dialog fails before wiring its buttons.</summary>
        public static void SetupDialogItems()
        {
            Windows.Template<ClickableItemPrefab>(GUIManager.Instance.GetWindow<UIDialog>().ItemList);
        }
    }
}
