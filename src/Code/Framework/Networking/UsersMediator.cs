/*
 * Syncs friends' social data with the game's profile server through WWW requests, run as
 * coroutines on a hidden runner object that persists across scenes. While subscribed and logged in
 * to Facebook, a loop makes sure the player's user record exists. It then loads info for the
 * player and each non-bot friend every 30 seconds, raising OnInfoLoaded for each one. Login,
 * friend loading and player loading restart that loop. Gift requests, gift answers and request
 * clears go through SetRecord, which sends nothing until the server has confirmed the user.
 */
using System;
using System.Collections;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    // friends' gifts, help requests and likes, kept per user on the game's server
    public static class UsersMediator
    {
        const float UPDATE_PERIOD = 30f;

        public static event Action<string, JsonObject> OnInfoLoaded;
        public static event Action<string, string> OnLikesLoaded;

        public static bool PlayerCreated { get; private set; }

        /// <summary>
        /// On by default, so the first login or load starts polling without a SubscribeUpdates
        /// call.
        /// </summary>
        private static bool subscribed = true;
        private static Coroutine updates;
        private static MonoBehaviour _runner;

        /// <summary>
        /// The static constructor subscribes on first use of the class, so events raised before
        /// that never trigger a refresh.
        /// </summary>
        static UsersMediator()
        {
            SocialManager.OnLogin += _ok => Refresh();
            SocialManager.OnFriendsLoaded += _friends => Refresh();
            Player.OnAfterLoaded += (_player, _first) => Refresh();
        }

        private static MonoBehaviour Runner
        {
            get
            {
                // Unity's == also treats a destroyed runner as null; a new one is then made and
                // the old coroutine handle is dropped.
                if (_runner == null)
                {
                    var go = new GameObject("UsersMediator");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _runner = go.AddComponent<MonoBase>();
                    updates = null;
                }
                return _runner;
            }
        }

        private static string MyId
        {
            // Empty when no social player is logged in.
            get { return SocialManager.player == null ? string.Empty : SocialManager.player.FaceBookID; }
        }

        public static string GetPostTag()
        {
            return GetPostTag(MyId);
        }

        public static string GetPostTag(string facebookId)
        {
            return "post_" + facebookId;
        }

        public static string GetPostTag(SocialManager.SocialData pData)
        {
            return GetPostTag(pData.FaceBookID);
        }

        public static void SubscribeUpdates()
        {
            subscribed = true;
            Refresh();
        }

        public static void UnsuscribeUpdates()
        {
            subscribed = false;
            Stop();
        }

        /// <summary>
        /// The running loop is stopped first, so at most one polling loop runs.
        /// </summary>
        private static void Refresh()
        {
            if (!subscribed || !SocialManager.facebookLoggedIn) return;
            Stop();
            updates = Runner.StartCoroutine(Updates());
        }

        private static void Stop()
        {
            if (updates != null && _runner != null) _runner.StopCoroutine(updates);
            updates = null;
        }

        private static IEnumerator Updates()
        {
            while (subscribed && SocialManager.facebookLoggedIn)
            {
                // PlayerCreated is true only for a "+" answer; a failed request passes null and
                // sets it false, which skips the info loads this round.
                yield return Send(ServerModeName.UserCreate, new MessageArgs { { StoreParamName.USER, MyId } }, _answer => PlayerCreated = _answer == "+");
                if (PlayerCreated)
                {
                    yield return LoadInfo(MyId);
                    // Iterates a copy, so the friends list may change while the loop waits on
                    // requests.
                    foreach (var friend in SocialManager.friends.ToArray())
                        if (!friend.isBot) yield return LoadInfo(friend.FaceBookID);
                }
                yield return new WaitForSeconds(UPDATE_PERIOD);
            }
            // Reached when unsubscribed or logged out, so Refresh later starts a new loop.
            updates = null;
        }

        private static Coroutine LoadInfo(string pUserId)
        {
            return Send(ServerModeName.UserInfo, new MessageArgs { { StoreParamName.USER, pUserId } }, _answer =>
            {
                // An empty answer, a "-" or a failed request means no info, and no event is
                // raised.
                var data = string.IsNullOrEmpty(_answer) || _answer == "-" ? null : JsonObject.FromJson(_answer);
                if (data != null) OnInfoLoaded.Execute(pUserId, data);
            });
        }

        // help request of the current player: the items asked for
        public static void SetGiftRequest(string pRequestId, JsonArray pItems)
        {
            // State "1" marks an open request and ApplyGift writes "2" when it is sent; the local
            // OnInfoLoaded echo under "req" shows the request before the server write.
            var record = new JsonObject { { "entity", pRequestId }, { "sender", string.Empty }, { "date", Clocks.UnixTime }, { "state", "1" }, { "items", pItems } };
            if (SocialManager.player != null)
                OnInfoLoaded.Execute(MyId, new JsonObject { { "req", new JsonObject { { pRequestId, record } } } });
            SetRecord(MyId, pRequestId, record, null);
        }

        // a letter to a friend (pCreate) or the answer to a friend's help request
        public static void ApplyGift(string pUserId, string pTag, bool pCreate, Action onDone = null)
        {
            var friend = SocialManager.friends.Find(f => f.FaceBookID == pUserId);
            // With no such friend or gift nothing is sent, but onDone still runs, so the caller
            // gets its callback.
            var gift = friend == null ? null : friend.FindGift(pTag, pCreate);
            if (gift == null)
            {
                onDone.Execute();
                return;
            }
            gift.Sender = MyId;
            gift.Date = Clocks.UnixTime;
            gift.State = RequestState.Sent;
            SetRecord(pUserId, pTag, new JsonObject { { "entity", pTag }, { "sender", gift.Sender }, { "date", gift.Date }, { "state", "2" } }, onDone);
        }

        public static void ClearRequest(string id)
        {
            if (SocialManager.player != null) SocialManager.player.RemoveGift(id);
            // A null record is sent as an empty DATA value for that key.
            SetRecord(MyId, id, null, null);
        }

        // the current player likes the farm being visited
        public static void SetLike()
        {
            var friend = SocialManager.ActiveFriend;
            // Ignores a missing friend and the player's own farm.
            if (friend == null || friend.CurrentPlayer) return;
            friend.AddLike(Player.Current.UserId);
            // The like stays recorded locally even when the server user is not confirmed.
            if (!PlayerCreated) return;
            var friendId = friend.FaceBookID;
            Send(ServerModeName.UserLike, new MessageArgs { { StoreParamName.USER, friendId }, { StoreParamName.playerID, Player.Current.UserId } }, _likes =>
            {
                if (!string.IsNullOrEmpty(_likes) && _likes != "-") OnLikesLoaded.Execute(friendId, _likes);
            });
        }

        private static void SetRecord(string pUserId, string pKey, JsonObject pRecord, Action onDone)
        {
            // Before the user record is confirmed no request goes out, but onDone still runs at
            // once.
            if (!PlayerCreated)
            {
                onDone.Execute();
                return;
            }
            Send(ServerModeName.UserGift, new MessageArgs
            {
                { StoreParamName.USER, pUserId },
                { StoreParamName.KEY, pKey },
                { StoreParamName.DATA, pRecord == null ? string.Empty : pRecord.ToJson() }
            }, _answer => onDone.Execute());
        }

        private static Coroutine Send(ServerModeName pMode, MessageArgs pArgs, Action<string> onAnswer)
        {
            return Runner.StartCoroutine(Request(pMode, pArgs, onAnswer));
        }

        private static IEnumerator Request(ServerModeName pMode, MessageArgs pArgs, Action<string> onAnswer)
        {
            // Every mode posts to the same profile URL, with the body built by makeRequest from
            // the mode and arguments.
            var www = new WWW(ServerConfig.uServer + ServerConfig.uProfile, ServerDataTransfer.makeRequest(pMode, pArgs));
            yield return www;
            // Network errors reach the callback as null, never as the error text.
            onAnswer.Execute(string.IsNullOrEmpty(www.error) ? www.text : null);
        }
    }
}
