// The profile's scene parts as the scene holds them: the version-control packs that migrate old saves (0.9, before MigrateTo), the dialog's item template, the level rewards and a level-2 building; the items' icons.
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
            Good("horseshoe", ItemCategory.Tool, 30, 0, 1);
            foreach (var item in Items.entries.Where(i => i.icon == null)) item.icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        }

        /// <summary>Adds the migration reactors, each with its pack for saves older than MigrateTo: a gift, horseshoes exchanged for hammers, the first-day tutorial's quest marked done, the billboard's lot cleared into storage, the road's tiles restored, the factories put back on their own lots and moved off taken ground; called once the scene's roots exist.</summary>
        public static void SetupProfile(GameData data)
        {
            var levels = PlayerExperience.instance.levels;
            for (int i = 0; i < levels.Length; i++) levels[i].reward = new List<Item> { new Item(data.Items.basicCurrency, 50 * (i + 1)), new Item(data.Items.bankCurrency, 1 + i / 3) };
            Prefabs.Make<VCGiveItems>("VCGiveItems", setup: v => { v.MessageTitle = "Update"; v.MessageDescription = "Gifts for the update"; v.MessageConfirm = "Take"; v.Packs = new[] { new VCGiveItems.ItemPack { UpdateTo = MigrateTo, Items = new[] { new VCGiveItems.ItemFormula { Item = data.Items.basicCurrency, Count = new Expression("50") } } } }; });
            Prefabs.Make<VCExchangeItems>("VCExchangeItems", setup: v => { v.MessageTitle = "Update"; v.MessageDescription = "{0} are replaced by hammers"; v.MessageConfirm = "Exchange"; v.Packs = new[] { new VCExchangeItems.ExchangePack { UpdateTo = MigrateTo, Items = new[] { new VCExchangeItems.ItemExchange { SourceType = data.Items.GetByName("horseshoe"), DestTypes = new[] { new VCGiveItems.ItemFormula { Item = data.Items.GetByName("hammer"), Count = new Expression("C") } } } } } }; });
            Prefabs.Make<VCConvertTutorial>("VCConvertTutorial", setup: v => v.Packs = new[] { new VCConvertTutorial.VersionUpdateInfo { UpdateTo = MigrateTo, Quests = new[] { new VCConvertTutorial.TutorialTarget { TutorialKey = "first_day", Quest = data.FirstQuest } } } });
            // The area cleared by the update: the billboard's lot and the road south of it (no cutscene); the road's own tiles come back by VCRefreshRoads, which runs after it.
            Prefabs.Make<VCFreeArea>("VCFreeArea", setup: v => { v.TargetVersion = MigrateTo; v.Collider = v.gameObject.AddComponent<BoxCollider>(); v.Collider.isTrigger = true; v.Collider.size = new Vector3(4, 4, 18); v.transform.position = new Vector3(8, 0, 0); Object.DestroyImmediate(v.LaunchOnTrigger.gameObject); });
            Prefabs.Make<VCRefreshRoads>("VCRefreshRoads", setup: v => v.Packs = new[] { new VCRefreshRoads.VersionUpdateInfo { UpdateTo = MigrateTo, Road = true, Path = true } });
            Prefabs.Make<VCResetEntities>("VCResetEntities", setup: v => v.Packs = new[] { new VCResetEntities.VersionUpdateInfo { UpdateTo = MigrateTo, Categories = new[] { EntityCategory.Factory } } });
            Prefabs.Make<VCRepositionEntities>("VCRepositionEntities", setup: v => v.Packs = new[] { new VCRepositionEntities.VersionUpdateInfo { UpdateTo = MigrateTo, Categories = new[] { EntityCategory.Factory } } });
        }

        /// <summary>Gives the dialog's item list the item template its prefab holds: without it the dialog fails before wiring its buttons.</summary>
        public static void SetupDialogItems()
        {
            Windows.Template<ClickableItemPrefab>(GUIManager.Instance.GetWindow<UIDialog>().ItemList);
        }
    }
}
