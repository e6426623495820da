// The festival glade: a repairable map object holding the Festival view and a job queue (the festival and the market's sale), placed in the town; a market item; the festival and market windows' element templates.
using System.Linq;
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
        partial void AddFestival()
        {
            var map = (ComponentMapObject)Entities.Components.RequestComponent(typeof(ComponentMapObject));
            map.Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Yard, Window = typeof(UIFestivalInterface) });
            var glade = Entity(Entities, "festival", EntityCategory.Yard, typeof(MapObject), typeof(Festival));
            glade.IndividualBehaviour = typeof(EntityStatic);
            glade.shopPacks = new EntityBuildData[0];
            Settings<ComponentMapObject, ComponentMapObjectSettings>(glade).Size = new Vector3(3, 1, 3);
            glade.prefab.AddComponent<BoxCollider>().size = new Vector3(3, 1, 3);
            Settings<ComponentJobQueue, ComponentJobQueueSettings>(glade);
            var view = glade.prefab.GetComponent<Festival>();
            Set(view, "digit", Enumerable.Range(0, 6).Select(i => Prefabs.Make<Text>("digit" + i, view.transform)).ToArray());
            Place(glade, new Vector3(-24, 0, -24));
            Named("ribbon", ItemCategory.Notch, 10, 1);
        }

        /// <summary>The element templates of the festival's window, its repair window and the market's boxes; the load-goods window is a popup over the storage.</summary>
        public static void SetupFestival(GUIManager gui)
        {
            ElementTemplate<LoadItemPrefab>(gui.GetWindow<UIFestivalInterface>());
            ElementTemplate<BuyItemPrefab>(gui.GetWindow<UIRepairFestival>());
            var market = gui.GetWindow<UINewFestivalInterface>();
            Box<FestivalBoxItem>(market, "itemsExport");
            Box<FestivalSellBoxItem>(market, "itemsImport");
            gui.GetWindow<UILoadGoods>().Settings = WindowSettings.Popup;
        }

        /// <summary>A market list's box template: its price text sits on a price panel of its own.</summary>
        static void Box<T>(WindowBase window, string list) where T : Component
        {
            var box = Windows.Template<T>(typeof(UINewFestivalInterface).GetField(list, AnyField).GetValue(window));
            var template = box.transform;
            var price = (Text)typeof(T).GetField("priceText", AnyField).GetValue(box);
            price.transform.SetParent(new GameObject("price").transform, false);
            price.transform.parent.SetParent(template, false);
        }

        static void ElementTemplate<T>(UINeedItem window) where T : Component
        {
            Windows.Template<T>(typeof(UINeedItem).GetField("itemsList", AnyField).GetValue(window));
        }
    }
}
