/*
 * A single train at the railway. The player buys it with items; it holds one Request per carriage,
 * generated from a task database entry, and cycles between waiting at the station and travelling.
 * When every request is complete, TrySend sends it away for the railway's cooldown. A
 * once-per-second coroutine watches NextArriveTime and summons the train back. TakeRewards then
 * pays out, animates the carriages and, after a short pause, sends the empty train off and
 * generates new requests. Setup runs when the view is enabled, or waits for the player's
 * after-load event if loading has not finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Item = Mimenia.SDK.Items.Item;
using Random = System.Random;

[EntityFriendKeepBehaviour]
public class EntityTrain : EntityBase, ISender
{
    [Header("Unlocking")]
    public bool IsBought = false;
    [Tooltip("Уровень доступности для покупки")]
    public int Level = 1;
    [Tooltip("Цена докупки")]
    public ItemLight[] Price;

    [Header("Tasks")]
    [SerializeField]
    [Id(typeof(TaskDatabase))]
    private int requestGenerator = 0;
    /// <summary>
    /// Zero means the count is not decided yet; the TaskCount getter fills it on first read.
    /// </summary>
    private int taskCount = 0;
    /// <summary>
    /// Inclusive range for a random carriage count, used when no premade quest applies.
    /// </summary>
    [SerializeField]
    private IntPair carriageCount;
    /// <summary>
    /// One request per carriage. A null slot means the request was cleared after rewards or never
    /// generated.
    /// </summary>
    public EntityRailway.Request[] Requests = new EntityRailway.Request[1];

    [NonSerialized]
    /// <summary>
    /// Время, когда поезд приедет
    /// </summary>
    public long NextArriveTime;

    public event Action<EntityTrain> OnAvailable;
    public event Action<EntityTrain> OnSend;
    public event Action OnGenerate;

    public TaskData RequestGenerator
    {
        get { return TaskDatabase.instance[requestGenerator]; }
    }

    public IntPair CarriageCount
    {
        get { return carriageCount; }
    }

    public int TaskCount
    {
        get
        {
            // A premade quest from the generator takes priority and fixes the count to its number
            // of tasks. Otherwise, for example, a range of 2..4 calls r.Next(2, 5), which yields
            // 2, 3 or 4 because the upper bound is exclusive.
            if (taskCount == 0 && Player.TrainQuests != null)
            {
                PremadeQuest quest = Player.TrainQuests.GotPremade(RequestGenerator.PremadeQuests);
                if (quest != null)
                {
                    taskCount = quest.tasks.Count;
                }
                else
                {
                    Random r = new Random();
                    taskCount = r.Next(carriageCount.Left, carriageCount.Right + 1);
                }
            }
            return taskCount;
        }
        set { taskCount = value; }
    }

    public int SecondsTillArrival
    {
        // Never negative. It is also zero when the train has not been sent, or after SpeedUp set
        // -1.
        get { return NextArriveTime > 0 ? Mathf.Max(0, (int)(NextArriveTime - Clocks.time)) : 0; }
    }

    EntityRailway entityRailway;

    public EntityRailway EntityRailway
    {
        get
        {
            if (entityRailway == null)
            {
                entityRailway = Player.Entities.GetEntity<EntityRailway>();
            }
            return entityRailway;
        }
        
    }

    public Train Train { get; private set; }

    public bool IsAvailable
    {
        get { return Train != null && Train.available; }
    }

    public void Unlock()
    {
        // No payment is attempted if the train is already bought or the player's level is too low.
        if (IsBought || Player.level < Level)
            return;

        // The callback runs only after payment succeeds. It generates requests before summoning,
        // so the arriving train already carries tasks.
        Payment.Pay(ItemLight.AsItems(Price), StatisticTag.BuyingTrain, () =>
        {
            IsBought = true;
            Generate();
            Train.SummonTrain(TrainReturn, true);

            if (ViewObject != null)
                Bubbles.Hide(ViewObject.BubbleNode, "buy");
        }, null, ViewGameObject);
    }

    /// <summary>
    /// Marks the request's quest as done, then sends the train if that was the last incomplete
    /// request.
    /// </summary>
    public void OnComplete(EntityRailway.Request request)
    {
        Player.Current.TrainQuests.complete(request.BaseQuest);
        TrySend();
    }

    void OnLoad(Player player, bool b)
    {
        // Runs once per subscription; it unsubscribes before any checks.
        Player.OnAfterLoaded -= OnLoad;

        // Loads of other players are ignored.
        if (player != Player)
            return;

        if (ViewObject == null)
        {
            Debug.LogError("Train is not initialized!");
            return;
        }

        // Removing the handler before adding it keeps a single onReturn subscription across
        // repeated view enables.
        Train.onReturn -= Train_onReturn;
        Train.onReturn += Train_onReturn;

        // Keeps at least one request slot so later code has an array to walk.
        if (Requests.Length == 0)
            Requests = new EntityRailway.Request[1];

        Train.UpdateWagons();
        if (EntityRailway.IsAvailible && IsBought)
        {
            // The train is summoned at once if its arrival time has passed or the map belongs to
            // someone else. Otherwise the wait timer summons it at NextArriveTime.
            if (Clocks.time > NextArriveTime || !Player.IsCurrent())
            {
                // Only the map owner regenerates requests. A single null slot causes the whole
                // array to be generated again.
                if (Player.IsCurrent() && Requests.ToList().FindAll(x => x == null).Count > 0)
                {
                    // generate new requests if some are missing
                    Generate();
                }
                Train.SummonTrain(TrainReturn, true);
            }
            else
            {
                StartWaitTimer();
            }
        }

        // For bot friends, requests come from FireBaseSettings, indexed by this train's position
        // in the railway's list; t stays -1 if the train is not found. Deserialize does not load
        // requests in this case.
        if (SocialManager.ActiveFriend != null && SocialManager.ActiveFriend.isBot && IsBought)
        {
            int t = -1;
            for (int i = 0; i < EntityRailway.Trains.Length; i++)
            {
                if (EntityRailway.Trains[i].ID == ID)
                    t = i;
            }
            Requests = FireBaseSettings.Instance.GetRequests(t);
        }

        RefreshBubble();
        // EntityRailway_OnRepaired unsubscribes itself, so this pair fires at most once per load.
        EntityRailway.OnRepaired -= EntityRailway_OnRepaired;
        EntityRailway.OnRepaired += EntityRailway_OnRepaired;
    }

    void Train_onReturn()
    {
        // onReturn can fire without the train being at the station; only an available train
        // refreshes its carriages, loads them and raises OnAvailable.
        if (Train.available)
        {
            Refresh();
            Load();

            if (OnAvailable != null)
                OnAvailable.Invoke(this);
        }
    }

    void EntityRailway_OnRepaired()
    {
        EntityRailway.OnRepaired -= EntityRailway_OnRepaired;
        RefreshBubble();

        if (IsBought)
        {
            Train.SummonTrain(TrainReturn, true);
        }
    }

    void RefreshBubble()
    {
        if (ViewObject == null)
            return;

        // Cleared on every refresh so at most one level-up handler exists; it is added again below
        // only while the level is too low.
        Player.OnLevelUp -= Player_OnLevelUp;
        Bubbles.Hide(ViewObject.BubbleNode, "buy");

        if (!Player.IsCurrent())
            return;
        if (!EntityRailway.IsRepaired)
            return;

        if (!IsBought)
        {
            // Player_OnLevelUp calls RefreshBubble again once the player reaches Level, and the
            // buy bubble then appears.
            if (Level > Player.level)
            {
                Player.OnLevelUp += Player_OnLevelUp;
                return;
            }

            Bubbles.ShowCustom(ViewObject.BubbleNode, "buy",
                Bubbles.BIcon(EntityData.icon, () => { WindowBase.Open<UIBuyTrain>(this); }, false));
        }
    }

    void Player_OnLevelUp(Player obj)
    {
        if(obj == Player && Level <= Player.level)
        {
            Player.OnLevelUp -= Player_OnLevelUp;
            RefreshBubble();
        }
    }

    void Refresh()
    {
        // Refresh and Load both do nothing while the player is below the railway level.
        if (EntityRailway.Level > Player.Current.level) return;
        Train.InitCarriages();
        ShowActiveCarriage();
    }

    void ShowActiveCarriage()
    {
        // Runs only before the first send ever: the camera moves to the first carriage whose
        // request is still incomplete.
        if (!IsAllCompleted() && EntityRailway.SendCount == 0)
        {
            Carriage carriage = Train.Carriages.ToList().Find(x => x.TargetRequest != null && !x.TargetRequest.IsComplete);

            if (carriage != null)
            {
                GameCamera.instance.ClearTarget();

                GUIManager.Instance.CallInQueue(() =>
                {
                    if (carriage != null)
                        GameCamera.instance.ShowObject(carriage.transform, carriage.gameObject, false, Vector3.up * 2);
                });
            }
        }
    }

    void Load()
    {
        if (EntityRailway.Level > Player.level) return;

        ViewObject.StartCoroutine(LoadBoxes(), ref loadBoxedRoutine);
    }

    IEnumerator LoadBoxes()
    {
        // Loads the smaller of the request count and the carriage count, one every half second.
        // For example, 3 requests and 5 carriages load 3 carriages over about 1.5 s.
        int max = Requests.Length > Train.Carriages.Count ? Train.Carriages.Count : Requests.Length;
        for (int i = 0; i < max; i++)
        {
            if (Train.Carriages.Get(i, null) != null)
                Train.Carriages[i].Load();
            yield return new WaitForSeconds(0.5f);
        }
        loadBoxedRoutine = null;
    }

    Coroutine loadBoxedRoutine;

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        // Looked up again on every view enable; OnLoad and most other methods depend on it.
        Train = GetViewComponentInChildren<Train>();
        if (Player.Loaded)
        {
            OnLoad(Player, true);
        }
        else
        {
            Player.OnAfterLoaded += OnLoad;
        }
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        StopWaitTimer();
        Player.OnAfterLoaded -= OnLoad;
    }

    protected override void Init()
    {
        base.Init();

        ComponentMapObjectData data = GetData<ComponentMapObjectData>();
        // Trains cannot be dragged on the map.
        data.IsDraggable = false;
    }

    IEnumerator WaitAndGenerate()
    {
        yield return new WaitForSeconds(2f);

        Refresh();
        Load();
        // After the pause the emptied train is shown and sent off. The send callback resets
        // TaskCount so Generate picks a new count, then summons the train back with the new
        // requests.
        Train.SendTrain(() =>
        {
            TaskCount = 0;
            Generate();

            Train.SummonTrain(null, true);
        }, true);
    }

    public bool IsAllCompleted()
    {
        // While IsFirst is set, requests are ignored and this reports everything complete, so
        // TakeRewards can pay FirstReward.
        if (EntityRailway.IsFirst)
        {
            return true;
        }
        // Null requests count as complete, so an all-null array returns true.
        foreach (var request in Requests)
        {
            if (request != null && !request.IsComplete)
            {
                return false;
            }
        }
        return true;
    }

    public void Generate()
    {
        if (!IsBought)
            return;

        NextArriveTime = 0;

        // The array is sized from TaskCount, which is decided randomly or from a premade quest
        // when it is zero.
        Requests = new EntityRailway.Request[TaskCount];

        var quests = Player.TrainQuests.GenerateQuestMulti(RequestGenerator, Requests.Length, true);

        for (int i = 0; i < Requests.Length; i++)
        {
            Requests[i] =  new EntityRailway.Request(quests[i]);
        }

        Extensions.Execute(OnGenerate);
    }

    public bool TrySend()
    {
        ShowActiveCarriage();

        // Returns false while any request is incomplete; otherwise clears the camera focus and
        // sends the train.
        foreach (var req in Requests)
        {
            if (!req.IsComplete)
                return false;
        }

        GameCamera.instance.ClearTarget();

        return SendTrain();
    }

    private bool SendTrain()
    {
        // A pending positive arrival time blocks a second send; 0 and -1 both allow one.
        if (NextArriveTime > 0)
            return false;

        // SendCount is raised before Cooldown is read, so the first send uses C = 1: 60 + 60 = 120
        // s before the upgrade factor is applied.
        EntityRailway.SendCount++;
        NextArriveTime = Clocks.time + EntityRailway.Cooldown;

        Train.ReturnTime = NextArriveTime;
        Train.SendTrain(null, false);

        if (OnSend != null)
            OnSend(this);
        AudioController.Play("train");
        StartWaitTimer();

        return true;
    }

    public bool SpeedUp()
    {
        // -1 makes station selection treat the train as arrived. The wait timer is stopped so it
        // does not summon the train a second time.
        NextArriveTime = -1;
        if (Train != null)
            Train.SummonTrain(TrainReturn, true);
        StopWaitTimer();

        return true;
    }

    public void ForceSummon()
    {
        // When everything is complete, each reward is granted only if it fits in storage; rewards
        // that do not fit are skipped without notice, and experience is not scaled here.
        if (IsAllCompleted())
        {
            foreach (EntityRailway.Request req in Requests)
            {
                if (req != null)
                {
                    foreach (Item reward in req.Rewards)
                    {
                        if (Player.Items.CanAddItems(new Item[] { reward }, ProcessMethod.Cancel))
                        {
                            Player.Items.AddItems(new Item[] { reward }, ViewGameObject, StatisticTag.RECIPE, ProcessMethod.Reject,  DisplayType.DoNotShow);
                        }
                    }
                }
            }
        }
        StopWaitTimer();

        // New requests are generated in every case, and the train is then marked as arrived. A
        // train already available stops here; otherwise it is moved to its default position and
        // summoned.
        TaskCount = 0;
        Generate();
        NextArriveTime = -1;

        if (IsAvailable)
            return;

        if (Train != null)
            Train.SetDefaultPosition();
        SpeedUp();
    }

    public event Action OnRewardsTaken;

    public bool TakeRewards()
    {
        if (!IsAllCompleted())
            return false;

        if (Player == null)
        {
            Debug.LogError("EntityTrain's Player is null?");
            return false;
        }

        Item[] rewards = null;
        if (EntityRailway != null)
        {
            // Non-null only on the first run after a repair, when FirstReward replaces all request
            // rewards.
            rewards = EntityRailway.IsFirst ? EntityRailway.FirstReward : null;
        }
        else
        {
            Debug.LogError("Railway not found for " + this);
        }

        // just in case
        if (Requests == null)
        {
            Requests = new EntityRailway.Request[0];
            Debug.LogError("Request list is null!");
        }

        
        // prepare rewards
        List<Item> items = new List<Item>();
        // Experience is collected apart from other items so it can be scaled by ExpKoef and
        // granted once; other rewards are merged into items without duplicates.
        var totalExperience = new Item(Item.Experience, 0);

        if (rewards != null)
        {
            items.AddRange(rewards);
        }
        else
        {
            foreach (var req in Requests)
            {
                if (req == null) continue;
                foreach (var reward in req.Rewards)
                {
                    if (reward == null)
                        continue;
                    if (reward.id == totalExperience.id)
                        totalExperience += reward;
                    else
                        PlayerItems.AddItemsToListWithoutDuplicates(reward, items);
                }
            }
        }

        // if noneough space — reject
        if (!Player.Items.CanAddItems(items, ProcessMethod.Cancel))
        {
            UIExtendStorageInterface.Show();
            return false;
        }

        // animate carriages
        if (Train != null)
        {
            foreach (var carriage in Train.Carriages)
            {
                if (carriage == null)
                {
                    Debug.LogError("Train's carriage is null?");
                    break;
                }
                carriage.TakeReward();
            }
        }
        


        try
        {
        // clear requests
            if (EntityRailway != null && EntityRailway.IsFirst)
            {
                EntityRailway.IsFirst = false;
            }
            else
            {
                for (int i = 0; i < Requests.Length; i++)
                    Requests[i] = null;
            }

            // put items
            for (int i = 0; i < items.Count; i++)
            {
                // Each item is dropped from a carriage picked by its index.
                var carriage = Train != null ? Train.Carriages.GetClamped(i) : null;
                Player.Items.AddItem(items[i], carriage != null ? carriage.gameObject : null, StatisticTag.QuestReward, ProcessMethod.Cancel, DisplayType.Drop);
            }
        } catch (NullReferenceException) { }
        // Example: 150 experience with an ExpKoef of 1.2 gives 180.
        totalExperience.Count = Mathf.RoundToInt(totalExperience.Count * (EntityRailway != null? EntityRailway.ExpKoef : 1));
        Player.Items.AddItem(totalExperience, Train != null ? Train.gameObject : ViewGameObject, StatisticTag.QuestReward, ProcessMethod.Cancel, DisplayType.Normal);

        Extensions.Execute(OnRewardsTaken);

        // With a view, WaitAndGenerate animates the departure before generating; without one,
        // requests are generated at once.
        if (ViewObject != null)
            ViewObject.StartCoroutine(WaitAndGenerate());
        else
            Generate();

        return true;
    }

    void StopWaitTimer()
    {
        if (waitRoutine != null && ViewObject != null)
            ViewObject.StopCoroutine(waitRoutine);

        // The handle is cleared even when there is no view to stop the coroutine on.
        waitRoutine = null;
    }

    public void StartWaitTimer()
    {
        if (ViewObject == null)
            return;

        // Any running timer is stopped first, so only one polling coroutine exists.
        if (waitRoutine != null)
            ViewObject.StopCoroutine(waitRoutine);

        waitRoutine = ViewObject.StartCoroutine(RWaitForTime());
    }

    Coroutine waitRoutine;

    IEnumerator RWaitForTime()
    {
        yield return null;

        WaitForSeconds waiter = new WaitForSeconds(1f);

        // Polls once per second. With NextArriveTime at 0 or -1 the loop exits at once and the
        // train is summoned.
        while (Clocks.time < NextArriveTime)
        {
            yield return waiter;
        }
        
        waitRoutine = null;
        Train.SummonTrain(TrainReturn, true);
    }

    public void TrainReturn()
    {
        // The camera follows the returning train only before the first send ever, once all
        // requests are complete, and not during a first-reward run.
        if (EntityRailway.SendCount < 1 && IsAllCompleted() && !EntityRailway.IsFirst)
        {
            GameCamera.instance.ClearTarget();
            GUIManager.Instance.CallInQueue(() =>
            {
                if (Train != null)
                {
                    GameCamera.instance.ShowObject(Train.transform, Train.gameObject);
                }
            });
        }

        if (Train != null && Train.available)
        {
            AudioController.Play("train");
        }
    }

    public bool HaveCompleteQuests()
    {
        foreach (var request in Requests)
        {
            if (request != null && request.IsComplete)
            {
                return true;
            }
        }
        return false;
    }

    public override JsonObject Serialize()
    {
        JsonObject r = base.Serialize();
        r["b"] = IsBought;
        r["a"] = NextArriveTime;

        // Null slots are left out, so the saved array can be shorter than the one in memory;
        // Deserialize sizes Requests from the saved count.
        JsonArray req = new JsonArray(Requests.Length);
        for (int i = 0; i < Requests.Length; i++)
        {
            if (Requests[i] != null)
                req.Add(Requests[i].Serialize());
        }
        r["tr"] = req;

        return r;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        IsBought = JSONHelper.Get(_data, "b", false);
        NextArriveTime = JSONHelper.Get(_data, "a", 0L);

        // For bot friends the saved requests are not read and the current array stays; OnLoad
        // replaces it from FireBaseSettings.
        if (SocialManager.ActiveFriend != null && SocialManager.ActiveFriend.isBot)
        {
        }
        else
        {
            JsonArray req = JSONHelper.Get<JsonArray>(_data, "tr");
            if (req != null)
            {
                Requests = new EntityRailway.Request[req.Count];

                for (int i = req.Count - 1; i >= 0; i--)
                {
                    Requests[i] = new EntityRailway.Request((JsonObject)req[i]);
                }
            }
            else
            {
                Requests = new EntityRailway.Request[1];
            }
        }
        // TaskCount follows the loaded array length, so it is not chosen randomly again.
        TaskCount = Requests.Length;
        Extensions.Execute(OnGenerate);
    }

    public void Unsuscribe()
    {
        if (this.Train == null)
            return;
        if (this.Train.Carriages == null)
            return;
        foreach (Carriage item in this.Train.Carriages)
        {
            item.OnComplete -= OnComplete;
        }
    }

    public Message[] PushMessage()
    {
        int t = SecondsTillArrival;

        // Returns one notification carrying the remaining seconds while the train is travelling,
        // and null otherwise.
        if (SecondsTillArrival > 0)
        {
            return new Message[]
            {
                new Message("train", t, "NOTIF_TRAIN")
            };
        }
        return null;
    }

}
