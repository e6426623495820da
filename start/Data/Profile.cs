// The profile's scene parts as the scene holds them: the version-control packs that migrate old saves, and the dialog's item template.
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;

namespace Start
{
    public sealed partial class GameData
    {
        public static readonly GameVersion MigrateTo = new GameVersion(1, 0);

        partial void AddProfile()
        {
        }

        /// <summary>Adds the migration reactors; called once the scene's roots exist.</summary>
        public static void SetupProfile(GameData data)
        {
            Prefabs.Make<VCGiveItems>("VCGiveItems", setup: v => { v.MessageTitle = "Update"; v.MessageDescription = "Gifts for the update"; v.MessageConfirm = "Take"; v.Packs = new[] { new VCGiveItems.ItemPack { UpdateTo = MigrateTo, Items = new[] { new VCGiveItems.ItemFormula { Item = data.Items.basicCurrency, Count = new Expression("50") } } } }; });
        }

        /// <summary>Gives the dialog's item list the item template its prefab holds: without it the dialog fails before wiring its buttons.</summary>
        public static void SetupDialogItems()
        {
            var list = GUIManager.Instance.GetWindow<UIDialog>().ItemList;
            var prefab = (Transform)typeof(GUIList).GetField("prefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(list);
            Prefabs.Fill(prefab.gameObject.GetComponent<ClickableItemPrefab>() ?? prefab.gameObject.AddComponent<ClickableItemPrefab>(), prefab);
        }
    }
}
