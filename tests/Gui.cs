/*
 * Drives the HUD and its windows: settings, pausing and quitting, naming the town, daily and
 * return rewards, the bank and special offer, camera controls, the top bar and hints, status
 * bubbles and buying from the shop. Most tests boot through Loaded, dismiss the welcome with
 * CloseWelcome and press named parts through Click. Tests that change global state, such as the
 * language, Screen settings or static event handlers, restore it in finally blocks so later tests
 * start from defaults even after a failed assertion. Reflection writes private static fields of
 * BankBundles and Clocks to arrange the special offer and to move time forward.
 */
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
            // Ten simulated seconds let loading and the opening windows finish.
            EngineLoop.Run(10f);
        }

        /// <summary>The first day's welcome: the player reads it and taps "next".</summary>
        static void CloseWelcome()
        {
            // Clicks next only when the tutorial is open, so callers need not know whether the
            // welcome appeared. The extra second runs either way.
            if (UITutorialInterface.IsOpen()) Pointer.Click(UITutorialInterface.NextButton.gameObject);
            EngineLoop.Run(1f);
        }

        static void Click(object owner, string button)
        {
            Pointer.Click(Launch.Part<Component>(owner, button).gameObject);
            // One frame lets the click's handlers run before the caller reads their result.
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
            // The first click flips sfx, and the toggle's Active follows it. The second click
            // restores the original value.
            Click(settings, "soundButton");
            Assert.NotEqual(sound, SoundManager.sfx);
            Assert.Equal(SoundManager.sfx, Launch.Part<ImageToggle>(settings, "soundButton").Active);
            Click(settings, "soundButton");
            Assert.Equal(sound, SoundManager.sfx);
            // Russian is chosen inside try so English comes back even if an assertion fails.
            try
            {
                Click(settings, "rusButton");
                Assert.Equal(LanguageCode.RU, Language.CurrentLanguage);
                Assert.True(Launch.Part<GameObject>(Launch.Part<Button>(settings, "rusButton").GetComponent<LanguageToggleButton>(), "okImage").activeSelf);
                Assert.False(Launch.Part<GameObject>(Launch.Part<Button>(settings, "engButton").GetComponent<LanguageToggleButton>(), "okImage").activeSelf);
            }
            finally { Language.SwitchLanguage(LanguageCode.EN); }
            // Clearing the list lets Single see only the link opened by the help button, of which
            // only the start is checked.
            Application.OpenedURLs.Clear();
            Click(settings, "helpButton");
            Assert.StartsWith("mailto:support@mimenia.com?subject=", Application.OpenedURLs.Single());
            // The info button replaces settings with the system info window, which shows
            // CurrentBundle.fullInfo.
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
            // Full screen is restored in finally whatever happens while paused.
            Screen.fullScreen = false;
            try
            {
                EngineLoop.Run(240f);
                // After 240 seconds of play, "pause" is sent to the gateway's ExtMessage handler.
                gateway.SendMessage("ExtMessage", "pause");
            }
            finally { Screen.fullScreen = true; }
            var quit = Window<QuitWindow>();
            Assert.True(quit.IsOpened);
            // Opened by the pause, the quit window hides its Quit button. Its banner has a loaded
            // texture, and clicking it opens exactly one link.
            Assert.False(quit.QuitButton.gameObject.activeSelf);
            Assert.Equal("farm_town.png", quit.myFile);
            Assert.NotNull(quit.bannerButton.GetComponent<Image>().sprite.texture);
            Application.OpenedURLs.Clear();
            Pointer.Click(quit.bannerButton.gameObject);
            Assert.Equal("market://details?id=com.mimenia.farmtown", Application.OpenedURLs.Single());
            Click(quit, "closeButton");
            Assert.False(quit.IsOpened);
            CloseWelcome();
            // Opened from the HUD's QuitButton, the window shows Quit, and clicking it sets
            // QuitRequested.
            Pointer.Click(Object.FindObjectOfType<QuitButton>().gameObject);
            Assert.True(quit.IsOpened);
            Assert.True(quit.QuitButton.gameObject.activeSelf);
            Click(quit, "QuitButton");
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void J6_NameTheTown()
        {
            Loaded();
            CloseWelcome();
            var billboard = Player.Current.Entities.GetEntity<EntityCityBillboard>();
            string shown = null;
            // Captures the name that the billboard announces.
            billboard.OnNameChanged += n => shown = n;
            Click(UIMainInterface.MainInterface, "renameCityButton");
            var window = Window<BillboardInterface>();
            Assert.True(window.IsOpened);
            Launch.Part<InputField>(window, "inputField").text = "Springfield";
            Click(window, "okButton");
            Assert.False(window.IsOpened);
            // The new name must reach CityName, the event, the serialized "cityname" and the
            // billboard's TextMesh.
            Assert.Equal("Springfield", billboard.CityName);
            Assert.Equal("Springfield", shown);
            Assert.Equal("Springfield", (string)billboard.Serialize()["cityname"]);
            Assert.Equal("Springfield", Launch.Part<TextMesh>(billboard.ViewObject.GetComponentInChildren<CityBillboard>(), "text").text);
        }

        [Fact]
        public void J14_DailyBonus()
        {
            Loaded();
            Launch.ReachLevel(10);
            // After this Return the daily bonus opens within 8 seconds and the return award does
            // not.
            Launch.Return();
            EngineLoop.Run(8f);
            var daily = Window<UIDailyBonus>();
            Assert.True(daily.IsOpened);
            Assert.False(Window<UIAwardForTheReturn>().IsOpened);
            EngineLoop.Run(3f);
            // Every day of the bonus has an active row.
            Assert.Equal(daily.DailyBonus.Length, Launch.Part<GUIList>(daily, "daysList").entries.Count(e => e.gameObject.activeSelf));
            var coins = (long)Player.Current.Items.Coins.Count;
            var bonus = daily.DailyBonusFind(daily.CurrentDailyBonus).Coins;
            // The coin bonus is at least 100 plus 5 per level, for example at least 150 at level
            // 10, and the first reward row shows it.
            Assert.True(bonus >= 100 + Player.Current.level * 5);
            Assert.Equal(bonus.ToString(), Launch.Part<Text>(Launch.Part<GUIList>(daily, "rewardList")[0], "countText").text);
            Click(daily, "takeButton");
            Assert.False(daily.IsOpened);
            Assert.True(daily.IsCollected);
            Assert.Equal(coins + bonus, (long)Player.Current.Items.Coins.Count);
            EngineLoop.Run(3f);
            // The top bar catches up with the new balance within 3 seconds.
            Assert.Equal((coins + bonus).ToString(), Launch.Part<Text>(UIMainInterface.MainInterface, "coinsCountText").text);

            // A second Return brings neither window.
            Launch.Return();
            EngineLoop.Run(8f);
            Assert.False(Window<UIDailyBonus>().IsOpened);
            Assert.False(Window<UIAwardForTheReturn>().IsOpened);

            // Return(2) brings the return award of 10 gems instead, and the daily bonus follows 8
            // seconds after the award is taken.
            Launch.Return(2);
            var award = Window<UIAwardForTheReturn>();
            Assert.True(award.IsOpened);
            Assert.False(Window<UIDailyBonus>().IsOpened);
            Assert.Equal("10", Launch.Part<Text>(award, "itemCount").text);
            var gems = (long)Player.Current.Items.Gems.Count;
            Pointer.Click(award.OkButton.gameObject);
            Assert.False(award.IsOpened);
            Assert.Equal(gems + 10, (long)Player.Current.Items.Gems.Count);
            EngineLoop.Run(8f);
            Assert.True(Window<UIDailyBonus>().IsOpened);

            // Another Return(2) brings no award.
            Launch.Return(2);
            Assert.False(Window<UIAwardForTheReturn>().IsOpened);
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
            // Only active cards count. They must match the bundles on the "gems" page, and the
            // first card shows its price.
            var cards = Launch.Part<GUIList>(bank, "items").entries.Where(e => e.gameObject.activeSelf).ToList();
            var bundles = BankBundles.list.FindAll(b => b.page == "gems");
            Assert.Equal(bundles.Count, cards.Count);
            Assert.Equal(bundles[0].price, Launch.Part<Text>(cards[0], "priceText").text);
            // Clicking a bank card does not pay out, so gems stay unchanged.
            Pointer.Click(cards[0].gameObject);
            EngineLoop.Run(1f);
            Assert.Equal(gems, (long)Player.Current.Items.Gems.Count);
            Click(UIMainInterface.MainInterface, "addCoinButton");
            EngineLoop.Run(2f);
            cards = Launch.Part<GUIList>(bank, "items").entries.Where(e => e.gameObject.activeSelf).ToList();
            bundles = BankBundles.list.FindAll(b => b.page == "coins");
            Assert.NotEmpty(bundles);
            // The coins page shows each bundle's amount, in the same order as the bundle list.
            Assert.Equal(bundles.Select(b => b.amount.ToString()), cards.Select(c => Launch.Part<Text>(c, "countText").text));

            bank.Close(true);
            // The private static _buysum is set to -1 through reflection. The offer button then
            // appears only once maxExp experience is added.
            typeof(BankBundles).GetField("_buysum", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
            var button = Launch.Part<Button>(UIMainInterface.MainInterface, "specialOfferButton").gameObject;
            var offer = Window<UISuperOfferInterface>();
            Assert.False(button.activeSelf);
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, PlayerExperience.maxExp, null, StatisticTag.NONE, ProcessMethod.Reject, DisplayType.Hidden);
            Assert.True(button.activeSelf);
            EngineLoop.Run(1f);
            GUIManager.Instance.CloseAllWindows(true);
            // After all windows close, the offer opens by itself, later than 5 seconds and within
            // 6.5.
            EngineLoop.Run(5f);
            Assert.False(offer.IsOpened);
            EngineLoop.Run(1.5f);
            Assert.True(offer.IsOpened);
            Assert.Equal("-80%", Launch.Part<Text>(offer, "salePercent").text);
            gems = (long)Player.Current.Items.Gems.Count;
            // Buying from the offer leaves gems unchanged, and the HUD button reopens the offer.
            Click(offer, "buyNowButton");
            Assert.False(offer.IsOpened);
            Assert.Equal(gems, (long)Player.Current.Items.Gems.Count);
            Pointer.Click(button);
            Assert.True(offer.IsOpened);
            // The clock shifts add up to 3600, 46740 and 46860 seconds. The button is hidden after
            // the first two and shown after the third, so it returns between 12 h 59 min and 13 h
            // 1 min of shifted time.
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
            // Adds the given seconds to the private static Clocks.startTime. The unboxing cast
            // requires the field to hold a long, and if GetField finds no such field it returns
            // null, so the next call throws.
            var start = typeof(Mimenia.SDK.Tools.Clocks).GetField("startTime", BindingFlags.Static | BindingFlags.NonPublic);
            start.SetValue(null, (long)start.GetValue(null) + seconds);
        }

        [Fact]
        public void J25_LookAroundAndTapThings()
        {
            Loaded();
            var camera = GameCamera.instance;
            var start = camera.transform.position;
            // While the tutorial is open, a drag leaves the camera where it was and the shop
            // button opens nothing.
            if (UITutorialInterface.IsOpen())
            {
                Pointer.Drag(camera.gameObject, new Vector2(400, 300), new Vector2(300, 300));
                Assert.Equal(start, camera.transform.position);
                Click(UIMainInterface.MainInterface, "shopButton");
                Assert.False(Window<ShopWindow>().IsOpened);
            }
            CloseWelcome();
            // Once the welcome is closed there are no restrictions: a drag moves the camera and a
            // scroll changes the zoom.
            Assert.Equal(GameCamera.Restrictions.None, GameCamera.GetRestrictions());
            Pointer.Drag(camera.gameObject, new Vector2(400, 300), new Vector2(300, 300));
            Assert.NotEqual(start, camera.transform.position);
            var zoom = camera.zoom;
            Pointer.Scroll(camera.gameObject, new Vector2(0, 2));
            Assert.NotEqual(zoom, camera.zoom);
            var empty = false;
            System.Action onEmpty = () => empty = true;
            // OnEmptyClick is static, so the handler is removed in finally.
            GameCamera.OnEmptyClick += onEmpty;
            try
            {
                Pointer.Click(camera.gameObject);
                Assert.True(empty);
            }
            finally { GameCamera.OnEmptyClick -= onEmpty; }
            var bakery = Player.Current.Entities.GetEntities(EntityDatabase.instance["bakery"])[0].ViewObject.transform;
            var screen = camera.camera.WorldToScreenPoint(bakery.position);
            Launch.WaitClear(bakery.position, bakery);
            // A quick press and release on the bakery opens the factory. A 1.5-second hold
            // followed by a move drags the bakery, and a click on empty ground confirms the move.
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
        public void CameraHelpersFollowTheScreenAndTheSignpost()
        {
            Launch.Play();
            var camera = GameCamera.instance;
            var width = Screen.width;
            try
            {
                // A width of half the height makes the screen portrait for one frame, which gives
                // PortraitFOV. After the width is restored, the next frame gives LandscapeFOV.
                Screen.width = Screen.height / 2;
                EngineLoop.Frame();
                Assert.Equal(camera.GetComponent<CameraPortrait>().PortraitFOV, camera.camera.fieldOfView);
            }
            finally { Screen.width = width; }
            EngineLoop.Frame();
            Assert.Equal(camera.GetComponent<CameraPortrait>().LandscapeFOV, camera.camera.fieldOfView);
            var signpost = Player.Current.Entities.GetEntity<EntityCameraMover>().ViewObject.transform;
            Launch.WaitClear(signpost.position, signpost);
            // Tapping the signpost moves the camera pivot to within 0.01 of (-14, 0, 14) after one
            // second.
            Launch.Tap(signpost.position);
            EngineLoop.Run(1f);
            Assert.True(Vector3.Distance(new Vector3(-14, 0, 14), camera.GetPivot()) < 0.01f);
            var empty = false;
            System.Action onEmpty = () => empty = true;
            GameCamera.OnEmptyClick += onEmpty;
            // A tap on the billboard's tap listener hits an object, so OnEmptyClick must not fire.
            try { Launch.Tap(Player.Current.Entities.GetEntity<EntityCityBillboard>().ViewObject.GetComponentInChildren<OnTapListener>().transform.position); }
            finally { GameCamera.OnEmptyClick -= onEmpty; }
            Assert.False(empty);
        }

        [Fact]
        public void J13_TopBarShowsResources()
        {
            Loaded();
            var items = Player.Current.Items;
            var main = UIMainInterface.MainInterface;
            // The coin and gem counts are shown even before the welcome closes.
            Assert.Equal(items.Coins.Count.ToString(), Launch.Part<Text>(main, "coinsCountText").text);
            Assert.Equal(items.Gems.Count.ToString(), Launch.Part<Text>(main, "crystalCountText").text);
            CloseWelcome();
            EngineLoop.Run(2f);
            Assert.Equal(items.Experience.Count + "/" + PlayerExperience.maxExp, Launch.Part<Text>(main.expSlider, "countText").text);
            // At this stage the friends button only shows floating text, with Level_needed
            // formatted with FBLevel.
            Pointer.Click(Object.FindObjectOfType<FriendsButton>().gameObject);
            Assert.True(SoaringText.instance.IsActive());
            Assert.Equal(string.Format(Language.Get("Level_needed"), Player.FBLevel), Launch.Part<Text>(SoaringText.instance, "text").text);
            // One casino currency pays for one spin. After 15 seconds rollButton is pressed again,
            // and the drop popup then shows the selected prize's icon.
            items.AddItem(ItemDatabase.instance.casinoCurrencyId, 1, null, StatisticTag.DROP, ProcessMethod.NoCheck);
            Launch.Tap(Player.Current.Entities.GetEntity("casino"));
            var roulette = Window<UIRoulette>();
            EngineLoop.Run(1f);
            Click(roulette, "rollButton");
            EngineLoop.Run(15f);
            var prize = UIRouletteSector.CurrentlySelected.myItem;
            Click(roulette, "rollButton");
            EngineLoop.Run(1f);
            var popup = Window<ItemDropInterface>();
            Assert.True(popup.IsOpened);
            Assert.Same(prize.Data.icon, Launch.Part<Image>(popup, "itemImage").sprite);
            Pointer.Click(popup.gameObject);
            EngineLoop.Run(3f);
            Assert.False(popup.IsOpened);
            // The prize's count is checked in the crystal text if the prize is gems, and in the
            // coins text otherwise.
            Assert.Equal(items.ItemCount(prize.id).ToString(), Launch.Part<Text>(main, prize.id == items.Gems.id ? "crystalCountText" : "coinsCountText").text);
            var bread = ItemDatabase.instance.GetByName("bread");
            // Paying 3 bread here opens the need-resources window. Pressing bread there shows the
            // item hint, and its ShowButton moves the camera.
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
            Launch.Tap(Player.Current.Entities.GetEntities(EntityDatabase.instance["bakery"])[0]);
            // The first factory card with recipe data opens the recipe hint, which shows a time,
            // the player's bread count and exactly one item.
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
            Launch.Play();
            var east = AreaManager.instance[1];
            // The bubble node belongs to area 1, the area the unlock tests use.
            var node = Bubbles.GetBubbleNode(east.Transform);
            Launch.TapGround(east.Center);
            Click(Window<UIExtendBigAreaInterface>(), "okButton");
            // While the unlock runs, the node holds a bubble group and no icon. After 31 seconds
            // the area icon appears, and unlocking empties the node.
            Assert.NotNull(node.GetComponentInChildren<BubbleGroup>());
            Assert.Null(node.GetComponentInChildren<IconBubble>());
            EngineLoop.Run(31f);
            var icon = node.GetComponentInChildren<IconBubble>();
            Assert.Same(Bubbles.GetSprite(Icons.area), Launch.Part<SpriteRenderer>(icon, "icon").sprite);
            Launch.TapGround(east.Center + new Vector3(0, 0, 20));
            Assert.True(east.Unlocked);
            Assert.Equal(0, node.childCount);
        }

        [Fact]
        public void J15_BuyABuildingFromTheShop()
        {
            Loaded();
            CloseWelcome();
            Click(UIMainInterface.MainInterface, "shopButton");
            var shop = Window<ShopWindow>();
            Assert.True(shop.IsOpened);
            EngineLoop.Run(1f);
            var card = shop.items.GetComponentsInChildren<ShopItem>().First(c => c.entity != null && c.entity.name == "house");
            // The house card is priced at 100. Its info hint lists two items, the first of which
            // starts with "+".
            Assert.Equal("100", Launch.Part<Text>(card, "priceText").text);
            Click(card, "infoButton");
            var hint = Launch.Part<ShopHint>(card, "shopHint");
            Assert.True(hint.gameObject.activeInHierarchy);
            Assert.Equal(2, hint.GetComponentsInChildren<HintItemPrefab>().Length);
            Assert.StartsWith("+", Launch.Part<Text>(hint.GetComponentInChildren<HintItemPrefab>(), "countText").text);
            var closed = 0;
            // Counts only closures of the shop itself, so other windows closing do not change the
            // result.
            System.Action<WindowBase> onClosed = w => closed += w == shop ? 1 : 0;
            GUIManager.OnWindowClosed += onClosed;
            // Dragging the card onto the map closes the shop exactly once, records lastBought and
            // leaves the object being dragged, with one builder placed.
            try { Pointer.Drag(card.gameObject, new Vector2(100, 300), new Vector2(900, 300)); }
            finally { GUIManager.OnWindowClosed -= onClosed; }
            Assert.Same(card.entity, ShopItem.lastBought);
            Assert.Equal(1, closed);
            Assert.NotNull(Map.instance.CurrenltyDragged);
            Assert.Single(Player.Current.Entities.GetEntities<EntityBuilder>());
        }
    }
}
