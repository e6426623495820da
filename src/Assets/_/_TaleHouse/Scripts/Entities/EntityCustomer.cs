/*
 * Customers take citizen quests generated from their TaskData filter and walk to a quest path once
 * the player's level allows it. At most two customers may be there at once, tracked in a static
 * list shared by every customer. A waiting customer opens the shop UI when clicked, and the player
 * completes or rejects its quest there. The customer then walks back, frees its slot so the others
 * can take it, and waits a level-scaled time before taking a new quest. The quest and the
 * next-quest deadline are saved and restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

[RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter))]
public class EntityCustomer : EntityBase
{
    public static event Action<EntityCustomer, QuestInfo> OnGlobalSold;
    public static event Action<EntityCustomer, QuestInfo> OnGlobalRejected;
    public static event Action<EntityCustomer> OnGlobalArrived;
    public event Action<EntityCustomer, QuestInfo> OnSold;
    public event Action<EntityCustomer, QuestInfo> OnRejected;
    public event Action<EntityCustomer> OnArrived;
    public static Action<EntityCustomer, QuestInfo> OnQuestRemind;

    public int ShowLevel { get; private set; }
    public int QuestLevel { get; private set; }
    
    private const byte MaxCustomers = 2;
    /// <summary>
    /// Customers that are standing at the quest path or heading to it. A slot is reserved as soon
    /// as the walk starts.
    /// </summary>
    private static List<EntityCustomer> CurrentCustomers = new List<EntityCustomer>();
    
    private UnitPath walkPath;
    private UnitPath questPath;

    private TaskData generator;
    
    private long nextTimer;
    private TownUnit unit;
    private bool isMoving;
    private Coroutine timer;
    private ComponentMapObjectData map;

    public ushort GetQuestWaitTime(int _level)
    {
        // The wait eases from 10 to 120 seconds as the level ratio grows, clamped at level 18. For
        // example, level 9 gives t = 0.5, the midpoint of an in-out curve, or 65 seconds.
        return (ushort) Math.Round(Easing.easeInOutExpo(
            10f, 120f,
            Math.Min(1f, _level / 18f)
        ));
    }

    private ushort QuestWaitTime { get { return GetQuestWaitTime(Player.level); } }
    
    [CanBeNull] public QuestInfo Quest;
    public bool IsWaitingForQuest
    {
        // True only after the customer has arrived, has a quest and holds a slot.
        get { return Quest != null && !isMoving && CurrentCustomers.Contains(this); }
    }

    protected override void Init()
    {
        base.Init();

        map = GetData<ComponentMapObjectData>();
        map.OnSelectFirst += OnClick;
        
        var _settings = GetSettings<ComponentFilterSettings>();

        var _task = _settings.GetValue<FilterDatabaseLocalData>();
        if (_task == null)
        {
            Debug.LogError("EntityCustomer must have filter of type FilterDatabase");
            generator = null;
        }
        else
        {
            // Stays null when the filter is not a FilterDatabase, and an error is logged.
            generator = _task.Entry as TaskData;
        }

        ShowLevel = FilterValues.GetValue(EntityData, "ShowLevel", 0);
        // QuestLevel is never below ShowLevel, so a customer is never sent to quest before it can
        // be shown.
        QuestLevel = Mathf.Max(
            ShowLevel,
            FilterValues.GetValue(EntityData, "QuestLevel", 0)
        );
        
        // Unsubscribed in Destroy.
        Player.OnLevelUp += OnLevelUp;
    }

    private void OnLevelUp(Player _player)
    {
        // A level-up may pass ShowLevel, so the view is created again before trying to send the
        // customer to quest.
        ViewObjectCreate();
        TrySendToQuest(false);
    }

    public override void Start()
    {
        base.Start();

        TakeQuest();
    }

    public bool TryCompleteQuest()
    {
        if (Quest == null)
            return false;
        
        if (!Controller.Player.CitizenQuests.complete(Quest))
            return false;
        
        // The quest is kept here because CompleteQuest clears it and both events still need it.
        var _quest = Quest;
        TakeReward();
        CompleteQuest();

        OnGlobalSold.Execute(this, _quest);
        OnSold.Execute(this, _quest);

        return true;
    }

    private void TakeReward()
    {
        var _items = new List<Item>();
        foreach (var _reward in Quest.rewards)
        {
            // Only item rewards are granted here; other reward types are skipped.
            if (_reward.type != QuestRewardType.Items)
                continue;

            _items.Add(new Item(_reward.itemID, _reward.itemCount));
        }

        Player.Current.Items.AddItems(_items, ViewGameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck);
    }

    public bool TryRejectQuest()
    {
        if (Quest == null)
            return false;
        
        var _quest = Quest;
        Controller.Player.CitizenQuests.forceReject(Quest);
        CompleteQuest();

        OnGlobalRejected.Execute(this, _quest);
        OnRejected.Execute(this, _quest);
        
        return true;
    }

    private void TakeQuest()
    {
        // A new quest is generated only when none is held and the wait deadline has passed.
        if (Quest == null && nextTimer <= Clocks.time)
        {
            Quest = Player.Current.CitizenQuests.GenerateQuest(generator);
            TrySendToQuest(ViewObject == null);
        }
    }

    private void CompleteQuest()
    {
        Quest = null;
        // Resetting to 0 makes StartTimer compute a fresh deadline.
        nextTimer = 0;

        StartTimer();
        
        // The slot is freed before the others retry, so one of them can take it.
        CurrentCustomers.Remove(this);
        
        unit.MoveAround(walkPath, walkPath.GetFirst());
        isMoving = false;
        
        foreach (var _other in Controller.GetEntities<EntityCustomer>())
        {
            if (_other == this)
                continue;
            
            _other.TrySendToQuest(false);
        }
    }

    private bool TrySendToQuest(bool _instant)
    {
        // Requires the quest level, a view, a quest, a free slot and no slot already held.
        if (Player.level < QuestLevel || ViewObject == null || Quest == null || CurrentCustomers.Count >= MaxCustomers || CurrentCustomers.Contains(this))
            return false;
        
        if (!_instant)
        {
            // The customer walks to the path and counts as arrived in OnStop.
            unit.MoveAround(questPath, null);
            isMoving = true;
        }
        else
        {
            // In instant mode the customer is placed on a random quest path point and arrives at
            // once.
            var _position = questPath.GetRandom();
            ViewObjectPosition = _position.GetRandomPoint();
            
            unit.MoveAround(questPath, _position);
            isMoving = false;
            
            map.IsClickableReset(this);
            
            OnGlobalArrived.Execute(this);
            OnArrived.Execute(this);
        }
        CurrentCustomers.Add(this);
        return true;
    }

    public void SetPath(UnitPath _questPath, UnitPath _walkPath)
    {
        walkPath = _walkPath;
        questPath = _questPath;
    }
    
    protected bool OnClick(bool _isOwner)
    {
        if (!IsWaitingForQuest)
            return false;
        
        UIShopInTouristZoneInterface.Show(this);
        
        return true;
    }

    protected void OnStop(Unit _unit)
    {
        // Any stop while walking to quest counts as arrival and makes the customer clickable
        // again.
        if (isMoving)
        {
            isMoving = false;
            
            map.IsClickableReset(this);
            
            OnGlobalArrived.Execute(this);
            OnArrived.Execute(this);
        }
        
        // A reminder is sent on every stop while a quest is held.
        if (Quest != null && ViewObject != null)
        {
            OnQuestRemind.Execute(this, Quest);
        }
    }

    private void StartTimer()
    {
        // A deadline that is already set, such as one loaded from a save, is kept.
        if (nextTimer <= 0)
        {
            nextTimer = Clocks.time + QuestWaitTime;
        }
        
        map.IsClickableSet(this, false);
        // Only one timer coroutine runs per customer.
        if (timer == null)
        {
            timer = Controller.StartCoroutine(doTimer());
        }
    }

    private IEnumerator doTimer()
    {
        if (nextTimer > Clocks.time)
        {
            // Waits the remaining seconds; with nextTimer at now + 65, it waits 65 seconds.
            yield return new WaitForSeconds(nextTimer - Clocks.time);
        }
        
        TakeQuest();
        nextTimer = 0;
        timer = null;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        // Below ShowLevel no view is created.
        if (Player.level < ShowLevel)
            return null;
        
        unit = Unit.Create<TownUnit>(_entity.prefab);
        unit.OnStop += OnStop;
        return unit.gameObject;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        if (timer != null)
        {
            Controller.StopCoroutine(timer);
        }
        Player.OnLevelUp -= OnLevelUp;
        base.Destroy(_isClearing, _removeViewObject);
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        if (!TrySendToQuest(true))
        {
            // A customer that cannot go to quest wanders a random spot on the walk path and is not
            // clickable.
            if (walkPath != null)
            {
                map.IsClickableSet(this, false);
                var _randomPosition = walkPath.GetRandom();
                if (_randomPosition != null)
                {
                    ViewObjectPosition = _randomPosition.GetRandomPoint();
                    unit.MoveAround(walkPath, _randomPosition);
                }
            }
        }
        
        ViewObject.GetComponentInChildren<MapObject>().Draggable = false;
    }
    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        
        // Losing the view releases the slot.
        CurrentCustomers.Remove(this);
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        var _quest = JSONHelper.Get(_data, "qst", (JsonObject) null);
        if (_quest != null)
        {
            Quest = Player.CitizenQuests.LoadQuest(_quest);
        }
        // When "nxt" is absent, the deadline is now, so the timer fires without waiting.
        nextTimer = JSONHelper.Get(_data, "nxt", Clocks.time);
        StartTimer();
    }

    public override JsonObject Serialize()
    {
        var _json = base.Serialize();

        if (Quest != null)
        {
            _json["qst"] = Quest.Serialize();
        }

        // Only a deadline that has not yet passed is saved.
        if (nextTimer >= Clocks.time)
        {
            _json["nxt"] = nextTimer;
        }
        
        return _json;
    }
}
