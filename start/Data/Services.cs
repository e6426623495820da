// The services' settings as the scene and the player prefab hold them: the store bundles, the cross-promo banners on the content server, the bank's goods and timed offers, the friends' gifts, the post office and the bot's help.
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.Server;
using UnityEngine;

namespace Start
{
    public sealed partial class GameData
    {
        /// <summary>
        /// Index i sets both the price, 0.99 + 4·i, and the amount, 50 + 250·i. So gems_small costs
        /// 0.99 for 50, and gems_big costs 4.99 for 300.
        /// </summary>
        public static readonly string[] BankTags = { "gems_small", "gems_big" };

        /// <summary>
        /// AddServices sets this field, and SetupServices reads it through data, so AddServices
        /// must run first.
        /// </summary>
        EntityData postOffice;

        partial void AddServices()
        {
            postOffice = Building("post_office", EntityCategory.Administration, 2, Items.basicCurrency, 0, 0);
            postOffice.shopPacks = new EntityBuildData[0];
            // The link below ties the Administration category to the post window on the shared
            // map-object component.
            postOffice.IndividualBehaviour = typeof(EntityPost);
            ((ComponentMapObject)Entities.Components.RequestComponent(typeof(ComponentMapObject))).Windows.Add(new ComponentMapObject.WindowLink { Category = EntityCategory.Administration, Window = typeof(UIPostInterface) });
            Place(postOffice, new Vector3(-2, 0, -20));
        }

        /// <summary>Fills the scene's service objects and the player's social parts; called once the scene's roots exist, before the profile loads.</summary>
        public static void SetupServices(GameData data)
        {
            // A BundleManager must be present in the scene; otherwise FindObjectOfType gives null
            // and the Add throws. The bundle entry is keyed on the running app's identifier.
            Object.FindObjectOfType<BundleManager>().bundleList.Add(new BundleManager.BundleDataSpecs
            {
                bundle = Application.identifier, platform = PlatformType.GOOGLE, publicMarketKey = "MIIBIjANBgkq", MarketAppID = "1000000000",
                GoogleAdsID = "ca-app-pub-0000000000000000~0000000000", GoogleAdUnitId = "ca-app-pub-0000000000000000/0000000000", AdsKeywords = "farm city",
                ForumLink = "https://www.facebook.com/groups/mimenia.city", Email = "support@mimenia.com", PostImage = "https://mimenia.com/post.png",
            });
            new GameObject("PushScheduler").AddComponent<PushScheduler>();
            // Only the path is kept, without scheme or host, and it ends in a slash, so the file
            // names can be appended directly as keys.
            var banners = new System.Uri(BannerRouterConfig.serverURL + BannerRouterConfig.folderName + "/").AbsolutePath;
            // The banner list has one newline-terminated line: an image file name, then its
            // target. The next line stores that image under the same name.
            ProfileServer.Files[banners + "banners.txt"] = System.Text.Encoding.UTF8.GetBytes("farm_town.png market://details?id=com.mimenia.farmtown\n");
            ProfileServer.Files[banners + "farm_town.png"] = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
            var bank = Object.FindObjectOfType<BankBundles>().savedList;
            // This loop makes both BankTags goods, which go to the "gems" page.
            for (int i = 0; i < BankTags.Length; i++)
                bank.Add(new VirtualGood { _tag = BankTags[i], _price = 0.99f + 4 * i, id = data.Items.bankCurrency.id, amountExpression = new Expression((50 + 250 * i).ToString()), page = "gems" });
            bank.Add(new VirtualGood { _tag = "coins_small", _price = 0.99f, id = data.Items.basicCurrency.id, amountExpression = new Expression("1000"), page = "coins" });
            // Only coins_big carries the BEST banner.
            bank.Add(new VirtualGood { _tag = "coins_big", _price = 4.99f, id = data.Items.basicCurrency.id, amountExpression = new Expression("6000"), page = "coins", showBanner = bankPromoIcons.BEST });
            bank.Add(new VirtualGood { _tag = "gems_offer", _price = 0.99f, id = data.Items.bankCurrency.id, amountExpression = new Expression("300"), page = "offer" });
            bank.Add(new VirtualGood { _tag = "gems_offer_big", _price = 2.99f, id = data.Items.bankCurrency.id, amountExpression = new Expression("1000"), page = "offer" });
            // Each offer's _tag matches a good on the "offer" page, and both offers name gems_big
            // as their base. The second starts at level 3 and adds a pay range of 1 to 100.
            Object.FindObjectOfType<SpecialOffers>().offers.AddRange(new[]
            {
                new OfferType { _tag = "gems_offer", _baseTag = "gems_big", LevelStart = 2, CheckPays = true },
                new OfferType { _tag = "gems_offer_big", _baseTag = "gems_big", LevelStart = 3, CheckPays = true, minPays = 1, maxPays = 100 },
            });

            var friends = GUIManager.Instance.GetWindow<UIFriendsInterface>();
            var icon = ((Transform)Windows.Get(Windows.Get(friends, "friendsList"), "prefab")).gameObject;
            var friendIcon = icon.GetComponent<FriendsIcon>();
            // An existing FriendsIcon is reused; one is added only when none is there.
            if (friendIcon == null) friendIcon = icon.AddComponent<FriendsIcon>();
            Prefabs.Fill(friendIcon, icon.transform);
            // All the icon's descendants are switched on, but the icon root is skipped.
            foreach (var child in icon.GetComponentsInChildren<Transform>(true)) if (child != icon.transform) child.gameObject.SetActive(true);
            ((EntityModeSwitcher)Windows.Get(friendIcon, "modeSwitcher")).ModeObjects = Enumerable.Range(0, 4).Select(i => new EntityModeSwitcher.ObjectArray()).ToArray();
            ((Component)Windows.Get(friends, "facebookButton")).transform.SetParent(Prefabs.Make<RectTransform>("Facebook Panel", friends.transform), false);
            var scroll = (UnityEngine.UI.ScrollRect)Windows.Get(friends, "scrollRect");
            scroll.content = Prefabs.Make<RectTransform>("Content", scroll.transform);
            var pool = (PooledScrollPanel)Windows.Get(GUIManager.Instance.GetWindow<UIPostInterface>(), "friendsPool");
            pool.Scroller.content = Prefabs.Make<RectTransform>("Content", pool.Scroller.transform);
            // This follows the achievements pool: make a content rect under the scroller, then
            // move the element prefab into it.
            pool.ElementPrefab.transform.SetParent(pool.Scroller.content, false);
            ((RectTransform)pool.ElementPrefab.transform).sizeDelta = new Vector2(600, 100);
            var pair = pool.ElementPrefab.AddComponent<UIPairFriend>();
            var items = new[] { Prefabs.Make<UIFriend>("Friend 0", pair.transform), Prefabs.Make<UIFriend>("Friend 1", pair.transform) };
            // Each friend's like count moves into its own new Likes Panel.
            foreach (var item in items) ((Component)Windows.Get(item, "likeCount")).transform.SetParent(Prefabs.Make<RectTransform>("Likes Panel", item.transform), false);
            Set(pair, "friendItems", items);
            var like = GUIManager.Instance.GetWindow<UILikeInterface>();
            ((Component)Windows.Get(like, "likeCount")).transform.SetParent(Prefabs.Make<RectTransform>("Likes Panel", like.transform), false);

            var root = new GameObject("Service Prefabs").transform;
            // The root stays inactive, so the player prefab and the gift prefabs made under it
            // stay inactive too.
            root.gameObject.SetActive(false);
            var player = Player.Current;
            player.PlayerPrefab = Prefabs.Make<Player>("Player", root, setup: p =>
            {
                data.SetupPlayer(p);
                // p is a Player, so only SetupQuests' player branch runs.
                data.SetupQuests(p);
                data.SetupEntities(p);
                // Each stored part whose type carries PlayerStoredMainOnlyAttribute, inherited
                // ones included, loses its whole game object. The destruction is immediate, during
                // setup.
                foreach (var part in p.GetComponentsInChildren<PlayerStored>(true))
                    if (part.GetType().IsDefined(typeof(PlayerStoredMainOnlyAttribute), true)) Object.DestroyImmediate(part.gameObject);
            }).gameObject;
            // The reward comes from the current player, not from the prefab built above.
            var reward = player.GetComponent<FriendReward>();
            reward.Prefab = Prefabs.Make<ClickerObject>("Friend Gift", root);
            // Both gift clickers get a new box collider through their private cldr field.
            Set(reward.Prefab, "cldr", reward.Prefab.gameObject.AddComponent<BoxCollider>());
            var giftBox = Prefabs.Make<ClickerObject>("Gift Box", root);
            Set(giftBox, "cldr", giftBox.gameObject.AddComponent<BoxCollider>());
            Set(reward, "giftPrefab", giftBox);
            // Friend gifts and train rewards each have a single pack: 20 basic currency for gifts,
            // 10 for train rewards.
            reward.Packs = new List<FriendReward.ItemPack> { new FriendReward.ItemPack { Rewards = { new Item(data.Items.basicCurrency, 20) } } };
            reward.PictureLinks = new[] { "https://mimenia.com/gift.png" };
            var settings = player.GetComponent<FireBaseSettings>();
            settings.TrainReward = new List<FriendReward.ItemPack> { new FriendReward.ItemPack { Rewards = { new Item(data.Items.basicCurrency, 10) } } };
            Set(settings, "daysBeforeNotification", new[] { 2, 5 });
            // This is null if AddServices has not run.
            Set(settings, "postEntityData", data.postOffice);
        }
    }
}
