/*
 * Covers the social and service features of the game: Facebook login and friends, visiting a
 * friend's town, likes, gifts, letters and friend help with a train wagon, the rating prompt,
 * Facebook Canvas purchases, analytics filtering and local push reminders. Each test drives the
 * game through simulated clicks, taps and engine time, then checks the game objects. Outside calls
 * are checked through shared static collections: canned Graph responses in FB.Graph, the log of
 * sent calls in FB.Sent, and per-user JSON records in ProfileServer.Users. The helpers are meant
 * to be chained: BootLoggedIn prepares a login with a friend list, UploadTown puts a friend's town
 * on the server, Visit enters it and Home comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using Facebook.Unity;
using Mimenia.SDK;
using Firebase.Analytics;
using Mimenia.SDK.Config;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using NativePlugin;
using Mimenia.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor runs before each test and
    /// Dispose runs after it. This keeps static game state from one test out of the next.
    /// </summary>
    public class Services : IDisposable
    {
        /// <summary>As a fresh process: the statics that outlive a boot (handlers of destroyed objects, camera blocks, running tutorials, the Facebook login) start empty.</summary>
        public Services()
        {
            // The event field is non-public, so it is reached by reflection. Setting it to null
            // drops every subscriber at once. If the field is renamed, GetField returns null and
            // the chained SetValue throws, which fails the setup of every test in this class.
            typeof(Player).GetField("OnActiveChanged", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(MapObject).GetField("routine", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Both fields are read as the non-generic IDictionary, so one loop can clear them
            // whatever their key and value types are.
            foreach (var name in new[] { "blocks", "allows" }) ((System.Collections.IDictionary)typeof(GameCamera).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            // Called only after both dictionaries are emptied, so it works from empty block and
            // allow sets.
            GameCamera.UpdateRestrictions();
            TutorialBase.Active.Clear();
            SocialManager.player = null;
            SocialManager.friends.Clear();
            // A null token means the player starts logged out. FB.Graph starts with no responses
            // and FB.Sent starts with no logged calls, so assertions on them see only what this
            // test does.
            AccessToken.CurrentAccessToken = null;
            FB.Graph.Clear();
            FB.Sent.Clear();
        }

        public void Dispose()
        {
            // Unity's bool conversion is false for a missing or destroyed object, so Dispose still
            // works when a test ended before boot or after the manager was torn down.
            if (GUIManager.Instance) GUIManager.Instance.CloseAllWindows(true);
            SocialManager.player = null;
            SocialManager.friends.Clear();
            AccessToken.CurrentAccessToken = null;
            FB.Graph.Clear();
            // Only the purchase test sets an approved Canvas purchase id. Clearing it here means a
            // later test's bank tap is not paid automatically.
            FB.Canvas.Approved = null;
        }

        /// <summary>Boots, loads the profile, reaches the level of the HUD's friends button, closes the windows and logs in to Facebook as "100" with the friends given (id, name).</summary>
        static void BootLoggedIn(params string[] friends)
        {
            // The game runs five seconds so the profile can load. Then it is raised to the level
            // at which the HUD's friends button opens its window; below that level the window
            // stays closed, as the first assertions of J51_FacebookFriends show.
            Launch.Boot();
            EngineLoop.Run(5f);
            Launch.ReachLevel(Player.FBLevel);
            var levelUp = Launch.Window<UILevelUpInterface>();
            // The loop is capped at 20 one-second steps, so it ends even if the offer never
            // appears. In that case setup simply goes on with whatever windows remain.
            for (int i = 0; i < 20 && !Launch.Window<UISuperOfferInterface>().IsOpened; i++) // the level bar fills, the level-up window waits till the others are closed, then the level's offer shows
            {
                // The level-up window is closed through its own button instead of CloseAllWindows,
                // so whatever its close button triggers also runs.
                if (levelUp.IsOpened) Launch.Click(levelUp, "closeButton");
                else GUIManager.Instance.CloseAllWindows(true);
                EngineLoop.Run(1f);
            }
            FB.Graph["/me"] = "{\"id\":\"100\",\"name\":\"Ann\",\"gender\":\"female\"}";
            // Arguments are read as (id, name) pairs, and Range runs over Length / 2 pairs, so a
            // trailing odd argument is ignored. Example: ("200", "Bob", "300", "Dan") gives two
            // entries, with ids "200" and "300", each marked installed.
            FB.Graph["/me/friends"] = "{\"data\":[" + string.Join(",", Enumerable.Range(0, friends.Length / 2).Select(i => "{\"id\":\"" + friends[2 * i] + "\",\"name\":\"" + friends[2 * i + 1] + "\",\"installed\":true}")) + "]}";
            // The token is set only after the Graph responses exist, so a login started later
            // reads the prepared profile and friend list.
            AccessToken.CurrentAccessToken = new AccessToken("100", "token-100");
            // This closes the offer window the loop waited for, so it does not cover the HUD
            // buttons the tests click next.
            GUIManager.Instance.CloseAllWindows(true);
        }

        /// <summary>The friend's game has registered the friend (level 5) and saved a town (here, a copy of this one) on the server.</summary>
        static void UploadTown(string id)
        {
            // Creates the friend's server record with an empty request object and empty likes. The
            // level of 5 is what J52_VisitAFriendsTown reads back from the friend list.
            ProfileServer.Users[id] = new System.Text.Json.Nodes.JsonObject { ["req"] = new System.Text.Json.Nodes.JsonObject(), ["likes"] = "", ["level"] = 5 };
            // The profile is saved and then read back from prefs under "data_0", which fills
            // lastLoadedData. A new Dictionary copies that data for the upload, so later loads do
            // not change what is sent.
            Player.Current.Save(true);
            ServerDataTransfer.getDataFromPref(Player.Sole, "data_0");
            // The upload is a coroutine on the current player, so it only moves forward while the
            // engine loop runs. The callers run frames or seconds after this before they rely on
            // the friend's town.
            Player.Current.StartCoroutine(ServerDataTransfer.SaveDataOnServer(id, new Dictionary<string, string>(ServerDataTransfer.lastLoadedData), new MessageArgs { { StoreParamName.USER, id } }));
        }

        /// <summary>The player opens the friends window by the HUD's friends button and taps a friend's visit button.</summary>
        static void Visit(string id)
        {
            // A pointer click on the HUD object goes through the same input path as a real tap,
            // instead of calling the button's handler directly.
            Pointer.Click(UnityEngine.Object.FindObjectOfType<FriendsButton>().gameObject);
            // GetFriend finds the row by Facebook id. On an installed friend's row, the button
            // named "inviteButton" starts the visit.
            Launch.Click(Launch.Window<UIFriendsInterface>().GetFriend(id), "inviteButton");
            // Three seconds give the friend's town time to load before the caller inspects
            // Player.Active.
            EngineLoop.Run(3f);
        }

        /// <summary>The visiting player goes home by the HUD's shop button, and closes the shop the unfinished lessons open there.</summary>
        static void Home()
        {
            Launch.Click(UIMainInterface.MainInterface, "shopButton");
            EngineLoop.Run(1f);
            // Unfinished tutorials would keep reopening windows, so they are stopped before the
            // shop is closed.
            Launch.BreakTutorials();
            Launch.Click(Launch.Window<ShopWindow>(), "closeButton");
        }

        [Fact]
        public void J51_FacebookFriends()
        {
            Launch.Play();
            // Before any login, the friend list already holds bot entries.
            Assert.Contains(SocialManager.friends, f => f.isBot);
            var friendsButton = UnityEngine.Object.FindObjectOfType<FriendsButton>().gameObject;
            var window = GUIManager.Instance.GetWindow<UIFriendsInterface>();
            Pointer.Click(friendsButton);
            // The player is still below Player.FBLevel, so the click must leave the friends window
            // closed.
            Assert.False(window.IsOpened);
            Launch.ReachLevel(Player.FBLevel);
            // The handler stores the login result. Assert.False on a bool? passes only for an
            // actual false, never for null, so this also proves the handler was called.
            bool? login = null;
            Action<bool> onLogin = ok => login = ok;
            SocialManager.OnLogin += onLogin;
            Pointer.Click(friendsButton);
            Assert.True(window.IsOpened);
            Launch.Click(window, "facebookButton");
            // The handler is removed before the assertion, so it cannot outlive this test even if
            // the assertion fails.
            SocialManager.OnLogin -= onLogin;
            Assert.False(login);
            Launch.Click(window, "closeButton");

            FB.Graph["/me"] = "{\"id\":\"100\",\"name\":\"Ann\",\"gender\":\"female\"}";
            FB.Graph["/me/friends"] = "{\"data\":[{\"id\":\"200\",\"name\":\"Bob\",\"installed\":true},{\"id\":\"201\",\"name\":\"Cid\",\"installed\":true}]}";
            AccessToken.CurrentAccessToken = new AccessToken("100", "token-100");
            Pointer.Click(friendsButton);
            Launch.Click(window, "facebookButton");
            // Five frames let the Graph callbacks for /me and /me/friends finish before the player
            // and friends are read.
            EngineLoop.RunFrames(5);
            Assert.Equal("Ann", SocialManager.player.name);
            // After an ordinal sort, the digit ids come before the remaining bot entry. So the two
            // Graph friends were added and the bot was kept, three entries in all.
            Assert.Equal(new[] { "200", "201", "James" }, SocialManager.friends.Select(f => f.FaceBookID).OrderBy(s => s));
            // Only active list entries are counted, because the list can keep inactive rows for
            // reuse.
            Assert.Equal(3, Launch.Part<GUIList>(window, "friendsList").entries.Count(e => e.gameObject.activeSelf));
            Assert.Equal("Cid", Launch.Part<Text>(window.GetFriend("201"), "name").text);
            Launch.Click(window, "addButton");
            // The add button sends an app request that asks friends for help.
            Assert.Contains("AppRequest Please Help!", FB.Sent);
            Launch.Click(window, "closeButton");

            var settings = GUIManager.Instance.GetWindow<UISettingsInterface>();
            Launch.Click(UIMainInterface.MainInterface, "settingsButton");
            // While logged in, the settings window's Facebook button logs out. Both the SDK state
            // and SocialManager's flag must go false.
            Launch.Click(settings, "facebookButton");
            Assert.False(FB.IsLoggedIn);
            Assert.False(SocialManager.facebookLoggedIn);
            // The token is restored before the second click, so the same settings button now logs
            // back in.
            AccessToken.CurrentAccessToken = new AccessToken("100", "token-100");
            Launch.Click(UIMainInterface.MainInterface, "settingsButton");
            Launch.Click(settings, "facebookButton");
            EngineLoop.RunFrames(5);
            Assert.True(SocialManager.facebookLoggedIn);
            Assert.Equal("Ann", SocialManager.player.name);

            // Adding the maximum experience at once triggers a level-up. The level-up window's
            // reward button must share a link while logged in.
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, PlayerExperience.maxExp, null, StatisticTag.NONE);
            EngineLoop.Run(3f);
            var levelUp = GUIManager.Instance.GetWindow<UILevelUpInterface>();
            Assert.True(levelUp.IsOpened);
            Launch.Click(levelUp, "takeRewardButton");
            Assert.Contains(FB.Sent, s => s.StartsWith("ShareLink"));
        }

        [Fact]
        public void J52_VisitAFriendsTown()
        {
            // Two friends are listed, but only "300" gets an uploaded town. "200" is the case
            // where a friend has no town on the server.
            BootLoggedIn("200", "Bob", "300", "Dan");
            UploadTown("300");
            // Login happens after the upload is started. The five seconds that follow let both the
            // upload coroutine and the login callbacks complete.
            SocialManager.FacebookLogin();
            EngineLoop.Run(5f);
            Visit("200");
            // Visiting a friend with no town shows the missing-friend dialog once the friends
            // window closes. The current player stays active, so no visit took place.
            Launch.Click(Launch.Window<UIFriendsInterface>(), "closeButton");
            EngineLoop.Run(1f);
            var dialog = GUIManager.Instance.GetWindow<UIDialog>();
            Assert.True(dialog.IsOpened);
            Assert.Equal("friend_missing".Localize(), dialog.DialogText.text);
            Assert.Same(Player.Current, Player.Active);
            dialog.Close();

            // The friend's level comes from the server record written by UploadTown, not from the
            // Graph data.
            Assert.Equal(5, SocialManager.friends.Find(f => f.FaceBookID == "300").level);
            Visit("300");
            Assert.Equal("300", Player.Active.UserId);
            Assert.True(Player.Active.Loaded);
            var like = GUIManager.Instance.GetWindow<UILikeInterface>();
            Assert.True(like.IsOpened);
            Pointer.Click(Launch.Part<Button>(like, "likeButton").gameObject);
            EngineLoop.RunFrames(3);
            // The like button writes the visitor's id into the friend's likes field on the server,
            // within three frames.
            Assert.Equal("100", (string)ProfileServer.Users["300"]["likes"]);
            EngineLoop.Run(1f);
            var yards = Player.Active.Entities.GetEntities<EntityYard>();
            // The friend's town is a copy of this one, so it has the same two yards, each with
            // animals that have view objects.
            Assert.Equal(2, yards.Count);
            Assert.All(yards, y => Assert.True(y.Units.Count > 0 && y.Units.All(a => a.ViewObject != null)));
            Assert.NotEmpty(Player.Active.Entities.GetEntities<EntityCitizen>());
            Assert.All(Player.Active.Entities.GetEntities<EntityCitizen>(), c => Assert.NotNull(c.ViewObject));

            Home();
            Assert.Same(Player.Current, Player.Active);
            Assert.False(like.IsOpened);
            EngineLoop.Run(3f);
            // After returning home, citizens have views again, and the girl and the cat exist
            // exactly once, so the visit left no duplicates behind.
            Assert.All(Player.Current.Entities.GetEntities<EntityCitizen>(), c => Assert.NotNull(c.ViewObject));
            Assert.Single(Player.Current.Entities.GetEntities<EntityGirl>());
            Assert.Single(Player.Current.Entities.GetEntities<EntityCat>());
        }

        [Fact]
        public void J57_AdsAndPromotion()
        {
            Launch.Play(7f);
            // No reward video is ready, so the free-crystal button falls back to the offer wall.
            // With nothing cached, it shows a floating "No internet connection" text.
            Assert.False(AdsMimenia.RewardVideoReady());
            Launch.Click(UIMainInterface.MainInterface, "freeCrystallButton");
            Assert.False(TapjoyMimenia.OffersCached);
            Assert.True(SoaringText.instance.IsActive());
            Assert.Equal("No internet connection", Launch.Part<Text>(SoaringText.instance, "text").text);

            // Reaching level 10 and returning to the game brings the daily bonus. Taking it leads
            // to the rating window.
            Launch.ReachLevel(10);
            Launch.Return();
            EngineLoop.Run(8f);
            Launch.Click(Launch.Window<UIDailyBonus>(), "takeButton");
            EngineLoop.Run(1f);
            var vote = Launch.Window<UIVoteInterface>();
            Assert.True(vote.IsOpened);
            // OpenedURLs is cleared first, so Last() is the URL opened by the next click and not
            // one opened earlier.
            Application.OpenedURLs.Clear();
            Launch.Click(vote, "reportButton");
            Assert.StartsWith("mailto:support@mimenia.com?subject=", Application.OpenedURLs.Last());
            Launch.Click(vote, "voteButton");
            // The rate button opens the app's own store page, built from Application.identifier,
            // and closes the window.
            Assert.Equal("market://details?id=" + Application.identifier, Application.OpenedURLs.Last());
            Assert.False(vote.IsOpened);
        }

        /// <summary>The player opens the bank on its gems page from the HUD and taps the card of a bundle.</summary>
        static void BuyInBank(VirtualGood good)
        {
            Launch.Click(UIMainInterface.MainInterface, "addCrystalButton");
            EngineLoop.Run(2f);
            var bank = Launch.Window<UIBank>();
            // IndexOf gives the bundle's position among the bundles of its page, and the same
            // position is taken among the bank's active entries. Example: the third bundle of the
            // gems page clicks the third active card. A bundle that is not in that page's list
            // gives -1, and ElementAt then throws ArgumentOutOfRangeException.
            Pointer.Click(Launch.Part<GUIList>(bank, "items").entries.Where(e => e.gameObject.activeSelf).ElementAt(BankBundles.list.FindAll(b => b.page == good.page).IndexOf(good)).gameObject);
            // Two frames let the purchase flow react to the click before the caller checks the
            // balance.
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void J58_PurchasesBackendStoreConfigLicence()
        {
            Launch.Play();
            // Checks only the start of the configured store key and that the licence check reports
            // false in this environment.
            Assert.Equal("MIIBIjANBgkq", BundleManager.publicMarketKey);
            Assert.False(NativeTools.isLegal);
            int gems = Player.Current.Items.Gems.Count;
            var good = BankBundles.getByTag("gems_small");
            BuyInBank(good);
            // Without a Facebook token the tap buys nothing: the gem balance is unchanged and no
            // purchase is counted.
            Assert.Equal(gems, (int)Player.Current.Items.Gems.Count);
            Assert.Equal(0, BankBundles.BuyCount);

            AccessToken.CurrentAccessToken = new AccessToken("100", "token-100");
            // The Canvas payment is approved with this purchase id, so the next bank tap completes
            // a purchase.
            FB.Canvas.Approved = "purchase-1";
            BuyInBank(good);
            // The small gem bundle adds 50 gems. Buyed returns the bought bundle's tag, and BuySum
            // is 1 after one purchase.
            Assert.Equal(gems + 50, (int)Player.Current.Items.Gems.Count);
            Assert.Equal(good.tag, BankBundles.Buyed());
            Assert.Equal(1, BankBundles.BuySum);
            // After delivery, the purchase is consumed through a Graph POST that carries the
            // current access token.
            Assert.Contains("POST /purchase-1/consume?access_token=token-100", FB.Sent);
            // The first logged payment call starts with the four characters "Pay ". Substring(4)
            // drops them, which leaves the product id: the bundle tag, a dot, and the app
            // identifier.
            Assert.Equal("gems_small." + Application.identifier, FB.Sent.First(s => s.StartsWith("Pay")).Substring(4));
            // A second approved purchase raises both BuyCount and BuySum to 2.
            FB.Canvas.Approved = "purchase-2";
            BuyInBank(good);
            Assert.Equal(2, BankBundles.BuyCount);
            Assert.Equal(2, BankBundles.BuySum);
        }

        [Fact]
        public void J59_Analytics()
        {
            Launch.Boot();
            EngineLoop.Run(5f);
            // Events logged during boot are cleared, so only the calls below are counted.
            FirebaseAnalytics.Events.Clear();
            // Three calls follow that must log nothing to Firebase: an admin gem grant, a vote
            // request and a city rename.
            Player.Current.Items.AddItem(ItemDatabase.instance.bankCurrencyId, 5, null, StatisticTag.ADMIN, ProcessMethod.NoCheck);
            Statistics.VoteRequest();
            Statistics.CityRenamed();
            Assert.Empty(FirebaseAnalytics.Events);
            Statistics.UserStuck("wheat");
            // Single() fails if UserStuck logged no event or more than one. The event name joins
            // "user_stuck_" with the item name.
            Assert.Equal("user_stuck_wheat", FirebaseAnalytics.Events.Single().Key);
        }

        [Fact]
        public void J60_LocalPushReminders()
        {
            Launch.Play();
            Launch.Buy("bakery", 1, new Vector3(4.5f, 0, 10.5f));
            // Pausing the app schedules exactly one reminder, the "build" reminder for the bakery
            // under construction, and it fires later than the current game time.
            EngineLoop.Pause(true);
            var reminder = LocalNotifications.Scheduled.Single();
            Assert.Equal("build", reminder.Id);
            Assert.True(reminder.FireTime > Clocks.time);
            // Resuming the app removes every scheduled reminder.
            EngineLoop.Pause(false);
            Assert.Empty(LocalNotifications.Scheduled);
        }

        [Fact]
        public void J53_GiftsLettersAndFriendHelp()
        {
            BootLoggedIn("300", "Dan");
            UploadTown("300");
            // The player's own server record holds one pending request: a letter from "300", dated
            // now, with state "2". Login is expected to turn it into a gift.
            ProfileServer.Users["100"] = new System.Text.Json.Nodes.JsonObject { ["likes"] = "", ["req"] = new System.Text.Json.Nodes.JsonObject
            {
                ["post_300"] = new System.Text.Json.Nodes.JsonObject { ["entity"] = "post_300", ["sender"] = "300", ["date"] = Clocks.UnixTime, ["state"] = "2" },
            } };
            SocialManager.FacebookLogin();
            EngineLoop.RunFrames(5);
            var coins = (int)Player.Current.Items.Coins.Count;
            // Tapping the gift adds 20 coins and deletes the request from the server record.
            Launch.Tap(FriendReward.Instance.GetGift("300").transform);
            Assert.Equal(coins + 20, (int)Player.Current.Items.Coins.Count);
            Assert.False(((System.Text.Json.Nodes.JsonObject)ProfileServer.Users["100"]["req"]).ContainsKey("post_300"));

            Visit("300");
            // On the first visit, the friend's town has a reward to collect. Exactly one clicker
            // can be tapped by a visitor.
            Assert.True(FriendReward.Instance.CanCollectReward("300"));
            Launch.Tap(ClickerObject.Existing.Single(c => c.ClickableForOtherPlayer).transform);
            EngineLoop.Run(3f);
            // Collecting the friend reward adds another 20 coins, uses up the reward and sends a
            // feed share about that friend.
            Assert.Equal(coins + 40, (int)Player.Current.Items.Coins.Count);
            Assert.False(FriendReward.Instance.CanCollectReward("300"));
            Assert.Contains("FeedShare 300", FB.Sent);
            Home();
            // The bot's gift can be taken at home as well and is worth the same 20 coins.
            Launch.Tap(FriendReward.Instance.GetGift("James").transform);
            Assert.Equal(coins + 60, (int)Player.Current.Items.Coins.Count);
            Visit("300");
            // On a second visit, no clicker is left for the visitor, because the reward was
            // already taken.
            Assert.DoesNotContain(ClickerObject.Existing, c => c.ClickableForOtherPlayer);
            Home();

            var post = Player.Current.Entities.GetEntity<EntityPost>();
            // FireBaseSettings reports the post office as built, and tapping it opens the letters
            // window.
            Assert.True(FireBaseSettings.Instance.PostIsBuilt);
            var window = GUIManager.Instance.GetWindow<UIPostInterface>();
            Launch.Scroll(post.ViewObjectWorldPosition);
            Launch.TapUntil(post, () => window.IsOpened);
            // Three letters are shown before sending.
            Assert.Equal("3", Launch.Part<Text>(window, "lettersCount").text);
            // Rows are keyed by the name shown on them. ToDictionary throws if two friends show
            // the same name.
            var friends = window.GetComponentsInChildren<UIFriend>().ToDictionary(f => Launch.Part<Text>(f, "name").text);
            Launch.Click(friends["Dan"], "sendButton");
            EngineLoop.RunFrames(5);
            // Sending a letter to one friend lowers the count to 2, shows the sent icon on that
            // row, and writes a post request from "100" into the friend's server record.
            Assert.Equal("2", Launch.Part<Text>(window, "lettersCount").text);
            Assert.True(Launch.Part<GameObject>(friends["Dan"], "leterSentIcon").activeSelf);
            Assert.Equal("100", (string)ProfileServer.Users["300"]["req"]["post_100"]["sender"]);
            Launch.Click(window, "closeButton");
            // Reopening the window still shows 2 letters, so the sent letter was not counted back.
            Launch.TapUntil(post, () => window.IsOpened);
            Assert.Equal("2", Launch.Part<Text>(window, "lettersCount").text);
        }

        [Fact]
        public void J53_FriendHelpWithAWagon()
        {
            BootLoggedIn("300", "Dan");
            Launch.BreakTutorials();
            SocialManager.FacebookLogin();
            EngineLoop.RunFrames(5);
            var items = Player.Current.Items;
            var railway = Player.Current.Entities.GetEntity<EntityRailway>();
            var train = railway.Trains.Single();
            // Tapping the broken railway opens its repair window, and OK repairs it. The bubble
            // button then buys the train.
            Launch.TapUntil(railway, () => Launch.Window<UIDefaultNeedItem>().IsOpened);
            Launch.Click(Launch.Window<UIDefaultNeedItem>(), "okButton");
            Pointer.Click(train.ViewObject.BubbleNode.GetComponentInChildren<BubbleButton>().gameObject);
            Launch.Click(Launch.Window<UIBuyTrain>(), "okButton");
            EngineLoop.Run(3f);
            var carriage = train.Train.Carriages[0];
            // The first tap on the arrived carriage collects the arrival reward. Eight seconds
            // later the train has its requests.
            Launch.Tap(carriage.transform);
            EngineLoop.Run(8f);
            // The carriage id is the key the help request is stored under in both users' server
            // records.
            var id = carriage.GetID();
            var wanted = train.Requests[0].Item;
            // The player is given one letter, because asking friends for help costs one. After the
            // help click the letter count must be 0.
            items.AddItem(items.Letters.id, 1, null, StatisticTag.NONE, ProcessMethod.NoCheck);
            Launch.Tap(carriage.transform);
            var need = GUIManager.Instance.GetWindow<UINeedResourcesInterface>();
            Assert.True(need.IsOpened && need.helpButton.gameObject.activeSelf);
            Launch.Click(need, "helpButton");
            EngineLoop.RunFrames(3);
            Assert.False(need.IsOpened);
            Assert.Equal(0, (int)items.Letters.Count);
            // Asking for help writes state "1" under the carriage id into the player's own server
            // record and shows the waiting-for-friends marker on the carriage.
            Assert.Equal("1", (string)ProfileServer.Users["100"]["req"][id]["state"]);
            Assert.True(carriage.friendsState.activeSelf);

            UploadTown("300");
            // DeepClone is needed because a System.Text.Json node can belong to only one parent.
            // Assigning the same node to a second record would throw InvalidOperationException.
            ProfileServer.Users["300"]["req"][id] = ProfileServer.Users["100"]["req"][id].DeepClone();
            // The visitor gets exactly the wanted items, so tapping the friend's carriage can fill
            // it.
            items.AddItem(wanted.id, wanted.Count, null, StatisticTag.NONE, ProcessMethod.NoCheck);
            Visit("300");
            var coins = (int)items.Coins.Count;
            Launch.Tap(Player.Active.Entities.GetEntity<EntityTrain>().Train.Carriages[0].transform);
            EngineLoop.RunFrames(3);
            // Helping in the friend's town sets the request state to "2", records "100" as sender,
            // and pays the helper 10 coins.
            Assert.Equal("2", (string)ProfileServer.Users["300"]["req"][id]["state"]);
            Assert.Equal("100", (string)ProfileServer.Users["300"]["req"][id]["sender"]);
            Assert.Equal(coins + 10, (int)items.Coins.Count);

            // Simulates the friend's help coming back: the player's own record now shows the
            // request done by "300".
            ProfileServer.Users["100"]["req"][id] = new System.Text.Json.Nodes.JsonObject { ["entity"] = id, ["sender"] = "300", ["date"] = Clocks.UnixTime, ["state"] = "2" };
            Home();
            EngineLoop.Run(2f); // the train comes in
            train = Player.Current.Entities.GetEntity<EntityTrain>();
            Assert.True(train.Train.Carriages[0].friendsDone.activeSelf);
            // Fills the barn to its limit: the difference between capacity and stored count is
            // added. Example: a capacity of 50 with 30 stored adds 20. The request is then
            // completed without the player giving items.
            items.AddItem(wanted.id, items.MaxCapacity - items.StorageItemsCount(), null, StatisticTag.NONE, ProcessMethod.NoCheck); // the barn is full
            var have = items.ItemCount(wanted.id);
            Launch.Tap(train.Train.Carriages[0].transform);
            Assert.True(train.Requests[0].IsComplete);
            // The barn count of the wanted item is unchanged, and no need window opens, so the
            // friend's help completed the request. Its server entry is removed.
            Assert.Equal(have, items.ItemCount(wanted.id));
            Assert.False(need.IsOpened);
            Assert.False(((System.Text.Json.Nodes.JsonObject)ProfileServer.Users["100"]["req"]).ContainsKey(id));
        }
    }
}
