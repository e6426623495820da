/*
 * Keeps per-player state for a bot friend that sends gifts and takes part in train carriage
 * requests, and saves it through the PlayerStored Serialize/Deserialize pair. Deserialize restores
 * the flags, replaces requests on a date change, advances botDaysInGame by the days since the
 * saved "ld" time, then calls UpdateHelpStatus, which may spawn a gift. Requests holds the
 * generated train requests. UpdateAskingRequests picks random indices into it, and
 * GetBotTrainRequest answers only for carriages whose request sits at one of those indices.
 * CreateBotTrainGift marks a carriage in HelpedCarriageIDs and hooks its completion, and the
 * callbacks clear flags and unhook.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Entities;
using System;
using System.Linq;

[PlayerStoredMainOnly]
public class FireBaseSettings : PlayerStored
{
    #region Fields
    #region Public\Static
    /// <summary>
    /// Read through the static Instance by TrainHelpReward, so it only works after Awake has run on
    /// this object.
    /// </summary>
    [HideInInspector]
    public List<FriendReward.ItemPack> TrainReward;
    #endregion
    #region Private\Inspector
    [Tooltip("Здание, необходимое для отправки почты")]
    [SerializeField] private EntityData postEntityData;
    [Tooltip("Квест, необходимый для разблокировки функционала друга")]
    [SerializeField] private QuestData neededQuest;

    #region Help
    /// <summary>
    /// Loaded from "ld" in Deserialize, defaulting to now; CanGetGift adds the smallest
    /// notification delay to it and compares the result with the current time.
    /// </summary>
    private DateTime lastDayInGame;
    [Tooltip("Через сколько дней посылать нотификацию")]
    [SerializeField] private int[] daysBeforeNotification;
    #endregion
    #region Ask
    /// <summary>
    /// Set by SendGift; while true CanGetGift returns false, until a date change clears it in
    /// Serialize or Deserialize.
    /// </summary>
    private bool botSendGift;
    /// <summary>
    /// Set when the player accepts the bot's carriage help, cleared by OnBotTrainGiftSent and on a
    /// date change; while true, CanGetHelpInTrain returns false.
    /// </summary>
    private bool trainGiftAccepted;
    /// <summary>
    /// Indices into Requests that the bot asks the player to fill; stays null until
    /// UpdateAskingRequests runs or Deserialize reads "ar", which is why GetBotTrainRequest checks
    /// for null.
    /// </summary>
    private List<int> askingRequestNumbers;
    /// <summary>
    /// Left and Right bound how many requests are asked for; Right also caps how many requests
    /// GenerateRequests creates and Deserialize reads.
    /// </summary>
    [Tooltip("Количество возможных запросов у поездов бота")]
    [SerializeField] private IntPair askingCount;

    #region Tasks
    /// <summary>
    /// Task id resolved through TaskDatabase by the TrainGenerator property each time it is read.
    /// </summary>
    [Header("Tasks")]
    [SerializeField, Id(typeof(TaskDatabase))] private int trainGenerator;
    #endregion
    #endregion
    #endregion
    #region Private
    public readonly int BotLikeCount = 156430;
    /// <summary>
    /// Replaced on load by the saved "bd" value (default 0), plus the whole days elapsed since the
    /// last save.
    /// </summary>
    private int botDaysInGame = 1;
    [Tooltip("Количество дней от начала игры, в которые бот помогает безвозмездно")]
    [SerializeField] private int botHelpDayCount = 3;
    #endregion
    #region Const - strings
    #region Name
    public const string NameShort = "fbs";
    public const string NameFull = "FireBaseSettings";
    #endregion
    #endregion
    #endregion


    #region Properties
    public static FriendReward.ItemPack TrainHelpReward
    {
        // Picks one random pack from those GetAvailablePacks returns for the shared instance.
        get { return Instance.TrainReward.GetAvailablePacks().GetRandom(); }
    }

    public static FireBaseSettings Instance { get; set; }
    public bool PostIsBuilt { get; set; }
    /// <summary>
    /// Starts as a single empty slot; GenerateRequests or Deserialize replaces the array.
    /// </summary>
    public EntityRailway.Request[] Requests = new EntityRailway.Request[1];
    public List<string> OfflineRequests { get; set; }
    public bool BotIsLiked { get; set; }
    public int[] DaysBeforeNotification
    {
        get { return daysBeforeNotification; }
    }
    public bool BotHasGift { get; set; }
    public List<string> HelpedCarriageIDs { get; set; }
    public TaskData TrainGenerator
    {
        get { return TaskDatabase.instance[trainGenerator]; }
    }
    public bool PostQuestCompleted
    {
        get { return Mimenia.SDK.Player.Current.Quests.IsComplete(neededQuest); }
    }
    #endregion


    #region Public functions
    /// <summary>
    /// Requests are grouped five per train: train index 1 reads Requests[5] through Requests[9].
    /// Slots past the end of Requests stay null, so with 7 requests train 1 gets two requests
    /// followed by three nulls.
    /// </summary>
    public EntityRailway.Request[] GetRequests(int _trainIndex)
    {
        EntityRailway.Request[] result = new EntityRailway.Request[5];

        for (int i = 0; i < result.Length; i++)
        {
            if (_trainIndex * 5 + i < Requests.Length)
            {
                result[i] = Requests[_trainIndex * 5 + i];
            }
        }

        return result;
    }
    #endregion

    #region Private functions
    #region Utility
    /// <summary>
    /// Runs at the end of Deserialize and in OnActivated, so a pending gift is sent on load or
    /// activation.
    /// </summary>
    private void UpdateHelpStatus()
    {
        if (CanGetGift())
        {
            SendGift();
        }
    }
    public void UpdateAskingRequests()
    {
        // Rebuilt from scratch each call; samples holds the indices not yet picked, so no index is
        // chosen twice.
        askingRequestNumbers = new List<int>();

        List<int> samples = new List<int>();
        for (int i = 0; i < Requests.Length; i++)
        {
            samples.Add(i);
        }

        // The integer overload of UnityEngine.Random.Range excludes the upper bound: with Left 1
        // and Right 3, count is 1 or 2.
        int count = UnityEngine.Random.Range(askingCount.Left, askingCount.Right);
        while (askingRequestNumbers.Count < count)
        {
            int rand = samples.GetRandom();
            askingRequestNumbers.Add(rand);
            samples.Remove(rand);
        }

        // Only one of the chosen indices gets a freshly generated quest; the others keep their
        // current request.
        if (askingRequestNumbers.Count > 0)
        {
            MakeRequestAvailiable(askingRequestNumbers.GetRandom());
        }
    }
    /// <summary>
    /// Candidates are the player's Product and Seed item types that also appear in the generator's
    /// request list. If none match, the slot keeps its old request.
    /// </summary>
    private void MakeRequestAvailiable(int requestNumber)
    {
        List<Item> items = new List<Item>();
        items.AddRange(Mimenia.SDK.Player.Current.Items.GetItemTypesByCategory(ItemCategory.Product));
        items.AddRange(Mimenia.SDK.Player.Current.Items.GetItemTypesByCategory(ItemCategory.Seed));
        List<Item> neededItems = new List<Item>();
        foreach (var item in items)
        {
            if (TrainGenerator.RequestList.GetItems().Contains(item.Data))
            {
                neededItems.Add(item);
            }
        }

        if (neededItems.Count > 0)
        {
            ItemData itemData = neededItems.GetRandom(null).Data;
            // The amount uses the exclusive integer Random.Range: with 4 of the item held, the
            // quest asks for 1 to 3.
            QuestInfo quest = TrainGenerator.Generate(itemData, UnityEngine.Random.Range(1, Player.Items.GetItem(itemData.name).Count));

            Requests[requestNumber] = new EntityRailway.Request(quest);
        }
    }
    /// <summary>
    /// Setting botSendGift right after spawning makes CanGetGift false, so the bot gives at most
    /// one gift until the flag is reset.
    /// </summary>
    private void SendGift()
    {
        FriendGift gift = new FriendGift()
        {
            Sender = SocialManager.james.FaceBookID
        };
        FriendReward.Instance.SpawnGifts(gift);
        botSendGift = true;
    }
    #endregion
    #region Logic
    /// <summary>
    /// Returns a gift only for a carriage listed in HelpedCarriageIDs whose request is not
    /// complete. When the list is empty and the train is unlocked, it first picks one random
    /// carriage that has a friend request.
    /// </summary>
    public FriendGift CreateBotTrainGift(Carriage carriage)
    {
        if (CanGetHelpInTrain())
        {
            if (carriage.Train == null || carriage.Train.Carriages == null)
            {
                return null;
            }

            if (HelpedCarriageIDs.Count < 1 && carriage.Train.unlocked)
            {
                Predicate<Carriage> hasFriendRequest = x =>
                {
                    return x.TargetRequest != null && x.HasFriendRequest();
                };
                Carriage randCarriage = carriage.Train.Carriages.FindAll(hasFriendRequest).GetRandom();
                if (randCarriage != null)
                {
                    HelpedCarriageIDs.Add(randCarriage.GetID());
                }
            }

            if (!HelpedCarriageIDs.Contains(carriage.GetID()) || carriage.TargetRequest.IsComplete)
            {
                return null;
            }

            // When the carriage completes, OnTrainGiftAccepted sets trainGiftAccepted and unhooks
            // itself.
            carriage.OnComplete += OnTrainGiftAccepted;
            return new FriendGift()
            {
                Sender = SocialManager.james.FaceBookID,
                State = RequestState.Sent
            };
        }

        return null;
    }
    /// <summary>
    /// Deserialize creates OfflineRequests, so it must run before this is called; Serialize writes
    /// the ids under "or".
    /// </summary>
    public void AddOfflineRequest(string _carriageId)
    {
        OfflineRequests.Add(_carriageId);
    }
    #endregion
    #region Can
    /// <summary>
    /// Fails when Facebook is unavailable, the post quest is incomplete, or any train lacks its
    /// Train or Carriages. Otherwise it helps while botDaysInGame is below botHelpDayCount, and
    /// later only if the active friend has no gift on any carriage. With botHelpDayCount 3, day 2
    /// always qualifies and day 3 depends on GotHelpInTrain.
    /// </summary>
    private bool CanGetHelpInTrain()
    {
        if (!Mimenia.SDK.Player.FBAvailible || !PostQuestCompleted)
        {
            return false;
        }

        var entities = Player.Entities.GetEntities<EntityTrain>();
        foreach (var entity in entities)
        {
            if (entity.Train == null || entity.Train.Carriages == null)
            {
                return false;
            }
        }

        return !trainGiftAccepted && (botDaysInGame < botHelpDayCount || !GotHelpInTrain());
    }
    /// <summary>
    /// Stops at the first carriage on any train for which the active friend holds a gift; with no
    /// active friend it returns false.
    /// </summary>
    private bool GotHelpInTrain()
    {
        SocialManager.SocialData activeFriend = SocialManager.ActiveFriend;

        if (activeFriend != null)
        {
            List<EntityTrain> entities = Player.Entities.GetEntities<EntityTrain>();

            foreach (EntityTrain entity in entities)
            {
                var carriages = entity.Train.Carriages;
                foreach (Carriage carriage in carriages)
                {
                    var gift = activeFriend.FindGift(carriage.GetID(), false);
                    if (gift != null)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
    /// <summary>
    /// The loop reduces minDays to the smallest delay: for {3, 1, 7} it gives 1, so a gift is
    /// allowed once more than a day has passed since lastDayInGame. The day test uses &lt;= here
    /// but &lt; in CanGetHelpInTrain, so with botHelpDayCount 3, day 3 still earns a gift but not
    /// free train help.
    /// </summary>
    private bool CanGetGift()
    {
        if (!Player.IsCurrent())
        {
            return false;
        }

        if (!Mimenia.SDK.Player.FBAvailible || !PostIsBuilt)
        {
            return false;
        }

        int minDays = daysBeforeNotification.First(0);
        foreach (var day in daysBeforeNotification)
        {
            if (day < minDays)
            {
                minDays = day;
            }
        }

        return !botSendGift && 
            (botDaysInGame <= botHelpDayCount ||
            BotHasGift ||
            lastDayInGame.AddDays(minDays) < DateTime.Now);
    }

    public FriendGift GetBotTrainRequest(Carriage carriage)
    {
        // The carriage's request must sit in Requests at an index listed in askingRequestNumbers.
        if (PostIsBuilt && askingRequestNumbers != null && askingRequestNumbers.Contains(Requests.IndexOf(carriage.TargetRequest)))
        {
            // Removing the handler before adding it keeps it subscribed only once, however often
            // this is called.
            carriage.OnComplete -= OnBotTrainGiftSent;
            carriage.OnComplete += OnBotTrainGiftSent;

            return new FriendGift()
            {
                Id = SocialManager.james.FaceBookID,
                State = RequestState.Request,
                Items = new Item[1] { carriage.TargetRequest.Item }
            };
        }

        return null;
    }
    #endregion
    #region Callbacks
    /// <summary>
    /// After setting the flag, for each train the first helped carriage found loses its handler and
    /// its id; the break leaves only the inner loop, so each train drops at most one id.
    /// </summary>
    private void OnTrainGiftAccepted(EntityRailway.Request request)
    {
        trainGiftAccepted = true;

        List<EntityTrain> entities = Player.Entities.GetEntities<EntityTrain>();
        foreach (var entity in entities)
        {
            foreach (Carriage carriage in entity.Train.Carriages)
            {
                if (HelpedCarriageIDs.Contains(carriage.GetID()))
                {
                    carriage.OnComplete -= OnTrainGiftAccepted;
                    HelpedCarriageIDs.Remove(carriage.GetID());
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Removes the request's index from the asking list, completes its base quest, and unhooks
    /// every carriage that targets the same request; it also clears trainGiftAccepted.
    /// </summary>
    private void OnBotTrainGiftSent(EntityRailway.Request request)
    {
        trainGiftAccepted = false;

        askingRequestNumbers.Remove(Requests.IndexOf(request));
        Mimenia.SDK.Player.Current.TrainQuests.complete(request.BaseQuest);
        List<EntityTrain> entities = Player.Entities.GetEntities<EntityTrain>();
        foreach (var entity in entities)
        {
            if (entity.Train != null)
            {
                foreach (Carriage carriage in entity.Train.Carriages)
                {
                    if (carriage != null && carriage.TargetRequest == request)
                    {
                        carriage.OnComplete -= OnBotTrainGiftSent;
                    }
                }
            }
        }
    }
    #endregion
    #region Generate
    /// <summary>
    /// Asks for askingCount.Right quests and sizes the array to the number actually returned: with
    /// Right 5 but 3 quests, Requests has 3 entries.
    /// </summary>
    private void GenerateRequests()
    {
        List<QuestInfo> quests = Player.TrainQuests.GenerateQuestMulti(TrainGenerator, askingCount.Right, false);
        Requests = new EntityRailway.Request[Math.Min(askingCount.Right, quests.Count)];

        for (int i = 0; i < Requests.Length; i++)
        {
            Requests[i] = new EntityRailway.Request(quests[i]);
        }
    }
    #endregion
    #region MonoBehaviour
    /// <summary>
    /// Sets the shared instance. Without Facebook it waits for a level-up to generate requests.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        if (!Mimenia.SDK.Player.FBAvailible)
        {
            Mimenia.SDK.Player.OnLevelUp += Player_OnLevelUp;
        }
    }
    private void OnDestroy()
    {
        Mimenia.SDK.Player.OnLevelUp -= Player_OnLevelUp;
    }
    #endregion
    #region PlayerStored
    public override string GetNameShort()
    {
        return NameShort;
    }
    public override string GetNameFull()
    {
        return NameFull;
    }

    /// <summary>
    /// Requests and the post flags are always written. The bot fields are written only when
    /// Facebook is available and the post is built, and a date change resets the three gift flags
    /// before they are stored. Null entries are skipped, so the saved arrays may be shorter than
    /// the lists.
    /// </summary>
    public override JsonObject Serialize()
    {
        JsonObject data = new JsonObject();

        data["b"] = PostIsBuilt;
        data["bl"] = BotIsLiked;

        JsonArray offlineRequests = new JsonArray(OfflineRequests.Count);
        for (int i = 0; i < OfflineRequests.Count; i++)
        {
            if (OfflineRequests[i] != null)
            {
                offlineRequests.Add(OfflineRequests[i]);
            }
        }
        data["or"] = offlineRequests;

        JsonArray requests = new JsonArray(Requests.Length);
        for (int i = 0; i < Requests.Length; i++)
        {
            if (Requests[i] != null)
            {
                requests.Add(Requests[i].Serialize());
            }
        }

        data["br"] = requests;


        if (Mimenia.SDK.Player.FBAvailible && PostIsBuilt)
        {
            if(Mimenia.SDK.Player.Current.IsDateChangedNow)
            {
                botSendGift = false;
                trainGiftAccepted = false;
                BotHasGift = false;
            }

            data["bg"] = botSendGift;
            data["tga"] = trainGiftAccepted;

            if(askingRequestNumbers != null)
            {
                JsonArray jsonNumbers = new JsonArray(askingRequestNumbers.Count);
                foreach (var number in askingRequestNumbers)
                {
                    jsonNumbers.Add(number);
                }
                data["ar"] = jsonNumbers;
            }

            data["bd"] = botDaysInGame;

            JsonArray carriageIds = new JsonArray(HelpedCarriageIDs.Count);
            for (int i = 0; i < HelpedCarriageIDs.Count; i++)
            {
                if (HelpedCarriageIDs[i] != null)
                {
                    carriageIds.Add(HelpedCarriageIDs[i]);
                }
            }
            data["cId"] = carriageIds;

            // The save time becomes lastDayInGame on the next load and drives the elapsed-day
            // count.
            data["ld"] = DateTime.Now;
            data["bhg"] = BotHasGift;
        }

        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        EntityBase postBuilding = Mimenia.SDK.Player.Current.Entities.GetEntity(postEntityData);
        // True if saved as built, or if the post entity exists and is not an EntityBuilder.
        PostIsBuilt = _data.Get("b", false) || 
                        postBuilding != null && !(postBuilding is EntityBuilder);

        BotIsLiked = _data.Get("bl", false);
        // Until the post is built, every build event is checked against the post data; removing
        // first avoids a double subscription.
        if (!PostIsBuilt)
        {
            EntityBuilder.OnGlobalBuilt -= EntityBuilder_OnGlobalBuilt;
            EntityBuilder.OnGlobalBuilt += EntityBuilder_OnGlobalBuilt;
        }

        OfflineRequests = new List<string>();
        JsonArray offlineRequests = _data.Get<JsonArray>("or", null);
        if (offlineRequests != null && offlineRequests.Count != 0)
        {
            for (int i = 0; i < offlineRequests.Count; i++)
            {
                OfflineRequests.Add((string)offlineRequests[i]);
            }
        }

        HelpedCarriageIDs = new List<string>();
        JsonArray requests = _data.Get<JsonArray>("br", null);
        if (requests != null && requests.Count != 0)
        {
            // The array is sized to the saved count, but the loop stops at askingCount.Right.
            // Saved entries beyond that, and entries that are not objects, stay null.
            Requests = new EntityRailway.Request[requests.Count];
            for (int i = 0; i < askingCount.Right; i++)
            {
                if (i >= requests.Count || !(requests[i] is JsonObject))
                {
                    continue;
                }

                Requests[i] = new EntityRailway.Request((JsonObject)requests[i]);
                // On a new date, completed requests are replaced with a newly generated quest.
                if (Mimenia.SDK.Player.Current.IsDateChanged && Requests[i].IsComplete)
                {
                    Requests[i] = new EntityRailway.Request(Mimenia.SDK.Player.Current.TrainQuests.GenerateQuest(TrainGenerator));
                }
            }
        }
        else
        {
            GenerateRequests();
        }


        // Returning here leaves the bot fields at their defaults and askingRequestNumbers null.
        if (!Player.FBAvailible || !PostIsBuilt)
        {
            return;
        }

        // Each flag survives only if the date has not changed since the last session.
        botSendGift = !Player.Current.IsDateChanged && _data.Get("bg", false);
        trainGiftAccepted = !Player.Current.IsDateChanged && _data.Get("tga", false);
        BotHasGift = !Player.Current.IsDateChanged && _data.Get("bhg", false);

        JsonArray jsonNumbers = _data.Get<JsonArray>("ar", null);
        if (jsonNumbers != null)
        {
            askingRequestNumbers = new List<int>();
            // Read in reverse, so the order is flipped relative to the save; only Contains and
            // Remove use the list, so order does not matter.
            for (int i = jsonNumbers.Count - 1; i >= 0; i--)
            {
                askingRequestNumbers.Add(Convert.ToInt32(jsonNumbers[i]));
            }

            // A new day, or a missing "ar", re-picks the asked requests.
            if (Player.Current.IsDateChanged)
            {
                UpdateAskingRequests();
            }
        }
        else
        {
            UpdateAskingRequests();
        }

        botDaysInGame = _data.Get("bd", 0);

        JsonArray carriageIds = _data.Get<JsonArray>("cId", null);
        if (carriageIds != null)
        {
            for (int i = carriageIds.Count - 1; i >= 0; i--)
            {
                HelpedCarriageIDs.Add((string)carriageIds[i]);
            }
        }

        lastDayInGame = _data.Get("ld", DateTime.Now);
        // Days counts whole days only: a save from 30 hours ago adds 1, and a missing "ld"
        // defaults to now and adds 0.
        botDaysInGame += DateTime.Now.Subtract(lastDayInGame).Days;
        UpdateHelpStatus();
    }
    #endregion
    #region Callbacks
    /// <summary>
    /// Fires for every built entity; only one whose data id matches the post data sets the flag.
    /// The handler stays subscribed until OnDisable.
    /// </summary>
    private void EntityBuilder_OnGlobalBuilt(EntityBase entityBase, bool isSuccess)
    {
        if (entityBase.EntityData.id == postEntityData.id)
        {
            PostIsBuilt = true;
        }
    }
    #endregion
    #endregion
    #region PlayerStoredMainOnly
    /// <summary>
    /// Carriage handlers are removed only when HelpedCarriageIDs has entries; the build handler is
    /// removed in every case.
    /// </summary>
    public void OnDisable()
    {
        EntityBuilder.OnGlobalBuilt -= EntityBuilder_OnGlobalBuilt;

        if (HelpedCarriageIDs != null && HelpedCarriageIDs.Count > 0)
        {
            List<EntityTrain> entities = Player.Entities.GetEntities<EntityTrain>();
            foreach (var entity in entities)
            {
                foreach (Carriage carriage in entity.Train.Carriages)
                {
                    if (carriage != null)
                    {
                        if (HelpedCarriageIDs.Contains(carriage.GetID()))
                        {
                            carriage.OnComplete -= OnTrainGiftAccepted;
                        }
                        carriage.OnComplete -= OnBotTrainGiftSent;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Re-subscribes to build events while the post is unbuilt, then rechecks whether a gift is
    /// due.
    /// </summary>
    public override void OnActivated()
    {
        base.OnActivated();

        if (!PostIsBuilt)
        {
            EntityBuilder.OnGlobalBuilt -= EntityBuilder_OnGlobalBuilt;
            EntityBuilder.OnGlobalBuilt += EntityBuilder_OnGlobalBuilt;
        }

        UpdateHelpStatus();
    }

    /// <summary>
    /// Runs once Facebook becomes available, unhooks itself so generation happens a single time,
    /// then builds the requests and picks the asked ones.
    /// </summary>
    private void Player_OnLevelUp(Mimenia.SDK.Player player)
    {
        if (Player.FBAvailible)
        {
            Mimenia.SDK.Player.OnLevelUp -= Player_OnLevelUp;

            GenerateRequests();
            UpdateAskingRequests();
        }
    }
#endregion
}
