/*
 * Handles two kinds of clickable map rewards. When visiting another player's map, it places one
 * reward object per visited player and records that player's ID, so the reward isn't offered
 * again. On the player's own map, it spawns one gift object per friend with a pending gift
 * request. Player.OnAfterLoaded re-arms IsReady. MapObject.OnAllCollidersActivated then spawns at
 * most once per load. The collected-ID list is saved, and it is dropped whenever the player's date
 * changes, so each ID is rewarded once per day.
 */
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SocialData = Mimenia.SDK.SocialPlatforms.SocialManager.SocialData;

[PlayerStoredMainOnly]
public class FriendReward : PlayerStored
{
    private class RewardInfo : ISerializable<JsonObject>
    {
        public string PlayerID = string.Empty;

        public RewardInfo()
        {
        }

        public RewardInfo(JsonObject _data)
        {
            Deserialize(_data);
        }

        public JsonObject Serialize()
        {
            // With no ID there is nothing to store, and the entry serializes to null.
            if (string.IsNullOrEmpty(PlayerID))
                return null;
            JsonObject lResult = new JsonObject();
            lResult["id"] = PlayerID;
            return lResult;
        }

        public void Deserialize(JsonObject _data)
        {
            PlayerID = JSONHelper.Get(_data, "id", (string)null);
        }
    }

    /// <summary>
    /// Item pack, given as reward
    /// </summary>
    [Serializable]
    public class ItemPack
    {
        public List<Item> Rewards
            = new List<Item>();
    }

    public const string NameShort = "frew";
    public const string NameFull = "Friend Reward";

    [HideInInspector]
    public ClickerObject Prefab;

    [SerializeField]
    ClickerObject giftPrefab;

    [HideInInspector]
    public List<ItemPack> Packs;

    public String[] PictureLinks;

    public static FriendReward Instance { get; set; }

    /// <summary>
    /// Gates OnLoad() so the reward is placed once per player load. It starts true so the first
    /// activation works.
    /// </summary>
    private bool IsReady = true;
    private ClickerObject existing;
    private Dictionary<string, ClickerObject> gifts = new Dictionary<string, ClickerObject>();

    private List<RewardInfo> collectInfo = new List<RewardInfo>();

    public override bool CanSave()
    {
        return true;
    }

    private void Awake()
    {
        Instance = this;
        MapObject.OnAllCollidersActivated += OnLoad;
        Player.OnAfterLoaded += OnLoad;
        SocialData.OnGlobalFriendUpdated += OnFriendChanged;
    }

    void OnDestroy()
    {
        MapObject.OnAllCollidersActivated -= OnLoad;
        Player.OnAfterLoaded -= OnLoad;
        SocialData.OnGlobalFriendUpdated -= OnFriendChanged;
    }

    public override void OnDeactivated()
    {
        base.OnDeactivated();
        // Gift objects are destroyed and the map cleared so SpawnGifts can create them again on
        // the next activation.
        foreach (var lGift in gifts)
            Destroy(lGift.Value.gameObject);
        gifts.Clear();
    }

    public bool CanCollectReward(string _id)
    {
        if (string.IsNullOrEmpty(_id))
            return false;
        // True only for a non-empty ID that has not collected today.
        return collectInfo.Find(t => t.PlayerID == _id) == null;
    }

    void OnLoad()
    {
        // If the static IsCurrent check fails, this handler removes itself from the collider event
        // and stops.
        if (!Player.IsCurrent())
        {
            MapObject.OnAllCollidersActivated -= OnLoad;
            return;
        }

        if (!IsReady)
            return;
        IsReady = false;
        
        if (existing != null)
        {
            Destroy(existing.gameObject);
            existing = null;
        }

        // On the current player's own map, friend gifts are shown instead of a visit reward.
        if (Player.Active.IsCurrent())
        {
            UpdateGifts();
            return;
        }

        var lInfo = collectInfo.Find(t=>t.PlayerID == Player.Active.UserId);

        // This visited player was already rewarded, so no object is placed.
        if (lInfo != null)
            return;

        existing = Instantiate(Prefab.gameObject).GetComponent<ClickerObject>();
        existing.ClickableForOtherPlayer = true;

        Area lRandomArea = AreaManager.instance.AreasUnlocked.GetRandom();
        // Keeps nodes with no map object, no safety zones and tag 0. If none qualify, a random
        // point on the area's zone border is used.
        var lBusyNodes = lRandomArea.Nodes.FindAll(n => n.mapObject == null && (n.SafetyZones == null || n.SafetyZones.Count == 0) && n.Tag == 0);

        if (lBusyNodes.Count > 0)
            existing.transform.position = lBusyNodes.GetRandom().position;
        else
        {
            existing.transform.position = lRandomArea.ZoneBorder.GetRandomPoint();
        }

        // Collecting grants the rewards of a random available pack and records the visited
        // player's ID, so later loads skip this player. A feed post follows only for a real,
        // non-bot active friend.
        existing.OnCollectThis += () =>
        {
            Player.Current.Items.AddItems(Packs.GetAvailablePacks().GetRandom().Rewards, existing.gameObject,
                StatisticTag.FRIEND_REWARD,
                Mimenia.SDK.Items.ProcessMethod.NoCheck,
                Mimenia.SDK.Items.DisplayType.Drop);
            collectInfo.Add(new RewardInfo
            {
                PlayerID = Player.Active.UserId
            });
            if (SocialManager.ActiveFriend != null && SocialManager.ActiveFriend.isBot == false)
                StartCoroutine(PostMessage());
            return;
        };
    }

    private void OnFriendChanged(SocialData pData, string pKey, ChangeState _state)
    {
        if (Player.Active.IsCurrent() == false)
            return;
        if ("gifts".Equals(pKey))
            UpdateGifts();
    }

    /// <summary>
    /// Checks each friend's post tag for a pending gift. SpawnGifts ignores senders that already
    /// have one.
    /// </summary>
    private void UpdateGifts()
    {
        if (SocialManager.player == null)
            return;
        foreach (var lFriend in SocialManager.friends)
        {
            var lReq = SocialManager.player.FindGift(Mimenia.SDK.Networking.UsersMediator.GetPostTag(lFriend));
            if (lReq != null)
                SpawnGifts(lReq);
        }
    }

    public static event Action<Mimenia.SDK.Networking.FriendGift, GameObject> OnGiftCreated;
    public static event Action<Mimenia.SDK.Networking.FriendGift, GameObject> OnGiftTaken;

    public GameObject GetGift(string _sender = null)
    {
        foreach (var lGift in gifts)
        {
            // With a null or empty sender, this returns the first gift in dictionary order.
            // Otherwise it returns the sender's gift, or null.
            if (string.IsNullOrEmpty(_sender) || lGift.Key == _sender)
                return lGift.Value.gameObject;

        }
        return null;
    }

    public void SpawnGifts(Mimenia.SDK.Networking.FriendGift requestResult)
    {
        // Gifts are keyed by sender, so each sender gets at most one on the map.
        if (requestResult.Sender == null || gifts.ContainsKey(requestResult.Sender))
            return;

        ClickerObject lGift = Instantiate(giftPrefab.gameObject).GetComponent<ClickerObject>();

        FriendIcon lFriendIcon = lGift.GetComponent<FriendIcon>();

        if (lFriendIcon != null)
        {
            SocialData lFriend = SocialManager.friends.Find(x => x.FaceBookID == requestResult.Sender);
            if (lFriend != null)
            {
                // Bot friends use a fixed texture. Other friends' photos load asynchronously, and
                // the icon is set when the callback runs.
                if (lFriend.isBot == true)
                    lFriendIcon.Init(UIFriendsInterface.JamesTexture);
                else
                    SocialManager.instance.LoadIcon(lFriend, (Texture2D photo) => {
                        lFriendIcon.Init(photo);
                    });
            }
        }
        
        Area lRandomArea = AreaManager.instance.AreasUnlocked.GetRandom();
        lGift.transform.position = lRandomArea.ZoneBorder.GetRandomPoint();

        gifts.Add(requestResult.Sender, lGift);

        // Collecting grants a random pack and frees the sender's slot. It also clears the sender's
        // request through its post tag, so UpdateGifts won't find it again, and then raises
        // OnGiftTaken.
        lGift.OnCollectThis += () =>
        {
            Player.Current.Items.AddItems(Packs.GetAvailablePacks().GetRandom().Rewards, null,
                StatisticTag.FRIEND_REWARD,
                Mimenia.SDK.Items.ProcessMethod.NoCheck,
                Mimenia.SDK.Items.DisplayType.Drop);
            gifts.Remove(requestResult.Sender);
            Mimenia.SDK.Networking.UsersMediator.ClearRequest(Mimenia.SDK.Networking.UsersMediator.GetPostTag(requestResult.Sender));
            OnGiftTaken.Execute(requestResult, lGift.gameObject);
        };

        OnGiftCreated.Execute(requestResult, lGift.gameObject);
    }

    IEnumerator PostMessage()
    {
        // Waits two seconds before sharing, then posts through the FB feed share with localized
        // texts and a random picture from PictureLinks.
        yield return new WaitForSeconds(2f);
        string lCaption = Language.Get("friendRewardCaption");
        string lDescription = Language.Get("friendRewardDescription");
        FB.FeedShare(Player.Active.UserId,
                  new Uri(Mimenia.SDK.Config.BundleManager.forumLink),
                  Language.Get("friendRewardName"),
                  lCaption,
                  lDescription,
                  new Uri(PictureLinks.GetRandom()),
                  callback: _result => { }
               );
    }

    void PostResult(IGraphResult _result)
    {
        Debug.Log(_result.RawResult);
    }

    void OnLoad(Player _player, bool _b)
    {
        if (!Player.IsCurrent())
        {
            Player.OnAfterLoaded -= OnLoad;
            return;
        }

        if (existing != null)
        {
            Destroy(existing.gameObject);
            existing = null;
        }
        // Re-arms OnLoad() after any existing visit reward is destroyed, so the next collider
        // activation places a fresh one.
        IsReady = true;
    }

    public override JsonObject Serialize()
    {
        // When the date changes at save time, or nothing was collected, the list is emptied and
        // nothing is stored.
        if (Player.IsDateChangedNow || collectInfo.Count == 0)
        {
            collectInfo.Clear();
            return null;
        }

        JsonObject lResult = new JsonObject();
        var lItems = new JsonArray();
        foreach (var lItem in collectInfo)
            lItems.Add(lItem.Serialize());
        lResult["l"] = lItems;
        return lResult;
    }

    public override void Deserialize(JsonObject _data)
    {
        collectInfo.Clear();

        // Data saved before a date change is ignored, leaving the list empty for the new day.
        if (Player.IsDateChanged == true)
            return;

        var lItems = JSONHelper.Get(_data, "l", (JsonArray)null);
        if (lItems != null)
        {
            foreach (JsonObject lItem in lItems)
                collectInfo.Add(new RewardInfo(lItem));
        }
    }
}
