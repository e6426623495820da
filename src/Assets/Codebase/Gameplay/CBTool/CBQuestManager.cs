/*
 * Keeps the player's quest progress in four QuestList instances and runs the festival feature,
 * passing quest events on to static subscribers. Each list fills its own slots through Begin.
 * Quests that need confirmation wait in questsQueued, ordered by category priority, until
 * QuestPendingBegin hands one to the first list that accepts it. Finished quests wait in
 * pendingReward until GetReward grants their items. While the festival runs, a static resource
 * multiplier stays raised, and a coroutine checks FestivalEndTime once per second to end it. The
 * lists do nothing in Begin until Deserialize has given each of them this manager as owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using UnityEngine;

[PlayerStoredMainOnly]
public partial class CBQuestManager : PlayerStored
{
    public const string NameShort = "qm";
    public const string NameFull = "Quests";

    [Tooltip("Максимальное число активных квестов по всем спискам")]
    public int MaxQuestsActive = 3;

    /// <summary>
    /// Running quest instances from every list. Before a list starts or queues a quest, it checks
    /// this count plus questsQueued against MaxQuestsActive.
    /// </summary>
    private List<QuestActionsOrder>
        activeQuests = new List<QuestActionsOrder>(5);

    [Tooltip("Выполняются в случайном порядке. Перезапускается при завершении.")]
    public QuestList QuestsGeneric = new QuestList(QuestCategory.Generic);

    [Tooltip("Выполняются линейно один раз.")]
    public QuestList QuestsStory = new QuestList(QuestCategory.Story);

    [Tooltip("Выполняются линейно один раз.")]
    public QuestList QuestsCharacter = new QuestList(QuestCategory.Character);

    [Tooltip("Выполняются линейно один раз.")]
    public QuestList QuestsSpecial = new QuestList(QuestCategory.Special);

    /// <summary>
    /// Priority per category, indexed by the category's numeric value. PendingEnqueue places higher
    /// values nearer the head of questsQueued.
    /// </summary>
    private int[] categoryPriorities = new int[] {0, 3, 2, 1};

    [SerializeField, Candlelight.PropertyBackingField("IsEnabled")]
    private bool isEnabled;

    /// <summary>
    /// Quests waiting for confirmation, shared by all lists. The head is the quest that
    /// OnQuestPending announces.
    /// </summary>
    private readonly List<QuestData> questsQueued = new List<QuestData>();

    /// <summary>
    /// Finished quests whose rewards have not been claimed yet. PutReward adds to it and GetReward
    /// removes from it.
    /// </summary>
    private readonly List<QuestActionsOrder> pendingReward = new List<QuestActionsOrder>();

    [Tooltip("Множитель ресурсов от фестиваля")]
    public float festivalMultiplier = 1f;

    [NonSerialized]
    public long FestivalEndTime;

    [Tooltip("Время работы фестиваля")]
    public int festivalTime = 3600;

    [Tooltip("Итемы, необходимые для ремонта Фестивальной поляны")]
    public Item[] FestivalRepairItems;

    [Tooltip("Итемы, необходимые для первого запуска Фестивальной поляны")]
    public Item[] FirstFestivalItems;
    
    [Tooltip("Доп. время работы фестиваля в секундах")]
    public int addedFestivalTime = 1800;

    [Tooltip("Стоимость продления фестиваля defaultPrice + ((playerLevel - startLevel) / deltaLevel)*addedGem")]
    public int startLevel = 11;

    public int defaultPrice = 10;
    public int deltaLevel = 1;
    public int addedGem = 5;

    /// <summary>
    /// Cached festival task set. The FestivalQuest getter rebuilds it when it is null or has no
    /// tasks, and StartFestival and EndFestival clear it.
    /// </summary>
    private OtherQuestInfo _festivalQuest;

    private static int Swipes;

    /// <summary>
    /// The static constructor runs once per type, so these handlers touch only static state.
    /// Progress updates are forwarded with their root cast to QuestActions, which gives null for
    /// any other type. While the multiplier is above 1, every tenth producer collect reopens the
    /// fireworks window: collects 1 to 9 only count, and the 10th opens it and resets the count to
    /// 0.
    /// </summary>
    static CBQuestManager()
    {
        //Quests
        QuestLogic.OnGlobalProgressUpdate += (_logic) =>
        {
            var a = _logic.Root as QuestActions;
            OnQuestUpdateProgress?.Invoke(a, _logic);
        };
        //Festival
        OnFestivalStart += () =>
        {
            Swipes = 0;
            GUIManager.Instance.GetWindow<FestivalFireworks>().Open();
        };
        EntityProducer.OnCollect += (_producer) =>
        {
            if (currentFestivalMultiplier > 1)
            {
                if (++Swipes >= 10)
                {
                    GUIManager.Instance.GetWindow<FestivalFireworks>().Open();
                    Swipes = 0;
                }
            }
        };
    }

    /// <summary>
    /// The setter begins or stops every list even when the value does not change. OnStart relies on
    /// this to re-apply the stored flag.
    /// </summary>
    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            isEnabled = value;
            if (value)
            {
                foreach (var quest in AllQuests)
                {
                    quest.Begin();
                }
            }
            else
            {
                foreach (var quest in AllQuests)
                {
                    quest.Stop();
                }
            }
        }
    }

    public static event Action<QuestData> OnQuestPending;

    public static event Action<QuestActionsOrder> OnQuestBegin;

    public static event Action<QuestActionsOrder, QuestActions> OnQuestStage;

    public static event Action<QuestActions, QuestLogic> OnQuestUpdateProgress;

    public static event Action<QuestActionsOrder> OnQuestComplete;

    /// <summary>
    /// A new array is built on each read. Its order (Character, Story, Special, Generic) is the
    /// order in which lists are offered a pending quest and begun.
    /// </summary>
    public QuestList[] AllQuests =>
        new QuestList[] {QuestsCharacter, QuestsStory, QuestsSpecial, QuestsGeneric};

    public QuestData QuestPending =>
        questsQueued.First();

    /// <summary>
    /// Scans from the tail for the last entry whose priority is strictly higher than the new
    /// quest's, and inserts right after it, or at the head if there is none. With A=3, B=1, C=1 and
    /// a new D=1, the scan passes C and B and stops at A, giving A, D, B, C. So a newcomer goes
    /// ahead of queued quests of equal priority. OnQuestPending fires only when the head changes.
    /// </summary>
    public void PendingEnqueue(QuestData _data)
    {
        var first = questsQueued.First();
        if (questsQueued.Count > 0)
        {
            bool inserted = false;
            for (int i = questsQueued.Count - 1; i >= 0; i--)
            {
                var questData = questsQueued[i];
                if (categoryPriorities[(byte) questData.Category] > categoryPriorities[(byte) _data.Category])
                {
                    questsQueued.Insert(i + 1, _data);
                    inserted = true;
                    break;
                }
            }

            if (!inserted)
            {
                questsQueued.Insert(0, _data);
            }
        }
        else
        {
            questsQueued.Add(_data);
        }

        var firstafter = questsQueued.First();
        if (firstafter != first)
        {
            OnQuestPending?.Invoke(firstafter);
        }
    }

    /// <summary>
    /// Prefers the quest shown by UIQuestNotification if it is queued, otherwise takes the head. It
    /// removes that quest before offering it to each list in AllQuests order. When a list accepts
    /// it, the new head is announced and every list is begun so freed slots are refilled.
    /// </summary>
    public bool QuestPendingBegin()
    {
        if (questsQueued.Count == 0)
        {
            Debug.LogError("Trying to begin NULL quest!");
            return false;
        }

        var quest = questsQueued.Find(x => x == UIQuestNotification.Instance.Quest) ??
                    questsQueued.First();
        questsQueued.Remove(quest);
        foreach (var questlist in AllQuests)
        {
            if (questlist.BeginPending(quest))
            {
                if (questsQueued.Count > 0)
                {
                    OnQuestPending?.Invoke(QuestPending);
                }

                foreach (var questlist2 in AllQuests)
                {
                    questlist2.Begin();
                }
                return true;
            }
        }

        return false;
    }

    public static event Action<QuestData> OnQuestWaitForClaim;
    public static event Action<QuestData, List<Item>> OnQuestClaimed;

    public List<QuestActionsOrder> GetRewardsPending()
    {
        return pendingReward;
    }

    public void PutReward(QuestActionsOrder _activeQuest)
    {
        if (_activeQuest == null)
        {
            return;
        }

        pendingReward.Add(_activeQuest);

        // Parks the finished quest until it is claimed. Listeners receive its QuestData, not the
        // running instance.
        OnQuestWaitForClaim?.Invoke(_activeQuest.OwnerQuest);
    }

    /// <summary>
    /// Returns false for a null quest, an inactive one (which is logged) or one whose active stage
    /// is not complete. For a quest in pendingReward, the items are added with
    /// ProcessMethod.Reject; if that fails, the quest stays pending and the claim can be retried. A
    /// quest not in pendingReward is marked complete without any items. _rewards is cleared and
    /// then filled before the add is attempted.
    /// </summary>
    public bool GetReward(QuestActionsOrder _quest, [CanBeNull] List<Item> _rewards = null)
    {
        if (_quest == null || _quest.Active == null)
        {
            if (_quest != null)
            {
                Debug.LogError("Trying to get reward for quest " + _quest.name + ", but it's inacive!");
            }

            return false;
        }

        _rewards?.Clear();
        if (!_quest.Active.IsComplete())
        {
            return false;
        }

        if (pendingReward.Contains(_quest))
        {
            var rewards = _quest.Active.GetReward();
            _rewards?.AddRange(rewards);
            if (!Player.Current.Items.AddItems(rewards, null, StatisticTag.QUEST, ProcessMethod.Reject, DisplayType.DropNoProject))
            {
                return false;
            }

            OnQuestClaimed?.Invoke(_quest.OwnerQuest, rewards);

            pendingReward.Remove(_quest);
        }

        _quest.IsComplete = true;
        return true;
    }

    public bool IsPlaying(QuestData _quest)
    {
        foreach (var questList in AllQuests)
        {
            if (questList.GetActive(_quest) != null)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsComplete(QuestData _quest)
    {
        foreach (var questList in AllQuests)
        {
            if (questList.IsComplete(_quest))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsPlayingOrComplete(QuestData _quest)
    {
        // A null quest returns true, so a missing reference counts as already played.
        if (_quest == null)
        {
            return true;
        }

        foreach (var questList in AllQuests)
        {
            if (questList.GetActive(_quest) != null || questList.IsComplete(_quest))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each list stops its running instance of the quest, if it has one, and records the quest in
    /// its own complete list. So the quest ends up complete in all four lists.
    /// </summary>
    public void MakeComplete(QuestData _quest)
    {
        foreach (var questList in AllQuests)
        {
            questList.MakeComplete(_quest);
        }
    }

    public QuestActionsOrder GetActive(QuestData _quest)
    {
        foreach (var questList in AllQuests)
        {
            var active = questList.GetActive(_quest);
            if (active != null)
            {
                return active;
            }
        }

        return null;
    }

    public static event Action OnFestivalStart;
    public static event Action OnFestivalEnd;
    /// <summary>
    /// The price grows by addedGem every deltaLevel levels past startLevel, using integer division.
    /// With the defaults, level 14 gives 10 + (3 / 1) * 5 = 25, and any level up to 11 gives 10.
    /// With deltaLevel 2, level 14 gives 10 + 1 * 5 = 15.
    /// </summary>
    public int FestivalSpeedUp
    {
        get
        {
            int playerLevel = Player.Current.level;
            return (playerLevel > startLevel) ? defaultPrice + (((playerLevel - startLevel) / deltaLevel) * addedGem) : defaultPrice;
        }
    }

    [HideInInspector]
    public static float currentFestivalMultiplier
    {
        get;
        private set;
    }

    public void EndFestival()
    {
        _festivalQuest = null;
        currentFestivalMultiplier = 1;
        FestivalEndTime = 0;
        OnFestivalEnd?.Invoke();
    }

    public void StartFestival()
    {
        _festivalQuest = null;
        currentFestivalMultiplier = festivalMultiplier;
        // The end time is on Clocks.time, the same clock that FestTimer and Deserialize compare
        // against.
        FestivalEndTime = Clocks.time + festivalTime;
        OnFestivalStart?.Invoke();
        StartCoroutine(FestTimer());
    }

    /// <summary>
    /// Polls once per second rather than waiting festivalTime once, so a changed FestivalEndTime
    /// takes effect within a second. BeforeDeserialize stops this coroutine with StopAllCoroutines.
    /// </summary>
    private IEnumerator FestTimer()
    {
        var tm = new WaitForSeconds(1);
        while (Clocks.time < FestivalEndTime)
        {
            yield return tm;
        }

        EndFestival();
    }

    public static event Action OnFestivalRepaired;

    [HideInInspector]
    public bool FestivalIsRepaired
    {
        get;
        private set;
    }
    [HideInInspector]
    public bool IsFirstFestival
    {
        get;
        private set;
    }
    
    public bool IsFestivalActive()
    {
        return Player.Current.Quests.FestivalEndTime > Clocks.time;            
    }

    /// <summary>
    /// An already repaired festival returns true without touching items. If the items cannot be
    /// removed, it opens Payment with a callback that calls this method again with _forced set, and
    /// returns false for now. The forced call still tries to remove the items, but marks the
    /// festival repaired whatever that returns.
    /// </summary>
    public bool TryRepairFestival(bool _forced = false)
    {
        if (FestivalIsRepaired)
        {
            return true;
        }

        if (!Player.Items.RemoveItems(FestivalRepairItems,
                                      Festival.Instance.gameObject,
                                      StatisticTag.REPAIR)
            && !_forced)
        {              
            Payment.Pay(FestivalRepairItems, StatisticTag.REPAIR, () => TryRepairFestival(true), null, Festival.Instance.gameObject);
            return false;
        }

        FestivalIsRepaired = true;
        OnFestivalRepaired?.Invoke();
        return true;
    }

    /// <summary>
    /// Compares the number of candidate item ids from QuestItemList with count. The default of 0
    /// always passes.
    /// </summary>
    public bool CheckTaskList(int count = 0)
    {
        List<int> productList = new List<int>(QuestItemList());
        if (productList.Count >= count)
            return true;
        return false;
    }

    public OtherQuestInfo FestivalQuest
    {
        get
        {
            if (_festivalQuest == null || _festivalQuest.tasks.Length < 1)
            {                
                // The first festival uses FirstFestivalItems, and IsFirstFestival is cleared once
                // that list yields tasks. Later festivals get up to three random product tasks
                // without rewards.
                _festivalQuest = IsFirstFestival ? GenerateOterQuestInfo(FirstFestivalItems, false) : GenerateOterQuestInfo(false);
            }

            return _festivalQuest;
        }
    }

    /// <summary>
    /// Sums reward counts per item id across all tasks and returns one Item per id, skipping
    /// categories None and Currency. Two tasks rewarding 3 and 4 of the same item give one entry of
    /// 7.
    /// </summary>
    public List<Item> ProbableReward(OtherQuestInfo questInfo)
    {
        List<Item> rewards = new List<Item>();
        Dictionary<int, int> mapItems = new Dictionary<int, int>();

        foreach (OtherQuestTask task in questInfo.tasks)
        {
            foreach (Item item in task.RewardItems)
            {
                if (item.Category.Equals(ItemCategory.None)
                    || item.Category.Equals(ItemCategory.Currency))
                    continue;

                if (mapItems.ContainsKey(item.id))
                    mapItems[item.id] += (int)item.Count;
                else
                    mapItems.Add(item.id, (int)item.Count);
            }
        }

        foreach (KeyValuePair<int, int> keyValue in mapItems)
        {
            Item dropItem = new Item(keyValue.Key, keyValue.Value);
            rewards.Add(dropItem);
        }

        return rewards;
    }

    /// <summary>
    /// The same merge over several reward arrays. Because &amp;&amp; binds tighter than ||,
    /// currency items are kept here when they are Chips.
    /// </summary>
    public List<Item> Rewards(List<Item[]> RewardList)
    {
        Dictionary<int, int> mapItems = new Dictionary<int, int>();

        foreach (Item[] array in RewardList)
        {
            foreach (Item item in array)
            {
                if (item.Category.Equals(ItemCategory.None)
                    || item.Category.Equals(ItemCategory.Currency) && item.Data.id != Player.Items.Chips.id)
                    continue;

                if (mapItems.ContainsKey(item.id))
                    mapItems[item.id] += (int)item.Count;
                else
                    mapItems.Add(item.id, (int)item.Count);
            }
        }

        List<Item> rewards = new List<Item>();
        foreach (KeyValuePair<int, int> keyValue in mapItems)
        {
            Item dropItem = new Item(keyValue.Key, keyValue.Value);
            rewards.Add(dropItem);
        }

        return rewards;
    }

    /// <summary>
    /// Builds one task per list item, in list order. With rewards, each task pays coins equal to
    /// the item's BasicPrice; without, each task gets a single Item(0, 0) reward. An empty list
    /// falls back to the random overload, which leaves IsFirstFestival unchanged.
    /// </summary>
    public OtherQuestInfo GenerateOterQuestInfo(IList<Item> list, bool rewards = false)
    {
        int length = list.Count;

        if (length < 1)
        {
            return GenerateOterQuestInfo(rewards);
        }

        OtherQuestTask[] tasks = new OtherQuestTask[length];
        OtherQuestInfo questInfo = new OtherQuestInfo(tasks);

        for (int i = 0; i < length; i++)
        {
            Item taskItem = list[i];
            Item rewItem = rewards
                               ? new Item(Player.Current.Items.Coins.id, taskItem.Data.BasicPrice)
                               : new Item(0, 0);
            Item[] rewardItems = new Item[] {rewItem};
            OtherQuestTask task = new OtherQuestTask(questInfo, taskItem, rewardItems);

            tasks[i] = task;
        }

        IsFirstFestival = false;
        return questInfo;
    }

    public OtherQuestInfo GenerateOterQuestInfo(bool rewards = false)
    {
        List<int> productList = new List<int>(QuestItemList());
        // With n candidates, n >= 3 gives 3 tasks. Otherwise the count is random in [min(1, n),
        // n], because Random.Range excludes its int maximum: n = 2 gives 1 or 2, and n = 0 gives
        // no tasks.
        byte length = productList.Count < 3 ? (byte)UnityEngine.Random.Range(Mathf.Min(1, productList.Count), productList.Count + 1) : (byte)3;

        OtherQuestTask[] tasks = new OtherQuestTask[length];
        OtherQuestInfo questInfo = new OtherQuestInfo(tasks);

        for (int i = 0; i < length && productList.Count > 0; i++)
        {
            int taskIndex = UnityEngine.Random.Range(0, productList.Count);
            // Each product is used once. Amounts run 5 to 14 with rewards and 1 to 8 without.
            // Rewards pay BasicPrice × amount in coins and ExpOnUse × amount in experience: price
            // 4 with amount 6 pays 24 coins.
            int amount = rewards ? UnityEngine.Random.Range(5, 15) : UnityEngine.Random.Range(1, 9);
            Item taskItem = new Item(productList[taskIndex], amount);
            Item[] rewardItems = rewards ? new Item[2] : new Item[] { new Item(0, 0) };
            if (rewards)
            {
                rewardItems[0] = new Item(Player.Current.Items.Coins.id, taskItem.Data.BasicPrice * (int)taskItem.Count);
                rewardItems[1] = new Item(Player.Current.Items.Experience.id, (int)(taskItem.Data.ExpOnUse * (int)taskItem.Count));
            }
            OtherQuestTask task = new OtherQuestTask(questInfo, taskItem, rewardItems);

            tasks[i] = task;
            productList.RemoveAt(taskIndex);
        }

        return questInfo;
    }


    /// <summary>
    /// Collects Product and Seed ids from the dropper's drop list and from the recipe list of every
    /// player entity that has a job queue.
    /// </summary>
    public List<int> QuestItemList()
    {
        List<int> itemList = new List<int>();

        List<int> dropList = ToolsDropper.GetAllDropItems();
        if (dropList != null)
        {
            foreach (int id in dropList)
            {
                if (ItemDatabase.instance[id].Category == ItemCategory.Product ||
                    ItemDatabase.instance[id].Category == ItemCategory.Seed)
                {
                    itemList.AddOnce(id);
                }
            }
        }

        List<EntityBase> entities = Player.Entities.GetEntities();
        foreach (EntityBase entity in entities)
        {
            ComponentJobQueueData jobQueueData = entity.GetData<ComponentJobQueueData>();
            if (jobQueueData == null)
                continue;
            foreach (ItemCraftData craftData in jobQueueData.Settings.RecipeList)
            {
                int id = craftData.Item.id;
                if (ItemDatabase.instance[id].Category == ItemCategory.Product || 
                    ItemDatabase.instance[id].Category == ItemCategory.Seed)
                {
                    itemList.AddOnce(id);
                }
            }
        }

        return itemList;
    }

    /// <summary>
    /// The Generic list reshuffles whenever it begins from scratch. When it runs out, it erases its
    /// completion history and begins again 3600 seconds later on the clock, so generic quests
    /// repeat.
    /// </summary>
    private void Awake()
    {
        QuestsGeneric.OnBegin += () => { QuestsGeneric.Shuffle(); };
        QuestsGeneric.OnEnd += () =>
        {
            QuestsGeneric.EraseProgress();
            this.CallTimeoutByClock(() =>
            {
                QuestsGeneric.Begin();
            }, 3600f);
        };

        Player.OnLoaded += this.OnStart;
        Player.OnLevelUpAnimation += OnStartNoTimeout;
    }

    private void OnEnable()
    {
        TutorialBase.OnGlobalStopEvent += OnTutorEnd;
    }

    private void OnDisable()
    {
        TutorialBase.OnGlobalStopEvent -= OnTutorEnd;
    }

    void OnTutorEnd(TutorialBase _tutorialBase)
    {
        foreach (var questList in AllQuests)
        {
            questList.Begin();
        }
    }

    private void OnDestroy()
    {
        Player.OnLoaded -= this.OnStart;
        Player.OnLevelUpAnimation -= OnStartNoTimeout;
    }

    private void QuestComplete(QuestActionsOrder _quest)
    {
        OnQuestComplete?.Invoke(_quest);
    }

    /// <summary>
    /// Removing OnTutorEnd before re-adding it keeps a single subscription across loads. Lists are
    /// stopped and the shared queues cleared so no quest from the previous state survives.
    /// StopAllCoroutines also ends list timers, which lists start on this component.
    /// </summary>
    public override void BeforeDeserialize()
    {
        TutorialBase.OnGlobalStopEvent -= OnTutorEnd;
        foreach (var questList in AllQuests)
        {
            questList.Stop();
        }

        pendingReward.Clear();
        questsQueued.Clear();
        activeQuests.Clear();
        TutorialBase.OnGlobalStopEvent += OnTutorEnd;
        StopAllCoroutines();
    }

    /// <summary>
    /// fqst is written only while a festival task set is cached, and ftm only while an end time is
    /// set.
    /// </summary>
    public override JsonObject Serialize()
    {
        JsonObject data = new JsonObject();
        data["gen"] = QuestsGeneric.Serialize();
        data["str"] = QuestsStory.Serialize();
        data["chr"] = QuestsCharacter.Serialize();
        data["spc"] = QuestsSpecial.Serialize();

        if (_festivalQuest != null)
        {
            data.Add("fqst", _festivalQuest.Serialize());
        }
        data["frep"] = FestivalIsRepaired;
        data["fmul"] = currentFestivalMultiplier;
        if (FestivalEndTime > 0)
        {
            data["ftm"] = FestivalEndTime;
        }
        data["ffirst"] = IsFirstFestival;
        return data;
    }

    /// <summary>
    /// This is where each list gets this manager as its owner. For the current player, a saved
    /// multiplier above 1 resumes the festival. With no stored end time, the festival runs a full
    /// festivalTime from now. If the end time has already passed, only the multiplier is reset.
    /// </summary>
    public override void Deserialize(JsonObject _data)
    {
        QuestsGeneric.Deserialize(this, _data.Get<JsonObject>("gen"));
        QuestsStory.Deserialize(this, _data.Get<JsonObject>("str"));
        QuestsCharacter.Deserialize(this, _data.Get<JsonObject>("chr"));
        QuestsSpecial.Deserialize(this, _data.Get<JsonObject>("spc"));

        FestivalIsRepaired = _data.Get<bool>("frep");
        IsFirstFestival = _data.Get("ffirst", true);
        currentFestivalMultiplier = _data.Get("fmul", 1f);
        FestivalEndTime = _data.Get<long>("ftm");
        if (Player.IsCurrent() && currentFestivalMultiplier > 1f)
        {
            if (FestivalEndTime == 0)
            {
                FestivalEndTime = Clocks.time + festivalTime;
            }

            if (Clocks.time < FestivalEndTime)
            {
                StartCoroutine(FestTimer());
            }
            else
            {
                currentFestivalMultiplier = 1f;
            }
        }

        // The saved festival tasks are read only to return the item of each active task to the
        // player. The task array is then emptied, so the FestivalQuest getter generates a new set.
        _festivalQuest = new OtherQuestInfo();
        _festivalQuest.Deserialize(_data.Get<JsonObject>("fqst"), null);
        foreach (var task in _festivalQuest.tasks)
        {
            if (task.State == OtherQuestState.active)
            {
                Player.Items.AddItem(task.Item, null, StatisticTag.QUEST);
            }
        }

        _festivalQuest.tasks = new OtherQuestTask[0];
    }

    private void OnStart(Player _player)
    {
        // Reacts only to the load of the player that owns this manager.
        if (_player == Player)
        {
            OnStart();
        }
    }

    private void OnStart(Player _player, bool _b)
    {
        OnStart(_player);
    }

    /// <summary>
    /// On level-up, while enabled, lists begin with timeouts ignored. Quests started here do not
    /// launch the delay timer, and the fill loop does not stop after each start.
    /// </summary>
    private void OnStartNoTimeout(Player _player)
    {
        if (isEnabled)
        {
            foreach (var questList in AllQuests)
            {
                questList.Begin(true);
            }
        }
    }

    private void OnStart()
    {
        IsEnabled = isEnabled;
    }

}
