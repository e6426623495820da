/*
 * Runs a delivery station that keeps a board of generated car orders, sends the vehicle out on a
 * timed job and pays out when it returns. The board is built lazily by RefreshCarQuests or topped
 * up on level-up, and each order comes from GenerateCarQuestInfo, which may swap in a special
 * order for an item the player holds in bulk. StartQuest sets a positive NextArriveTime, Return
 * clears it and allows the reward when an order is active, and TakeCarReward completes that order.
 * Deleted orders keep a stored value, stay on the board and are saved separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

[RequireComponent(typeof (ComponentJobQueueData))]
[RequireComponent(typeof (ComponentMapObjectData))]
public class EntityDelivery : EntityBase
{
    [Tooltip("Уровень, необходимый для разблокирования автостанции")]
    public int Level;
    
    [Tooltip("Настройки специальных квестов доставки")]
    [SerializeField]
    private List<SpechialCarQuest> specialCarQuests = new List<SpechialCarQuest>();
    
    [Tooltip("Требуемый квест пред тем, как площадка станет доступна")]
    [Id(typeof(QuestDatabase))]
    public int QuestRequired = -1;
    
    [Tooltip("Генератор машинки")]
    [Id(typeof(TaskDatabase))]
    [SerializeField]
    private int carGenerator = 1;
    /// <summary>
    /// Set by ForceStart and cleared in Return once the camera has been sent to the returning
    /// vehicle.
    /// </summary>
    private bool isFirstQuest;

    private ComponentJobQueueData jobs;

    [SerializeField]
    [Tooltip("Количество айтемов, вызывающее генерацию специальных квестов")]
    private int minOverflowCount = 10;
    [Tooltip("Время генерации нового квеста в секундах")]
    public long NewCarQuestTime = 60;
    /// <summary>
    /// With the default expression a level-5 player gets 5 * 10 = 50, which StartQuest passes
    /// straight to the job queue.
    /// </summary>
    [SerializeField]
    [ExpressionArgument("L", 0, "Уровень игрока")]
    private Expression cooldown = new Expression("L * 10");
    /// <summary>
    /// With the default expression, level 8 gives min(9, 2 + 2) = 4 orders, and from level 28 on
    /// the cap of 9 applies.
    /// </summary>
    [Tooltip("Количество заказов, доступных на доске")]
    [SerializeField]
    [ExpressionArgument("L", 1, "Уровень игрока")]
    private Expression taskCount = new Expression("min(9, 2 + L * 0.25)");

    public Action OnTakeReward;
    public Action OnReturn;
    public Action<int> OnOrderCountChange;

    /// <summary>
    /// Order board; after RefreshCarQuests or Deserialize the deleted orders come first.
    /// </summary>
    private List<CarQuestInfo> carQuests = new List<CarQuestInfo>();
    /// <summary>
    /// Last ready state sent to the animator, so CheckQuestReady sets the bool only when the state
    /// changes.
    /// </summary>
    private bool anyQuestReady;
    /// <summary>
    /// Maps a deleted order to a stored long value; these orders stay in carQuests, are skipped
    /// when counting ready orders and are saved apart from the live ones.
    /// </summary>
    public Dictionary<CarQuestInfo, long> DeletedCarQuestsManager = new Dictionary<CarQuestInfo, long>();
    public static event Action OnCarQuestDone;

    [Tooltip("Количество наименований квестов (quest_name#i#)")]
    public int DeliveryQuestNamesCount;

    public bool IsUnlocked
    {
        // Both checks must pass: the player level, and the required quest (looked up by
        // QuestRequired) is being played or is complete.
        get { return Player.level >= Level && Player.Quests.IsPlayingOrComplete(QuestDatabase.Instance[QuestRequired]); }
    }

    public Helicopter Vehicle { get; set; }
    public bool CanTakeReward { get; set; }
    public CarQuestInfo ActiveCarQuest { get; set; }
    public List<string> EnabledNames { get; set; }


    public int Cooldown
    {
        get { return cooldown.EvaluateToInt(new Expression.Arg("L", Player.level)); }
    }

    public virtual int TaskCount
    {
        get { return taskCount.EvaluateToInt(new Expression.Arg("L", Player.level)); }
    }

    public long NextArriveTime { get; set; }

    public List<CarQuestInfo> CarQuests
    {
        get
        {
            // Fills an empty list lazily; if the station is locked, RefreshCarQuests returns early
            // and the list stays empty.
            if (carQuests.Count < 1)
            {
                RefreshCarQuests();
            }

            return carQuests;
        }
    }

    private void OnLevelUp(Player obj)
    {
        // A level-up can raise TaskCount, so new orders are appended only while the station is
        // unlocked.
        if (IsUnlocked)
        {
            UpdateQuestCount();
        }
    }

    private void OnItemsUpdated(int pId, int pCount, StatisticTag pStatisticTag)
    {
        CheckQuestReady();
    }

    protected override void Init()
    {
        base.Init();

        // The name pool quest_name1..quest_nameN is built only when the player has a quest
        // component; GenerateCarQuestInfo draws names from it and TakeCarReward puts them back.
        if (Player.Quests != null)
        {
            EnabledNames = new List<string>();
            for (int i = 1; i <= DeliveryQuestNamesCount; i++)
            {
                EnabledNames.Add("quest_name" + i);
            }

        }
        
        Player.OnLevelUp += OnLevelUp;

        jobs = GetData<ComponentJobQueueData>();
        var mapObjectData = GetData<ComponentMapObjectData>();
        // The first tap on the map object goes to OnTap, which either pays out or opens the order
        // window.
        mapObjectData.OnSelectFirst += OnTap;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        base.Destroy(_isClearing, _removeViewObject);
        // Removes the level-up handler added in Init.
        Player.OnLevelUp -= OnLevelUp;
    }

    protected override void OnViewEnable()
    {
        if (Player.Quests != null)
        {
            Player.Items.ItemsUpdatedEvent += OnItemsUpdated;
        }

        // A locked station hooks item updates but leaves the vehicle and the ready count alone.
        if (IsUnlocked == false)
        {
            return;
        }

        // With no job, or with less than 3 left on the job timer, the trip is treated as over and
        // the vehicle is hurried back to call Return; otherwise OnJobFinish summons it when the
        // job ends.
        if (!jobs.GotJob() || jobs.GetCurrentJob().Timer < 3)
        {
            Vehicle.SpeedUp(Return);
        }
        else
        {
            jobs.OnProduceFinish += OnJobFinish;
        }

        CheckQuestReady();
    }

    protected override void OnViewDisable()
    {
        if (Player.Quests != null)
        {
            Player.Items.ItemsUpdatedEvent -= OnItemsUpdated;
        }

        jobs.OnProduceFinish -= OnJobFinish;
    }

    public void SpeedUp(Vehicle.EventHandler onReturn = null)
    {
        // Finishes the current job at once; NextArriveTime of -1 lets StartQuest run again, and
        // onReturn goes to the vehicle to call when it is back.
        CanTakeReward = false;
        NextArriveTime = -1;
        jobs.DoCurrentJob();
        if (Vehicle != null)
        {
            Vehicle.SpeedUp(onReturn);
        }
    }

    public void Return()
    {
        NextArriveTime = 0;
        // The reward is claimable only if an order was actually out; a Return with no
        // ActiveCarQuest leaves CanTakeReward false.
        CanTakeReward = ActiveCarQuest != null;
        if (OnReturn != null)
        {
            OnReturn();
        }
        // Drops the job-finish handler so a later job end does not summon the vehicle again.
        jobs.OnProduceFinish -= OnJobFinish;

        // Only the trip started by ForceStart moves the camera to the vehicle, and that move is
        // queued behind other GUI actions.
        if (CanTakeReward && isFirstQuest)
        {
            GUIManager.Instance.CallInQueue(() =>
            {
                GameCamera.instance.ShowObject(Vehicle.transform, null, false, Vector3.zero, true);
            });
            isFirstQuest = false;
        }
    }

    public bool OnTap(bool isCurrent)
    {
        // Returns false when the tap paid out a reward or did nothing, and true only when the
        // order window was opened.
        if (isCurrent && Vehicle != null)
        {
            if (CanTakeReward)
            {
                TakeCarReward();
                return false;
            }

            GUIManager.Instance.OpenWindow<UICarQuests>(this);

            return true;
        }

        return false;
    }


    private void UpdateQuestCount()
    {
        // Only adds orders up to TaskCount and never removes any. New orders skip the overflow
        // check, so they are never special. Example: TaskCount 4 with 3 orders adds one.
        if (TaskCount > carQuests.Count)
        {
            for (var i = carQuests.Count; i < TaskCount; i++)
            {
                carQuests.Add(GenerateCarQuestInfo());
            }
        }

        CheckQuestReady();
    }

    public void CheckQuestReady()
    {
        var animator = IsUnlocked ? GetViewComponentInChildren<Animator>() : null;

        var readyIconCount = 0;

        // Goes through CarQuests, so an empty board is rebuilt first.
        foreach (var carQuest in CarQuests)
        {
            // Deleted orders are matched by Number, so a ready order sharing a number with a
            // deleted one is not counted.
            var isReady = carQuest.IsReady() && !DeletedCarQuestsManager.Keys.Any(x => x.Number == carQuest.Number);

            if (isReady)
            {
                readyIconCount++;
            }
        }

        OnOrderCountChange.Execute(readyIconCount);

        // The animator is touched only when the station is unlocked and the any-ready state flips,
        // e.g. from 0 ready orders to 2.
        if (animator != null && anyQuestReady != (readyIconCount != 0))
        {
            anyQuestReady = readyIconCount != 0;

            animator.SetBool("IsEnabled", anyQuestReady);
        }
    }

    public void TakeCarReward()
    {
        // Does nothing without an active order. OnTakeReward listeners read ActiveCarQuest to pay
        // coins and experience, so it is cleared only after them, and the order's name goes back
        // into EnabledNames for reuse.
        if (ActiveCarQuest != null)
        {
            if (OnCarQuestDone != null)
            {
                OnCarQuestDone();
            }

            if (ActiveCarQuest.quest != null)
            {
                Player.DeliveryQuests.complete(ActiveCarQuest.quest);
            }

            if (OnTakeReward != null)
            {
                OnTakeReward();
            }

            EnabledNames.Add(ActiveCarQuest.Name);
            ActiveCarQuest = null;
            CanTakeReward = false;
        }
    }

    public void StartQuest()
    {
        // A positive value means a trip is under way; 0 (after Return) and -1 (after SpeedUp or
        // ForceStart) allow a new start.
        if (NextArriveTime > 0)
        {
            return;
        }

        jobs.AddJob(Cooldown);
        jobs.OnProduceFinish += OnJobFinish;
        Vehicle.Send(Return);

        // Arrival time is the job length plus the vehicle's return time, e.g. 50 + 10 = 60.
        NextArriveTime = Cooldown + Vehicle.ReturnTime;
    }

    private void OnJobFinish(ComponentJobQueueData componentJob, EntityJob job)
    {
        // When the job ends the vehicle is called back with a delay argument of 0, and Return runs
        // on arrival.
        if (Vehicle != null)
        {
            Vehicle.Summon(Return, 0);
        }
    }

    public void ForceStart(Vehicle.EventHandler onComplete)
    {
        // Resets the trip state for a guided first trip, then calls onComplete at once if the
        // vehicle is free, or after summoning it with a delay argument of 5.
        isFirstQuest = true;
        CanTakeReward = false;
        NextArriveTime = -1;
        if (Vehicle.available)
        {
            onComplete();
        }
        else
        {
            Vehicle.Summon(onComplete, 5);
        }
    }

    public void RefreshCarQuests()
    {
        if (!IsUnlocked)
        {
            return;
        }

        // Deleted orders are re-added first and count toward TaskCount, then fresh orders fill the
        // rest with the overflow check on. Example: TaskCount 4 with one deleted order keeps 1 and
        // generates 3; if deleted orders already reach TaskCount, none are generated.
        carQuests.Clear();

        var delIndex = 0;
        foreach (var kvp in DeletedCarQuestsManager)
        {
            carQuests.Add(kvp.Key);
            delIndex++;
        }

        for (var i = delIndex; i < TaskCount; i++)
        {
            carQuests.Add(GenerateCarQuestInfo(true));
        }
    }

    public CarQuestInfo GetSpecialQuest()
    {
        // Returns the first special order on the board, or null.
        foreach (var quest in carQuests)
        {
            if (quest.IsSpecialQuest)
            {
                return quest;
            }
        }

        return null;
    }

    public CarQuestInfo GenerateCarQuestInfo(bool checkOverflow = false)
    {
        // Starts from a quest generated from the carGenerator task; each of its tasks becomes an
        // OtherQuestTask carrying the whole quest reward.
        var qinfo = Player.Current.DeliveryQuests.GenerateQuest(TaskDatabase.instance[carGenerator]);
        var questInfo = new CarQuestInfo();

        questInfo.quest = qinfo;

        questInfo.tasks = new OtherQuestTask[qinfo.tasks.Count];
        for (var i = 0; i < qinfo.tasks.Count; i++)
        {
            questInfo.tasks[i] = new OtherQuestTask(questInfo, qinfo.tasks[i].Item, qinfo.rewards.ToItems());
        }

        // A copy of the player's quest item ids, which the special branch shrinks as it picks
        // items.
        var items = new List<int>(Player.Quests.QuestItemList());

        if (qinfo.complex != QuestComplexity.Premade && checkOverflow)
        {
            var overflowItem = 0;
            var overflowItemCount = 0;

            // Picks the item with the highest count that is at least minOverflowCount, and ties
            // keep the earlier item. Example with a minimum of 10: counts 12, 30, 30 choose the
            // second item. A result of 0 means none qualified.
            foreach (var itemId in items)
            {
                var itemCount = Player.Current.Items.ItemCount(itemId);
                if (itemCount >= minOverflowCount && itemCount > overflowItemCount)
                {
                    overflowItem = itemId;
                    overflowItemCount = itemCount;
                }
            }

            var specialQuest = GetSpecialQuest();

            // A special order replaces the generated one only when an overflow item exists and
            // there is no live special order: none on the board, or it is deleted, or it is the
            // order out on a trip.
            if (overflowItem != 0 && (specialQuest == null || DeletedCarQuestsManager.ContainsKey(specialQuest) || specialQuest == ActiveCarQuest))
            {
                if (specialCarQuests.Count != 0)
                {
                    var sq = specialCarQuests[UnityEngine.Random.Range(0, specialCarQuests.Count)];
                    // Integer Random.Range excludes its upper bound, so the +1 makes each
                    // configured range inclusive.
                    var storageItemCount = UnityEngine.Random.Range(sq.StorageItemMinTypeCount, sq.StorageItemMaxTypeCount + 1);
                    var otherItemCount = UnityEngine.Random.Range(sq.OtherItemMinTypeCount, sq.OtherItemMaxCount + 1);
                    // One goal task plus the storage and other tasks, capped by the number of
                    // available item ids. Example: storage 2 and other 1 give 4 tasks, or 3 if
                    // only 3 ids exist.
                    var n = Math.Min(1 + storageItemCount + otherItemCount, items.Count);

                    var extraTasks = new OtherQuestTask[n];
                    
                    // The special order is built fresh, so it has no underlying quest, and its
                    // tasks get a null owner.
                    questInfo = new CarQuestInfo();

                    questInfo.IsSpecialQuest = true;
                    
                    for (var i = 0; i < n; i++)
                    {
                        var id = 0;
                        var count = 0;
                        // Task 0 asks for the overflow item. Tasks 1..storageItemCount take the
                        // first remaining item the player holds and ask for 1 to min(held, 4). Any
                        // task still without an item gets a random remaining item and asks for 1
                        // to 4.
                        if (i == 0)
                        {
                            id = overflowItem;
                            count = UnityEngine.Random.Range(sq.GoalItemMinCount, sq.GoalItemMaxCount + 1);
                        }
                        else if (i > 0 && i < 1 + storageItemCount)
                        {
                            foreach (var itemId in items)
                            {
                                if (Player.Current.Items.ItemCount(itemId) > 0)
                                {
                                    id = itemId;
                                    count = UnityEngine.Random.Range(1, Math.Min(Player.Current.Items.ItemCount(itemId) + 1, 5));
                                    break;
                                }
                            }
                        }

                        if (id == 0)
                        {
                            id = items[UnityEngine.Random.Range(0, items.Count)];
                            count = UnityEngine.Random.Range(1, 5);
                        }
                        
                        var item = new Item(id, count);
                        // Each task pays BasicPrice times count in coins and ExpOnUse times count
                        // in experience, e.g. price 5 and count 3 give 15 coins.
                        var reward = new[]
                        {
                            new Item(Player.Current.Items.Coins.id, item.Data.BasicPrice * count),
                            new Item(Player.Current.Items.Experience.id, (int) item.Data.ExpOnUse * count)
                        };
                        var task = new OtherQuestTask(null, item, reward);
                        extraTasks[i] = task;
                        // Removing the id stops later tasks from asking for the same item.
                        items.Remove(id);
                    }

                    questInfo.tasks = extraTasks;
                }
            }
        }

        if (questInfo != null)
        {
            // Names come from the delivery entity found on the player; if none is found, the
            // method returns null.
            var player = Player.Entities.GetEntity<EntityDelivery>();

            if (player == null)
            {
                return null;
            }

            // A drawn name is removed from the pool, so it is not reused until TakeCarReward puts
            // it back; an empty pool falls back to a random quest_name1..N, which may repeat.
            if (player.EnabledNames.Count > 0)
            {
                var id = UnityEngine.Random.Range(0, player.EnabledNames.Count);
                questInfo.Name = player.EnabledNames[id];
                player.EnabledNames.Remove(questInfo.Name);
            }
            else
            {
                var face = UnityEngine.Random.Range(1, player.DeliveryQuestNamesCount + 1);
                questInfo.Name = "quest_name" + face;
            }
        }

        return questInfo;
    }

    /// <summary>
    /// Inclusive ranges for building a special order, drawn once per special order in
    /// GenerateCarQuestInfo.
    /// </summary>
    [Serializable]
    private class SpechialCarQuest
    {
        [Tooltip("Минимальное количество целевой сущности")]
        public int GoalItemMinCount;
        [Tooltip("Максимальное количество целевой сущности")]
        public int GoalItemMaxCount;
        [Tooltip("Минимальное количество сущностей, которые точно есть на складе")]
        public int StorageItemMinTypeCount;
        [Tooltip("Максимальное количество сущностей, которые точно есть на складе")]
        public int StorageItemMaxTypeCount;
        [Tooltip("Минимальное количество прочих сущностей")]
        public int OtherItemMinTypeCount;
        [Tooltip("Максимальное количество прочих сущностей")]
        public int OtherItemMaxCount;
    }

    public override JsonObject Serialize()
    {
        var obj = base.Serialize();

        // Saved layout: carqst holds the active order, delquests pairs each deleted order (delq)
        // with its qtime value, t holds NextArriveTime, and carquest lists the remaining orders.
        if (ActiveCarQuest != null)
        {
            obj["carqst"] = ActiveCarQuest.Serialize();
        }

        var deletedManager = new JsonArray();
        foreach (var pair in DeletedCarQuestsManager)
        {
            var jsonElement = new JsonObject();
            jsonElement.Add("qtime", pair.Value);
            jsonElement.Add("delq", pair.Key.Serialize());
            deletedManager.Add(jsonElement);
        }

        obj.Add("delquests", deletedManager);

        obj.Add("t", NextArriveTime);

        var carQuests = new JsonArray();

        // Reading CarQuests can rebuild an empty board before saving; deleted orders are skipped
        // because delquests already holds them.
        foreach (var quest in CarQuests)
        {
            if (DeletedCarQuestsManager.ContainsKey(quest))
            {
                continue;
            }

            var jsonElement = new JsonObject();

            jsonElement.Add("carq", quest.Serialize());
            carQuests.Add(jsonElement);
        }

        obj.Add("carquest", carQuests);

        return obj;
    }

    public override void Deserialize(JsonObject _data)
    {
        var activeCarQuest = _data.Get("carqst", (JsonObject) null);

        // A saved active order also empties the board before the lists below are read into it.
        if (activeCarQuest != null)
        {
            ActiveCarQuest = new CarQuestInfo();
            ActiveCarQuest.Deserialize(_data.Get("carqst", (JsonObject) null), Player);
            this.carQuests.Clear();
        }

        DeletedCarQuestsManager.Clear();

        var deletedManager = _data.Get("delquests", (JsonArray) null);
        if (deletedManager != null)
        {
            // Deleted orders are read back to front and placed in both the map and the board, so
            // they lead the board as RefreshCarQuests arranges it.
            for (var i = deletedManager.Count - 1; i >= 0; i--)
            {
                var jsonElement = (JsonObject) deletedManager[i];
                var quest = new CarQuestInfo();
                quest.Deserialize(jsonElement.Get("delq", (JsonObject) null), Player);
                DeletedCarQuestsManager.Add(quest, jsonElement.Get("qtime", 0L));
                this.carQuests.Add(quest);
            }
        }

        NextArriveTime = _data.Get("t", 0L);

        var carQuests = _data.Get("carquest", (JsonArray) null);
        if (carQuests != null)
        {
            for (var i = 0; i < carQuests.Count; i++)
            {
                var jsonElement = (JsonObject) carQuests[i];
                var quest = new CarQuestInfo();
                quest.Deserialize(jsonElement.Get("carq", (JsonObject) null), Player);
                this.carQuests.Add(quest);
            }
        }

        // The base entity data is read last, after the delivery state.
        base.Deserialize(_data);
    }
}
