using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class Gui
    {
        static void Loaded()
        {
            Launch.Boot();
            EngineLoop.Run(10f);
        }

        /// <summary>The first day's welcome: the player reads it and taps "next".</summary>
        static void CloseWelcome()
        {
            if (UITutorialInterface.IsOpen()) Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
        }

        static void Click(object owner, string button)
        {
            Pointer.Click(Launch.Part<Component>(owner, button).gameObject);
            EngineLoop.Frame();
        }

        static T Window<T>() where T : WindowBase { return GUIManager.Instance.GetWindow<T>(); }

        [Fact]
        public void J54_Settings()
        {
            Loaded();
            CloseWelcome();
            Click(UIMainInterface.MainInterface, "settingsButton");
            var settings = Window<UISettingsInterface>();
            Assert.True(settings.IsOpened);
            var sound = SoundManager.sfx;
            Click(settings, "soundButton");
            Assert.NotEqual(sound, SoundManager.sfx);
            Assert.Equal(SoundManager.sfx, Launch.Part<ImageToggle>(settings, "soundButton").Active);
            Click(settings, "soundButton");
            Assert.Equal(sound, SoundManager.sfx);
            try
            {
                Click(settings, "rusButton");
                Assert.Equal(LanguageCode.RU, Language.CurrentLanguage);
                Assert.True(Launch.Part<GameObject>(Launch.Part<Button>(settings, "rusButton").GetComponent<LanguageToggleButton>(), "okImage").activeSelf);
                Assert.False(Launch.Part<GameObject>(Launch.Part<Button>(settings, "engButton").GetComponent<LanguageToggleButton>(), "okImage").activeSelf);
            }
            finally { Language.SwitchLanguage(LanguageCode.EN); }
            Application.OpenedURLs.Clear();
            Click(settings, "helpButton");
            Assert.StartsWith("mailto:", Application.OpenedURLs.Single());
            Click(settings, "infoButton");
            Assert.False(settings.IsOpened);
            Assert.True(Window<UISystemInfo>().IsOpened);
            Assert.Equal(CurrentBundle.fullInfo, Launch.Part<Text>(Window<UISystemInfo>(), "infoText").text);
        }

        [Fact]
        public void J7_PauseAndQuit()
        {
            Loaded();
            var gateway = Object.FindObjectOfType<WebGLGateway>();
            Screen.fullScreen = false;
            try
            {
                EngineLoop.Run(240f);
                gateway.SendMessage("ExtMessage", "pause");
            }
            finally { Screen.fullScreen = true; }
            Assert.True(Window<QuitWindow>().IsOpened);
            Assert.False(Window<QuitWindow>().QuitButton.gameObject.activeSelf);
            Click(Window<QuitWindow>(), "closeButton");
            Assert.False(Window<QuitWindow>().IsOpened);
        }

        [Fact]
        public void QuitButtonAsksThenQuits()
        {
            Loaded();
            CloseWelcome();
            Pointer.Click(Object.FindObjectOfType<QuitButton>().gameObject);
            Assert.True(Window<QuitWindow>().IsOpened);
            Click(Window<QuitWindow>(), "QuitButton");
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void J6_NameTheTown()
        {
            Loaded();
            CloseWelcome();
            var billboard = Player.Current.Entities.GetEntity<EntityCityBillboard>();
            string shown = null;
            billboard.OnNameChanged += n => shown = n;
            Click(UIMainInterface.MainInterface, "renameCityButton");
            var window = Window<BillboardInterface>();
            Assert.True(window.IsOpened);
            Launch.Part<InputField>(window, "inputField").text = "Springfield";
            Click(window, "okButton");
            Assert.False(window.IsOpened);
            Assert.Equal("Springfield", billboard.CityName);
            Assert.Equal("Springfield", shown);
            Assert.Equal("Springfield", (string)billboard.Serialize()["cityname"]);
        }

        [Fact]
        public void J14_DailyBonus()
        {
            Loaded();
            CloseWelcome();
            var coins = (long)Player.Current.Items.Coins.Count;
            GUIManager.Instance.OpenWindowQueued<UIDailyBonus>(false);
            EngineLoop.Run(3f);
            var daily = Window<UIDailyBonus>();
            Assert.True(daily.IsOpened);
            Assert.Equal(daily.DailyBonus.Length, Launch.Part<GUIList>(daily, "daysList").entries.Count(e => e.gameObject.activeSelf));
            var bonus = daily.DailyBonusFind(daily.CurrentDailyBonus).Coins;
            Assert.True(bonus >= 100 + Player.Current.level * 5);
            Assert.Equal(bonus.ToString(), Launch.Part<Text>(Launch.Part<GUIList>(daily, "rewardList")[0], "countText").text);
            Click(daily, "takeButton");
            Assert.False(daily.IsOpened);
            Assert.True(daily.IsCollected);
            Assert.Equal(coins + bonus, (long)Player.Current.Items.Coins.Count);
            daily.Open();
            daily.Close();
            Assert.Equal(coins + bonus, (long)Player.Current.Items.Coins.Count);
        }

        [Fact]
        public void J17_BankIsUnpaid()
        {
            Loaded();
            CloseWelcome();
            var gems = (long)Player.Current.Items.Gems.Count;
            Click(UIMainInterface.MainInterface, "addCrystalButton");
            var bank = Window<UIBank>();
            Assert.True(bank.IsOpened);
            EngineLoop.Run(2f);
            var cards = Launch.Part<GUIList>(bank, "items").entries.Where(e => e.gameObject.activeSelf).ToList();
            var bundles = BankBundles.list.FindAll(b => b.page == "gems");
            Assert.Equal(bundles.Count, cards.Count);
            Assert.Equal(bundles[0].price, Launch.Part<Text>(cards[0], "priceText").text);
            Pointer.Click(cards[0].gameObject);
            EngineLoop.Run(1f);
            Assert.Equal(gems, (long)Player.Current.Items.Gems.Count);
            Click(UIMainInterface.MainInterface, "addCoinButton");
            EngineLoop.Run(2f);
            cards = Launch.Part<GUIList>(bank, "items").entries.Where(e => e.gameObject.activeSelf).ToList();
            bundles = BankBundles.list.FindAll(b => b.page == "coins");
            Assert.NotEmpty(bundles);
            Assert.Equal(bundles.Select(b => b.amount.ToString()), cards.Select(c => Launch.Part<Text>(c, "countText").text));

            bank.Close(true);
            typeof(BankBundles).GetField("_buysum", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
            var button = Launch.Part<Button>(UIMainInterface.MainInterface, "specialOfferButton").gameObject;
            var offer = Window<UISuperOfferInterface>();
            Assert.False(button.activeSelf);
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, PlayerExperience.maxExp, null, StatisticTag.NONE);
            Assert.True(button.activeSelf);
            EngineLoop.Run(1f);
            GUIManager.Instance.CloseAllWindows(true);
            EngineLoop.Run(5f);
            Assert.False(offer.IsOpened);
            EngineLoop.Run(1.5f);
            Assert.True(offer.IsOpened);
            Assert.Equal("-80%", Launch.Part<Text>(offer, "salePercent").text);
            gems = (long)Player.Current.Items.Gems.Count;
            Click(offer, "buyNowButton");
            Assert.False(offer.IsOpened);
            Assert.Equal(gems, (long)Player.Current.Items.Gems.Count);
            Pointer.Click(button);
            Assert.True(offer.IsOpened);
            ClockForward(3600);
            EngineLoop.Run(1f);
            Assert.False(offer.IsOpened);
            Assert.False(button.activeSelf);
            ClockForward(12 * 3600 - 60);
            EngineLoop.Run(3f);
            Assert.False(button.activeSelf);
            ClockForward(120);
            EngineLoop.Run(3f);
            Assert.True(button.activeSelf);
        }

        /// <summary>The device's clock moves on while the game runs.</summary>
        static void ClockForward(long seconds)
        {
            var start = typeof(Mimenia.SDK.Tools.Clocks).GetField("startTime", BindingFlags.Static | BindingFlags.NonPublic);
            start.SetValue(null, (long)start.GetValue(null) + seconds);
        }

        [Fact]
        public void J25_LookAroundAndTapThings()
        {
            Loaded();
            var camera = GameCamera.instance;
            var start = camera.transform.position;
            if (UITutorialInterface.IsOpen())
            {
                Pointer.Drag(camera.gameObject, new Vector2(400, 300), new Vector2(300, 300));
                Assert.Equal(start, camera.transform.position);
                Click(UIMainInterface.MainInterface, "shopButton");
                Assert.False(Window<ShopWindow>().IsOpened);
            }
            CloseWelcome();
            Assert.Equal(GameCamera.Restrictions.None, GameCamera.GetRestrictions());
            Pointer.Drag(camera.gameObject, new Vector2(400, 300), new Vector2(300, 300));
            Assert.NotEqual(start, camera.transform.position);
            var zoom = camera.zoom;
            Pointer.Scroll(camera.gameObject, new Vector2(0, 2));
            Assert.NotEqual(zoom, camera.zoom);
            var empty = false;
            System.Action onEmpty = () => empty = true;
            GameCamera.OnEmptyClick += onEmpty;
            try
            {
                Pointer.Click(camera.gameObject);
                Assert.True(empty);
            }
            finally { GameCamera.OnEmptyClick -= onEmpty; }
            var bakery = Player.Current.Entities.GetEntities(EntityDatabase.instance["bakery"])[0].ViewObject.transform;
            var screen = camera.camera.WorldToScreenPoint(bakery.position);
            Pointer.Press(camera.gameObject, screen);
            Pointer.Release();
            Assert.True(Window<UIFactory>().IsOpened);
            Window<UIFactory>().Close();
            Pointer.Press(camera.gameObject, screen);
            EngineLoop.Run(1.5f);
            Pointer.Move(camera.camera.WorldToScreenPoint(new Vector3(10.5f, 0, 10.5f)));
            Pointer.Release();
            Pointer.Click(camera.gameObject);
            Assert.Equal(new Vector3(10.5f, 0, 10.5f), bakery.position);
        }

        [Fact]
        public void J13_TopBarShowsResources()
        {
            Loaded();
            var items = Player.Current.Items;
            var main = UIMainInterface.MainInterface;
            Assert.Equal(items.Coins.Count.ToString(), Launch.Part<Text>(main, "coinsCountText").text);
            Assert.Equal(items.Gems.Count.ToString(), Launch.Part<Text>(main, "crystalCountText").text);
            items.AddItem(items.Gems.id, -3, null, StatisticTag.ADMIN, ProcessMethod.Force);
            Assert.Equal(items.Gems.Count.ToString(), Launch.Part<Text>(main, "crystalCountText").text);
            CloseWelcome();
            items.AddItem(items.Coins.id, 30, null, StatisticTag.NONE);
            HUD.instance.ShowResourceDrop(Player.Current.transform, new System.Collections.Generic.List<Item> { new Item(items.Coins.Data, 30) });
            EngineLoop.Run(3f);
            Assert.Equal(items.Coins.Count.ToString(), Launch.Part<Text>(main, "coinsCountText").text);
            items.AddItem(items.Gems.id, 4, null, StatisticTag.NONE);
            ItemDropInterface.instance.Show(items.Gems.id, 4);
            Assert.True(Window<ItemDropInterface>().IsOpened);
            Assert.Same(items.Gems.Data.icon, Launch.Part<Image>(Window<ItemDropInterface>(), "itemImage").sprite);
            Pointer.Click(Window<ItemDropInterface>().gameObject);
            EngineLoop.Run(2f);
            Assert.False(Window<ItemDropInterface>().IsOpened);
            Assert.Equal(items.Gems.Count.ToString(), Launch.Part<Text>(main, "crystalCountText").text);
            SoaringText.instance.Init("+4");
            Assert.True(SoaringText.instance.IsActive());
            Assert.Equal("+4", Launch.Part<Text>(SoaringText.instance, "text").text);
            var bread = ItemDatabase.instance.GetByName("bread");
            Payment.Pay(new System.Collections.Generic.List<Item> { new Item(bread, 3) }, StatisticTag.NONE, null, null, null);
            Pointer.Press(Window<UINeedResourcesInterface>().GetComponentsInChildren<ClickableItemPrefab>().First(c => c.ItemId == bread.id).gameObject);
            Pointer.Release();
            var hint = Window<UIItemHInt>();
            Assert.True(hint.IsOpened);
            Assert.NotEmpty(Launch.Part<Text>(hint, "titleText").text);
            var camera = GameCamera.instance.transform.position;
            Click(hint, "ShowButton");
            EngineLoop.Run(2f);
            Assert.NotEqual(camera, GameCamera.instance.transform.position);
            Player.Current.Entities.GetEntities(EntityDatabase.instance["bakery"])[0].GetViewComponent<MapObject>().OnTap();
            EngineLoop.RunFrames(2);
            Pointer.Press(Window<UIFactory>().GetComponentsInChildren<SowItemPrefab>().First(s => s.receipeCraftData != null).gameObject);
            Pointer.Release();
            var recipe = Window<UIReceipeHint>();
            Assert.True(recipe.IsOpened);
            Assert.NotEmpty(Launch.Part<Text>(recipe, "timeText").text);
            Assert.Equal(items.ItemCount(bread.id).ToString(), Launch.Part<Text>(recipe, "countText").text);
            Assert.Single(recipe.GetComponentsInChildren<ItemPrefab>());
        }

        [Fact]
        public void J24_StatusBubbles()
        {
            Loaded();
            var house = Player.Current.Entities.GetEntities(EntityDatabase.instance.entries.OfType<EntityData>().First(e => e.name == "house"))[0];
            var root = house.ViewObject.transform;
            var confirmed = 0;
            var group = Bubbles.ShowIcon(root, Bubbles.GetSprite(Icons.wip), () => confirmed++);
            Assert.NotNull(group);
            var bubble = group.GetComponentInChildren<IconBubble>();
            Pointer.Click(bubble.gameObject);
            Assert.Equal(1, confirmed);
            Assert.Same(Bubbles.GetSprite(Icons.wip), Launch.Part<SpriteRenderer>(bubble, "icon").sprite);
        }

        [Fact]
        public void J15_BuyABuildingFromTheShop()
        {
            Loaded();
            CloseWelcome();
            Click(UIMainInterface.MainInterface, "shopButton");
            var shop = Window<ShopWindow>();
            Assert.True(shop.IsOpened);
            var card = shop.items.GetComponentsInChildren<ShopItem>().First(c => c.entity != null && c.entity.name == "house");
            Assert.Equal("100", Launch.Part<Text>(card, "priceText").text);
            var closed = 0;
            System.Action<WindowBase> onClosed = w => closed += w == shop ? 1 : 0;
            GUIManager.OnWindowClosed += onClosed;
            try { Pointer.Drag(card.gameObject, new Vector2(100, 300), new Vector2(900, 300)); }
            finally { GUIManager.OnWindowClosed -= onClosed; }
            Assert.Same(card.entity, ShopItem.lastBought);
            Assert.Equal(1, closed);
            Assert.NotNull(Map.instance.CurrenltyDragged);
            Assert.Single(Player.Current.Entities.GetEntities<EntityBuilder>());
        }
    }
}
