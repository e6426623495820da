// The festival glade: a repairable map object holding the Festival view and a job queue (the festival and the market's sale), placed in the town; its tap opens the market, or the festival before the market's level; a market item; the festival and market windows' element templates, the fireworks.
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
            // The glade's category is linked to the festival's windows only, so that a yard's tap does not open them.
            map.Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Unknown, Window = typeof(UINewFestivalInterface) });
            map.Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Unknown, Window = typeof(UIFestivalInterface) });
            var glade = Entity(Entities, "festival", EntityCategory.Unknown, typeof(MapObject), typeof(Festival));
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

        /// <summary>The element templates of the festival's window (its buy button and price on a panel of their own), its repair window and the market's boxes; the load-goods window is a popup over the storage; the fireworks.</summary>
        public static void SetupFestival(GUIManager gui)
        {
            var row = ElementTemplate<LoadItemPrefab>(gui.GetWindow<UIFestivalInterface>());
            var buy = Prefabs.Make<RectTransform>("Buy Panel", row.transform);
            ((Component)Windows.Get(row, "buyItemButton")).transform.SetParent(buy, false);
            ((Component)Windows.Get(row, "price")).transform.SetParent(buy, false);
            ElementTemplate<BuyItemPrefab>(gui.GetWindow<UIRepairFestival>());
            var market = gui.GetWindow<UINewFestivalInterface>();
            Box<FestivalBoxItem>(market, "itemsExport");
            Box<FestivalSellBoxItem>(market, "itemsImport");
            gui.GetWindow<UILoadGoods>().Settings = WindowSettings.Popup;
            var fireworks = gui.GetWindow<FestivalFireworks>();
            fireworks.fireworkPrefab = new[] { Template<ParticleSystem>("Firework").transform };
            fireworks.fireworkCount = 5;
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

        static T ElementTemplate<T>(UINeedItem window) where T : Component
        {
            return Windows.Template<T>(typeof(UINeedItem).GetField("itemsList", AnyField).GetValue(window));
        }
    }
}
