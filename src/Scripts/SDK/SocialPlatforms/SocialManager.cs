/*
 * Keeps the signed-in user's Facebook profile and friend list as static state on a per-player
 * component, and saves and restores them through Serialize and Deserialize. After player data
 * loads, OnAfterLoaded starts the SDK on the first load and requests friends. Login, GetMyInfo and
 * GetFriends then fill `player` and `friends`, and Load merges friend JSON by id and adds a bot
 * entry at the front if it is missing. Friend profiles are fetched one coroutine at a time through
 * CheckLoad and ProfileLoader, and avatars come from a disk cache or a download and are then
 * masked to rounded corners. The nested SocialData holds each person's fields, likes and gifts,
 * and reports changes through OnGlobalFriendUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Facebook.Unity;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK.SocialPlatforms {
    [PlayerStoredMainOnly]
    public class SocialManager : PlayerStored {
        #region Static properties

        /// <summary>
        /// Static, so every instance and static method sees the same entries. Deserialize clears
        /// and refills it, Load merges into it, and AddBot puts the bot at index 0 when it has to
        /// create it.
        /// </summary>
        public static readonly List<SocialData> friends = new List<SocialData>();

        /// <summary>
        /// Bot entry found or created by AddBot; its fixed id is what isBot checks for.
        /// </summary>
        public static SocialData james;

        #endregion

        private static SocialManager _instance;

        /// <summary>
        /// Returns the user id from the current SDK access token. With no token it sends a notice
        /// through WebGLGateway and falls back to the stored profile's FaceBookID, or to an empty
        /// string when no profile is loaded.
        /// </summary>
        public static string id {
            get {
                if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.UserId != null) {
                    return AccessToken.CurrentAccessToken.UserId;
                } else {
                    WebGLGateway.SendMsg("Empty AT", "MimeniaEvt");
                    return player == null ? string.Empty : player.FaceBookID;
                }
            }
        }

        public const string NameShort = "sm";

        public const string NameFull = "SocialManager";

        #region Static events

        public delegate void EventHandler();

        public static event Action<bool> OnLogin;

        public static event Action<List<SocialData>> OnFriendsLoaded;

        #endregion

        public static string basePath;

        /// <summary>
        /// Fetched from the component on Player.Current on first use and then cached; if that
        /// component is destroyed, Unity's null check makes the next access look it up again.
        /// </summary>
        public static SocialManager instance {
            get {
                if (_instance == null) {
                    _instance = Player.Current.GetComponent<SocialManager>();
                }
                return _instance;
            }
        }

        public override string GetNameShort() {
            return NameShort;
        }

        public override string GetNameFull() {
            return NameFull;
        }

        #region base methods

        public static SocialData player;

        /// <summary>
        /// When the active player is the current one this is the local profile. Otherwise it is the
        /// friend whose FaceBookID equals the active player's UserId, or null when none matches.
        /// </summary>
        public static SocialData ActiveFriend {
            //Находит активного друга
            get {
                if (Player.Active.IsCurrent()) {
                    return player;
                }
                return friends.Find(f => f.FaceBookID.Equals(Player.Active.UserId));
            }
        }

        /// <summary>
        /// True only once a profile exists with a non-empty id; FacebookLogout sets `player` to
        /// null, which turns this false.
        /// </summary>
        public static bool facebookLoggedIn =>
            //Залогинен ли под Facebook
            player != null && !string.IsNullOrEmpty(player.FaceBookID);

        #endregion

        /// <summary>
        /// Builds the avatar cache folder path under persistent data with backslashes stripped,
        /// then subscribes to the player-loaded and mediator events that drive friend loading and
        /// updates.
        /// </summary>
        private void Awake() {
            basePath = $"{Application.persistentDataPath}/{"FBTextures"}".Replace("\\", string.Empty).Trim();
            Player.OnAfterLoaded += OnAfterLoaded;
            UsersMediator.OnInfoLoaded += OnInfoLoaded;
            UsersMediator.OnLikesLoaded += OnLikesLoaded;
        }

        /// <summary>
        /// Checks the local profile first and then the friend list, and returns null when neither
        /// matches. `player` and pFaceBookID must both be non-null, because the comparison reads
        /// player.FaceBookID first.
        /// </summary>
        SocialData getUser(string pFaceBookID) {
            if (pFaceBookID.Equals(player.FaceBookID)) {
                return player;
            }
            var Find = friends.Find(f => f.FaceBookID.Equals(pFaceBookID));
            return Find ?? null;
        }

        /// <summary>
        /// Replaces the likes of whichever known user the id belongs to; ids that match no known
        /// user are ignored.
        /// </summary>
        void OnLikesLoaded(string pFaceBookID, string pData) {
            var Find = getUser(pFaceBookID);
            Find?.UpdateLikes(pData);
        }

        /// <summary>
        /// Uses the same lookup as OnLikesLoaded but passes a JSON snapshot to UpdateData.
        /// </summary>
        void OnInfoLoaded(string pFaceBookID, JsonObject pData) {
            var Find = getUser(pFaceBookID);
            Find?.UpdateData(pData);
        }

        /// <summary>
        /// Only the first load stores the flag and starts the SDK. Every load, first or not, asks
        /// for friends; without a login that request only makes sure the bot is present.
        /// </summary>
        void OnAfterLoaded(Player pPlayer, bool pFirstLoad) {
            //Вызывается при после загрузки данных игрока
            if (pFirstLoad) {
                _FirstLoad = pFirstLoad;
                Init();
            }
            GetFriends(); //автоматическая загрузка друзей
        }

        /// <summary>
        /// FB.Init calls OnFBInitComplete once the SDK is ready.
        /// </summary>
        public static void Init() {
            //Инициализация Facebook
            FB.Init(OnFBInitComplete);
        }

        /// <summary>
        /// Writes all friends under "friends", and the local profile under "pl" when one exists;
        /// Deserialize reads back the same two keys.
        /// </summary>
        public override JsonObject Serialize() {
            //Вызывается при сохранении
            JsonObject data = new JsonObject();
            JsonArray flist = new JsonArray();
            foreach (SocialData f in friends) {
                flist.Add(f.Serialize());
            }
            data.Add("friends", flist);
            if (player != null) data["pl"] = player.Serialize();

            return data;
        }

        /// <summary>
        /// Stops each friend's running avatar coroutine and releases its loaded texture.
        /// Deserialize calls this before clearing the list so that old textures are released first.
        /// </summary>
        private void OnDestroy() {
            foreach (var sd in friends) {
                sd.Destroy(this);
            }
        }

        /// <summary>
        /// Runs only for the current player. Null data or a missing "friends" key leaves the friend
        /// list empty, with no bot added, and a missing "pl" leaves `player` as it was. Load is
        /// called with fromSave true, so it adds the bot but raises no OnFriendsLoaded.
        /// </summary>
        public override void Deserialize([CanBeNull] JsonObject _data) {
            if (!Player.IsCurrent()) {
                return;
            }
            OnDestroy();
            friends.Clear();
            JsonArray flist = _data?.Get<JsonArray>("friends");
            if (flist != null) {
                Load(flist, true);
            }

            JsonObject pl = _data?.Get<JsonObject>("pl");
            if (pl != null) {
                player = new SocialData();
                player.Parse(pl);
            }
        }

        #region Facebook Connect
        /// <summary>
        /// Fetches the user's own info and friends only when a session already exists and this init
        /// came from a first load. The flag is cleared afterwards in either case, so later inits do
        /// nothing here.
        /// </summary>
        private static void OnFBInitComplete() {
            //Вызывается после старта Facebook SDK
            if (FB.IsLoggedIn && _FirstLoad) {
                GetMyInfo();
                GetFriends();
            }
            _FirstLoad = false;
        }

        /// <summary>
        /// Saves the player before the login dialog opens. Errors and cancelled logins raise
        /// OnLogin(false). On success the optional callback runs first, then OnFBLogin raises
        /// OnLogin(true) and refreshes the profile and friends.
        /// </summary>
        public static void FacebookLogin(InitDelegate callback = null) {
            //Вход в Facebook по желанию пользователя
            Player.Current.Save(false, false);
            FB.LogInWithReadPermissions(new[] {"public_profile", "user_friends"},
                result => {
                    if (result.Error != null) {
                        Debug.LogError(result.Error);
                        OnLogin.Execute(false);
                    } else if (FB.IsLoggedIn) {
                        callback?.Invoke();
                        OnFBLogin();
                    } else {
                        OnLogin.Execute(false);
                    }
                });
        }

        /// <summary>
        /// Set by OnAfterLoaded on the first player load and reset by OnFBInitComplete.
        /// </summary>
        private static bool _FirstLoad = false;

        static void OnFBLogin() {
            OnLogin.Execute(true);
            GetMyInfo();
            GetFriends();
        }

        /// <summary>
        /// Errors and empty replies are dropped without notice. On success it creates the profile
        /// if needed, parses into it and saves. Gender and birthday are passed on to BannerRouter
        /// and Statistics only when they are non-empty.
        /// </summary>
        private static void GetMyInfo() {
            FB.API("/me?fields=id,birthday,name,gender", HttpMethod.GET, result => {
                if (!string.IsNullOrEmpty(result.Error) || string.IsNullOrEmpty(result.RawResult)) return;

                var data = JsonObject.FromJson(result.RawResult);

                if (player == null) player = new SocialData();

                player.Parse(data);
                Player.Current.Save(false, false);
                
                if (!string.IsNullOrEmpty(player.gender)) {
                    BannerRouter.BannerRouter.SetEvent(RouterEvent.SEX, player.gender);
                    Statistics.SetGender(player.gender);
                }

                if (!string.IsNullOrEmpty(player.bdate)) {
                    BannerRouter.BannerRouter.SetEvent(RouterEvent.BDATE, player.bdate);
                    Statistics.SetBDate(player.bdate);
                }
            });
        }

        /// <summary>
        /// Indexed by FriendSelectionType: PLAYERS (1) and NON_PLAYERS (2) pick the two filter
        /// strings. Index 0 is not read, because ALL adds no filter.
        /// </summary>
        static private readonly string[] FriendFilterTypes = {"None (default)", "app_users", "app_non_users"};

        public enum FriendSelectionType {
            ALL = 0,
            PLAYERS = 1,
            NON_PLAYERS = 2
        }
        
        /// <summary>
        /// A _max of zero or less passes null as the recipient limit, while _max 5 passes 5. ALL
        /// sends null filters, and the other two types send a one-item list taken from
        /// FriendFilterTypes.
        /// </summary>
        public static void FriendSelector(string _title, string _message, int _max = -1, FriendSelectionType _selectionType = FriendSelectionType.NON_PLAYERS) {
            var vMax = _max > 0 ? (int?)_max : null;

            List<object> vFilters = new List<object>();
            if (_selectionType != FriendSelectionType.ALL)
                vFilters.Add(FriendFilterTypes[(int)_selectionType]);

            FB.AppRequest(
                message: _message,
                filters: vFilters.Count > 0 ? vFilters : null,
                maxRecipients: vMax,
                data: "{}",
                title: _title
            );
        }

        /// <summary>
        /// Joins friend ids with commas in reverse list order. For example, friends [bot, A, B]
        /// give "B,A," followed by the bot id. An empty list gives an empty string.
        /// </summary>
        public static string FriendIDs {
            get {
                string s = string.Empty;
                for (int i = friends.Count - 1; i >= 0; i--) {
                    s += ((string.IsNullOrEmpty(s) ? string.Empty : ",") + friends[i].FaceBookID);
                }
                return s;
            }
        }

        /// <summary>
        /// With a session, requests up to 500 friends with the listed fields and merges the "data"
        /// array through Load; an error is logged and ends the session. Without a session it only
        /// makes sure the bot exists.
        /// </summary>
        private static void GetFriends() {
            //Запрашивает список друзей, которые поставили эту игру
            if (FB.IsLoggedIn) {
                FB.API("/me/friends?limit=500&fields=installed,id,birthday,name,email,gender", HttpMethod.GET, result => {
                        if (!string.IsNullOrEmpty(result.Error)) {
                            Debug.LogError("FB Friends error: " + result.Error);
                            FacebookLogout();
                            return;
                        }
                        var data = JsonObject.FromJson(result.RawResult);
                        if (data.ContainsKey("data")) {
                            Load((JsonArray)data["data"], false);
                        }
                    }
                );
            } else {
                AddBot();
            }
        }

        /// <summary>
        /// Sends a request with a fixed message when logged in, saving first. Otherwise it starts
        /// the login flow, and this method sends nothing after that login.
        /// </summary>
        public static void AppRequest() {
            if (FB.IsLoggedIn) {
                Player.Current.Save(false, false);
                FB.AppRequest(
                    "Please Help!"
                );
            } else {
                FacebookLogin();
            }
        }

        /// <summary>
        /// Ends the SDK session and drops the local profile; the entries in `friends` stay in the
        /// list.
        /// </summary>
        public static void FacebookLogout() {
            FB.LogOut();
            player = null;
        }
        #endregion

        #region FacebookPost
        /// <summary>
        /// Does nothing without a session. Otherwise it saves, then shares the forum link with a
        /// localized title formatted with the level and with the post image; ShareResultCall
        /// handles the result.
        /// </summary>
        public static void FacebookPostLevelUp(int level) {
            //Запрос публикации в сообщество о повышения уровня
            if (!FB.IsLoggedIn) return;
            Player.Current.Save(false, false);
            FB.ShareLink(new Uri(BundleManager.forumLink),
                    string.Format(Language.Get("lvl_up_post_title"), level),
                    Language.Get("lvl_up_post"), new Uri(BundleManager.PostImage),
                    callback: ShareResultCall);
        }

        /// <summary>
        /// Posts a localized reminder to the given user's feed and only logs the raw result.
        /// </summary>
        public static void FacebookPostFriendReminder(string userId) {
            if (!FB.IsLoggedIn) return;
            FB.FeedShare(userId, new Uri(BundleManager.forumLink), Language.Get("friendRemindName"),
                Language.Get("friendRemindCaption"), Language.Get("friendRemindDescription"), new Uri(BundleManager.PostImage), null,
                _result => Debug.Log(_result.RawResult));
        }

        /// <summary>
        /// Checks two Android packages in order and opens a page link in the first one installed.
        /// isOpening is set only when neither package is present, so the return is true when a link
        /// was opened and false otherwise.
        /// </summary>
        public static bool TryOpenGroupFBApp() {
            bool isOpening = false;
            string package = "com.facebook.katana";
            string package2 = "com.facebook.lite";
            if (CheckPackageAppIsPresent(package)) {
                Application.OpenURL("fb://page/100000000000000");
            } else if (CheckPackageAppIsPresent(package2)) {
                Application.OpenURL("fblite://page/100000000000000");
            } else {
                //No facebook app installed
                isOpening = true;
            }

            return !isOpening;
        }

        /// <summary>
        /// Walks the installed-package list through the Android Java bridge and compares each name
        /// exactly with _package. Because it relies on Android classes, it needs an Android player.
        /// </summary>
        static bool CheckPackageAppIsPresent(string _package) {
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
            int num = appList.Call<int>("size");
            for (int i = 0; i < num; i++) {
                AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);
                string packageNew = appInfo.Get<string>("packageName");
                if (packageNew.CompareTo(_package) == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// On a share error, asks for publish permissions and, if that reply has raw text, posts
        /// the level-up again with the current player's level.
        /// </summary>
        static void ShareResultCall(IResult results) {
            if (!string.IsNullOrEmpty(results.Error)) {
                FB.LogInWithPublishPermissions(null,
                    result => {
                        if (!string.IsNullOrEmpty(result.RawResult)) {
                            FacebookPostLevelUp(Player.Current.level);
                        }
                    });
            }
        }
        #endregion

        #region functions
        public static string UnicodeToCharacter(string inStr) {
            //Функция перевода кода из Facebook в читабельный
            string retVal = inStr;
            if (Regex.Match(inStr, @".*\\u.*").Success) {
                Regex reg = new Regex(@"\\[uU]([0-9A-Fa-f]{4})");
                retVal = reg.Replace(retVal,
                    match => ((char)int.Parse(match.Value.Substring(2), NumberStyles.HexNumber)).ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Takes the id from "id", from a key that starts with a quote, or from "uid". A known id
        /// updates that friend in place, and a new id is parsed into a new entry appended to the
        /// list. Null entries are skipped.
        /// </summary>
        public static void Load(JsonArray data, bool fromSave) {
            //Загружает друзей из Facebook или из сохранения.
            if (data == null) return;
            foreach (JsonObject obj in data) {
                if (obj == null) continue;

                string id;
                if (obj.ContainsKey("id")) {
                    id = obj["id"].ToString();
                } else if (obj.ContainsKey("\"id")) {
                    id = obj["\"id"].ToString();
                } else if (obj.ContainsKey("uid")) {
                    id = obj["uid"].ToString();
                } else {
                    id = data.ToString();
                }

                if (id != string.Empty) {
                    SocialData p = friends.Find(sd => sd.FaceBookID.Equals(id));
                    if (p == null) {
                        p = new SocialData();
                        p.Parse(obj);
                        friends.Add(p);
                    } else {
                        p.Parse(obj);
                    }
                }
            }
            // The bot is ensured after every merge. Listeners then get OnFriendsLoaded with the
            // whole list, but only when the data did not come from a save.
            AddBot();
            if (!fromSave)
                OnFriendsLoaded.Execute(friends);
        }

        /// <summary>
        /// Reuses the entry that has the bot id if there is one; otherwise it creates that entry at
        /// level 25 with no photo and inserts it at index 0. Repeated calls therefore add only one
        /// bot.
        /// </summary>
        private static void AddBot() {
            james = friends.Find(f => f.FaceBookID.Equals("James"));
            if (james == null) {
                james = new SocialData() {FaceBookID = "James", gender = "male", name = "James Salevan", level = 25, photo = string.Empty};
                friends.Insert(0, james);
            }
        }

        #endregion

        #region Profiles

        /// <summary>
        /// An Unavailable profile gets lastLoadTime -1, which marks it for CheckLoad. An Available
        /// profile only logs, and WaitingForResponse leaves the entry unchanged. In every case
        /// CheckLoad then runs on the shared instance.
        /// </summary>
        public static void DownLoadProfile(SocialData pData) {
            switch (pData.Status) {
                case SocialData.SaveStatus.Available:
                    Debug.LogError("Alredy loaded ");
                    break;
                case SocialData.SaveStatus.Unavailable:
                    pData.lastLoadTime = -1;
                    break;
                case SocialData.SaveStatus.WaitingForResponse:
                    break;
                default:
                    Debug.LogError("unknown state: " + pData.Status);
                    break;
            }
            instance.CheckLoad();
        }

        /// <summary>
        /// Handle of the single profile-loading coroutine; CheckLoad stops it before starting
        /// another.
        /// </summary>
        private Coroutine _loader;

        /// <summary>
        /// Returns at once if any friend started loading less than 15 Clocks.time units ago: a
        /// start at 100 still blocks at 110, but no longer at 120. Otherwise it picks the last
        /// friend in the list that has a negative lastLoadTime or is still flagged as loading, and
        /// starts ProfileLoader for it.
        /// </summary>
        void CheckLoad() {
            SocialData _sd = null;
            foreach (SocialData sd in friends) {
                if (sd.profileLoading && Clocks.time - sd.lastLoadTime < 15)
                    return;
                if (sd.lastLoadTime < 0 || sd.profileLoading) {
                    _sd = sd;
                }
            }
            if (_sd != null) {
                if (_loader != null) StopCoroutine(_loader);
                _loader = StartCoroutine(ProfileLoader(_sd));
            }
        }

        /// <summary>
        /// Waits for the entry's transfer, clears the handle and calls CheckLoad again, so marked
        /// friends load one after another.
        /// </summary>
        IEnumerator ProfileLoader(SocialData pData) {
            yield return StartCoroutine(pData.ProfileLoader());
            _loader = null;
            CheckLoad();
        }
        #endregion

        #region Icons
        /// <summary>
        /// Starts at most one avatar coroutine per SocialData. A call made while one is running
        /// does nothing, and its onLoaded is not called.
        /// </summary>
        public void LoadIcon(SocialData socialData, PhotoEventHandler onLoaded) {
            if (socialData.photoLoadingRoutine == null) socialData.photoLoadingRoutine = StartCoroutine(LoadIconRoutine(socialData, onLoaded));
        }

        /// <summary>
        /// Waits a frame and returns the cached texture when there is one. Otherwise it uses the
        /// PNG cached on disk or downloads it, then decodes and masks the image.
        /// </summary>
        private IEnumerator LoadIconRoutine(SocialData socialData, PhotoEventHandler onLoaded) {
            yield return null;
            if (socialData.photoLoaded != null) {
                socialData.photoLoadingRoutine = null;
                onLoaded?.Invoke(socialData.photoLoaded);
                yield break;
            }

            // Cache file named after the id inside basePath; DownloadPicture writes to the same
            // path.
            string _path = $"{basePath}/{socialData.FaceBookID}.png";
            if (File.Exists(_path)) {
                socialData.photo = _path;
            } else {
                yield return StartCoroutine(DownloadPicture($"https://graph.facebook.com/{socialData.FaceBookID}/picture?access_token={(AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString : null)}", socialData));
            }

            // When neither the cache nor the download produced a file, the routine ends without
            // calling onLoaded.
            if (!File.Exists(socialData.photo)) {
                socialData.photoLoadingRoutine = null;
                yield break;
            }
            var image = File.ReadAllBytes(socialData.photo);
            // A file under 200 bytes is not used as an image. It is deleted, and after one second
            // a new routine starts over and downloads again.
            if (image.Length < 200) {
                File.Delete(_path);
                socialData.photo = string.Empty;
                yield return new WaitForSeconds(1);
                StartCoroutine(LoadIconRoutine(socialData, onLoaded));
                yield break;
            }
            // The 50x50 size is only a starting size; LoadImage resizes the texture to match the
            // decoded image.
            var texture = new Texture2D(50, 50, TextureFormat.RGBA32, false, true);
            texture.LoadImage(image);

            // The yields between steps spread the pixel work over several frames.
            yield return null;

            var colors = texture.GetPixels();

            yield return null;

            // Rounds the corners with a 12-pixel radius in the colour array before it is written
            // back.
            ApplyMask(colors, texture.width, texture.height, 12);

            yield return null;
            texture.SetPixels(colors);

            yield return null;
            texture.Apply(false);

            yield return null;

            // Keeps the texture on the entry so that later LoadIcon calls return it at once.
            socialData.photoLoaded = texture;
            socialData.photoLoadingRoutine = null;

            onLoaded?.Invoke(texture);
        }

        private static Vector2 Abs(Vector2 _vector) {
            return new Vector2(Mathf.Abs(_vector.x), Mathf.Abs(_vector.y));
        }

        /// <summary>
        /// Distance from the corner-circle centre of a rounded rectangle with half-size b and
        /// radius r, divided by r. It is 0 in the inner region, reaches 1 on the outer edge and
        /// goes above 1 beyond it.
        /// </summary>
        private static float RoundRect(Vector2 p, Vector2 b, float r) {
            return Vector3.Max(Abs(p) - b + Vector2.one * r, Vector3.zero).magnitude / r;
        }

        /// <summary>
        /// Uses an extent one pixel smaller than half the image, and alpha = 1 - clamp(RoundRect).
        /// For 50x50 with radius 12, pixel 0 sits at (-24.5,-24.5), which gives (12.5,12.5) with
        /// magnitude about 17.7; divided by 12 that is about 1.47, clamped to 1, so alpha 0 and the
        /// corner turns fully transparent. The centre pixel gets alpha 1 and keeps its colour.
        /// </summary>
        public static void ApplyMask(Color[] _colors, int _width, int _height, float _radius) {
            var halfWidth = _width * 0.5f;
            var halfHeight = _height * 0.5f;
            var _extent = new Vector2(halfWidth - 1f, halfHeight - 1f);

            for (int i = 0; i < _colors.Length; i++) {
                // The array is row-major, so x = i % width and y = i / width; adding 0.5 moves to
                // the pixel centre.
                var p = new Vector2(i % _width - halfWidth + 0.5f, i / _width - halfHeight + 0.5f);
                var alpha = 1 - Mathf.Clamp01(RoundRect(p, _extent, _radius));
                // Only pixels touched by the mask change, and their alpha is multiplied by alpha
                // times the radius.
                if (alpha < 1) _colors[i].a *= alpha * _radius;
            }
        }

        public delegate void PhotoEventHandler(Texture2D photo);


        /// <summary>
        /// Fetches the URL with WWW and waits until it is done. On success with a texture it
        /// creates the folder if needed, saves the texture as PNG and points sd.photo at the file.
        /// A failed request is logged, an exception while writing is caught and logged, and
        /// sd.photo stays unchanged in both cases.
        /// </summary>
        static IEnumerator DownloadPicture(string url, SocialData sd) {
            yield return null;
            WWW www = new WWW(url);
            yield return www;

            while (!www.isDone)
                yield return null;

            if (www != null && www.texture != null && string.IsNullOrEmpty(www.error)) {
                try {
                    string _path = $"{basePath}/{sd.FaceBookID}.png";
                    if (!Directory.Exists(basePath)) {
                        Directory.CreateDirectory(basePath);
                    }
                    Texture2D texture = www.texture;
                    File.WriteAllBytes(_path, texture.EncodeToPNG());
                    sd.photo = _path;
                }
                catch (Exception e) {
                    Debug.Log(e.Message);
                }
            } else {
                Debug.Log("error loading image: " + www.error);
            }
            yield return null;
        }
        #endregion

        /// <summary>
        /// One person's profile, whether local player, friend or bot, with parsed fields, likes,
        /// gifts and profile-load state.
        /// </summary>
        public class SocialData {
            public enum SaveStatus {
                Unknown,
                WaitingForResponse,
                Unavailable,
                Available
            }

            #region static fields
            /// <summary>
            /// Raised by ProfileLoader after each transfer, carrying the resulting status.
            /// </summary>
            public event Action<SocialData, SaveStatus> OnServerResponse;

            /// <summary>
            /// Static, so it is shared by every entry. It names the changed key ("likes" or
            /// "gifts") and the kind of change; ForceRefreshGifts raises it with a null entry.
            /// </summary>
            public static event Action<SocialData, string, ChangeState> OnGlobalFriendUpdated;
            #endregion

            public string FaceBookID;
            public string id { get { return FaceBookID; } }
            public string FireBaseID;
            public string name;
            public string photo;
            public Coroutine photoLoadingRoutine;
            public Texture2D photoLoaded;
            public int level;
            public string gender;
            public string bdate;
            private int _reqCount;

            /// <summary>
            /// Checked in this order: a running load gives WaitingForResponse, then a level below 1
            /// or no PlayerPrefs entry under the id gives Unavailable. Available needs level 1 or
            /// more and stored prefs.
            /// </summary>
            public SaveStatus Status {
                get {
                    if (profileLoading)
                        return SaveStatus.WaitingForResponse;
                    if (level < 1) return SaveStatus.Unavailable;
                    if (!PlayerPrefs.HasKey(id))
                        return SaveStatus.Unavailable;
                    return SaveStatus.Available;
                }
            }

            /// <summary>
            /// Clocks.time when the last profile load started. -1 asks CheckLoad to load the
            /// profile and 0 follows a failed transfer; Serialize saves only positive values less
            /// than 86400 older than now.
            /// </summary>
            public long lastLoadTime;
            public bool profileLoading;


            private List<FriendGift> gifts = new List<FriendGift>();
            public List<string> likes = new List<string>();

            public int reqCount {
                get { return _reqCount; }
                set { _reqCount = value; }
            }

            /// <summary>
            /// Compares with the fixed id that AddBot assigns.
            /// </summary>
            public bool isBot {
                get { return "James".Equals(FaceBookID); }
            }

            /// <summary>
            /// True only for the same object as the static `player`, since SocialData does not
            /// override Equals.
            /// </summary>
            public bool CurrentPlayer {
                get { return Equals(player); }
            }

            /// <summary>
            /// Stops the avatar coroutine on the owner that started it, and destroys the loaded
            /// texture right away.
            /// </summary>
            public void Destroy(MonoBehaviour _owner) {
                if (photoLoadingRoutine != null) {
                    _owner.StopCoroutine(photoLoadingRoutine);
                    photoLoadingRoutine = null;
                }
                if (photoLoaded != null) {
                    UnityEngine.Object.DestroyImmediate(photoLoaded);
                }
            }

            /// <summary>
            /// Only keys present in data overwrite fields, so parsing a partial object updates a
            /// profile without clearing its other values.
            /// </summary>
            public void Parse(JsonObject data) {
                #region ID
                if (data.ContainsKey("id")) {
                    FaceBookID = data["id"].ToString();
                } else if (data.ContainsKey("\"id")) {
                    FaceBookID = data["\"id"].ToString();
                }
                #endregion

                #region NAME
                if (data.ContainsKey("name") || data.ContainsKey("first_name")) {
                    if (data.ContainsKey("name")) {
                        name = data["name"].ToString().Trim();
                    } else {
                        name = data["first_name"].ToString().Trim();
                    }
                    if (name.Contains("u0")) {
                        name = name.Replace("\\", string.Empty);
                        name = name.Replace(" ", "u0020");
                        name = name.Replace("u0", @"\u0");
                        name = UnicodeToCharacter(name);
                    }
                }
                #endregion

                if (data.ContainsKey("level")) {
                    if (data["level"] != null) {
                        // int.Parse throws when the level text is not a number.
                        level = int.Parse(data["level"].ToString());
                    }
                }

                #region BDATE

                if (data.ContainsKey("birthday")) {
                    bdate = data["birthday"].ToString();
                }

                #endregion

                #region GENDER

                if (data.ContainsKey("gender")) {
                    gender = data["gender"].ToString();
                }
                #endregion

                #region FIRE_ID

                if (data.ContainsKey("bid")) {
                    FireBaseID = data["bid"].ToString();
                }
                #endregion

                #region lt
                if (data.ContainsKey("lt")) {
                    // TryParse sets lastLoadTime to 0 when the text does not parse.
                    long.TryParse(data["lt"].ToString(), out lastLoadTime);
                }
                #endregion

                // A cached avatar on disk for this id becomes the photo path.
                string _path = $"{basePath}/{id}.png";
                if (File.Exists(_path)) {
                    photo = _path;
                }
            }

            /// <summary>
            /// Marks the entry as loading, records the start time and waits for the server fetch on
            /// the shared instance's coroutine.
            /// </summary>
            public IEnumerator ProfileLoader() {
                profileLoading = true;
                lastLoadTime = Clocks.time;

                yield return instance.StartCoroutine(ServerDataTransfer.getDataFromServer(id));
                // Only when the transfer's last uid matches this id is the data stored in prefs
                // under the id, which lets Status become Available once the level is 1 or more;
                // otherwise lastLoadTime is reset to 0.
                if (ServerDataTransfer.lastUID.Equals(id)) {
                    ServerDataTransfer.SaveDataOnPref(id, ServerDataTransfer.lastLoadedData, id);
                } else {
                    lastLoadTime = 0;
                }

                profileLoading = false;

                OnServerResponse.Execute(this, Status);
            }

            /// <summary>
            /// Always writes id and name, and writes the other fields only when they are set. "lt"
            /// is saved only if it is positive, less than 86400 older than now and not mid-load:
            /// 1000 is kept at 50000 (difference 49000) but dropped at 90000 (difference 89000).
            /// </summary>
            public JsonObject Serialize() {
                var dataSave = new JsonObject();
                dataSave.Add("id", FaceBookID);
                if (!string.IsNullOrEmpty(FireBaseID))
                    dataSave.Add("bid", FireBaseID);
                dataSave.Add("name", name);

                if (!string.IsNullOrEmpty(gender))
                    dataSave.Add("gender", gender);

                if (!string.IsNullOrEmpty(bdate))
                    dataSave.Add("birthday", bdate);

                if (level > 0)
                    dataSave.Add("level", level);

                if (lastLoadTime > 0)
                    if (Clocks.time - lastLoadTime < 86400)
                        if (!profileLoading)
                            dataSave.Add("lt", lastLoadTime.ToString());

                return dataSave;
            }

            private void OnUpdate(string pKeyName, ChangeState pState) {
                OnGlobalFriendUpdated.Execute(this, pKeyName, pState);
            }

            /// <summary>
            /// Adds the key only once, but raises the update event on every call, including for a
            /// key already present.
            /// </summary>
            public void AddLike(string pKey) {
                if (!likes.Contains(pKey))
                    likes.Add(pKey);

                OnGlobalFriendUpdated.Execute(this, "likes", ChangeState.Add);
            }

            public void GetLike(string pFromID, Action<bool> fLoaded) {
                fLoaded?.Invoke(likes.Contains(pFromID));
            }

            /// <summary>
            /// Strings of two characters or fewer are ignored. Longer ones are split on commas and
            /// replace the whole list, so "a,b,c" gives three likes, while "ab" leaves likes
            /// unchanged.
            /// </summary>
            public void UpdateLikes(string pLikes) {
                if (!string.IsNullOrEmpty(pLikes) && pLikes.Length > 2) {
                    string[] fields = pLikes.Split(',');
                    likes.Clear();
                    likes.AddRange(fields);
                    OnUpdate("likes", ChangeState.Add);
                }
            }

            /// <summary>
            /// Each child of "req" is matched to a gift by its "entity" value, creating the gift if
            /// missing, and is then used to update that gift. reqCount is then recounted from the
            /// gifts still in Request state. The gifts event fires whenever a "req" key exists,
            /// even if its value is null.
            /// </summary>
            public void UpdateData(JsonObject pSnapshot) {
                #region REQ

                if (pSnapshot.ContainsKey("req")) {
                    var reqDatas = pSnapshot.Get<JsonObject>("req");
                    if (reqDatas != null) {
                        foreach (var sKey in reqDatas.Keys) {
                            var rData = reqDatas.Get<JsonObject>(sKey);
                            var fg = FindGift(rData.Get<string>("entity"), true);
                            if (fg != null)
                                fg.Update(rData);
                        }

                        reqCount = 0;
                        foreach (var gift in gifts) {
                            if (gift.State == RequestState.Request) {
                                reqCount++;
                            }
                        }
                    }
                    OnUpdate("gifts", ChangeState.Change);
                }
                #endregion

                if (pSnapshot.ContainsKey("likes")) {
                    UpdateLikes(pSnapshot.Get<string>("likes"));
                }

                #region ANKETA

                // The level under data.L is applied first, so a top-level "level" key overrides it
                // when both are present.
                if (pSnapshot.ContainsKey("data")) {
                    var data = pSnapshot.Get<JsonObject>("data");
                    if (data != null && data.ContainsKey("L")) {
                        level = data.Get<int>("L");
                    }
                }
                #endregion

                if (pSnapshot.ContainsKey("level")) level = pSnapshot.Get<int>("level");
            }

            /// <summary>
            /// Looks a gift up by Id. With pCreate, a missing gift is created and appended, so the
            /// result is not null in that case.
            /// </summary>
            public FriendGift FindGift(string pKey, bool pCreate = false) {
                if (gifts == null) gifts = new List<FriendGift>();
                FriendGift fFgift = gifts.Find(f => f != null && f.Id == pKey);
                if (fFgift == null && pCreate) {
                    fFgift = new FriendGift() {Id = pKey};
                    gifts.Add(fFgift);
                }
                return fFgift;
            }

            public FriendGift FindGift(Predicate<FriendGift> _condition) {
                return gifts.Find(_condition);
            }

            public List<FriendGift> FindGifts(Predicate<FriendGift> _condition) {
                return gifts.FindAll(_condition);
            }

            /// <summary>
            /// Removes the first gift with a matching Id, and raises the event only when a gift was
            /// removed.
            /// </summary>
            public void RemoveGift(string pKey) {
                var fFgift = gifts.Find(f => f.Id.Equals(pKey));
                if (fFgift != null) {
                    gifts.Remove(fFgift);
                    OnGlobalFriendUpdated.Execute(this, "gifts", ChangeState.Remove);
                }
            }

            /// <summary>
            /// Also resets reqCount, and raises the Remove event even when the list was already
            /// empty.
            /// </summary>
            public void ClearGiftList() {
                gifts.Clear();
                reqCount = 0;
                OnGlobalFriendUpdated.Execute(this, "gifts", ChangeState.Remove);
            }

            /// <summary>
            /// Moves every gift in Request state to Sent and sets its sender when one is given. The
            /// event fires only if at least one gift changed; reqCount is not updated here.
            /// </summary>
            public void RecieveGifts(string _senderId = null) {
                bool _change = false;
                foreach (var gift in gifts) {
                    if (gift.State == RequestState.Request) {
                        gift.State = RequestState.Sent;
                        if (_senderId != null) {
                            gift.Sender = _senderId;
                        }
                        _change = true;
                    }
                }
                if (_change) {
                    OnGlobalFriendUpdated.Execute(this, "gifts", ChangeState.NewGift);
                }
            }

            /// <summary>
            /// Raises the gifts event with a null entry, so listeners must accept a null
            /// SocialData.
            /// </summary>
            public static void ForceRefreshGifts() {
                OnGlobalFriendUpdated.Execute(null, "gifts", ChangeState.NewGift);
            }
        }
    }
}
