/*
 * Runs town citizens that walk between factories and houses, hide inside them, and wait near a
 * building while they hold a citizen quest. Shared static state caps how many citizens hold quests
 * at once. It also drives one coroutine on the current player that hands out new quests on a timer
 * after a quest is completed or rejected. That state is reset before each player load, and after
 * loading every non-tourist citizen tries to take a quest in random order. Views are spawned from
 * pooled prefabs, and arriving at a target either hides the citizen for a while or, with a quest,
 * makes it greet and stand.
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
using EntityState = Mimenia.SDK.Entities.EntityState;
using Random = UnityEngine.Random;

[RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter))]
[EntityFriendKeepBehaviour]
public class EntityCitizen : EntityBase, TutorialActionMoveReactor
{
    /// <summary>
    /// The previous target is kept so that random target picking avoids returning to the same
    /// building.
    /// </summary>
    protected EntityBase target, targetPrevious;
    [NonSerialized, CanBeNull] public QuestInfo Quest = null;
    public static Action<EntityCitizen, QuestInfo> OnQuestRemind;
    public static event Action<EntityCitizen, QuestInfo> OnGlobalSold;
    public static event Action<EntityCitizen, QuestInfo> OnGlobalRejected;
    public event Action<EntityCitizen, QuestInfo> OnSold;

    public event Action<EntityCitizen, QuestInfo> OnRejected;

    private TaskData[] generators;

    /// <summary>
    /// This is the Clocks.time at which the shared timer next hands out a quest; 0 means no quest
    /// is scheduled.
    /// </summary>
    protected static long nextTimer;
    protected TownUnit unit;

    /// <summary>
    /// Lists the citizens that currently hold a quest and is shared by all instances; its size is
    /// checked against MaxCustomers.
    /// </summary>
    private static List<EntityCitizen> CurrentCustomers = new List<EntityCitizen>();

    private static Coroutine timer;

    private ComponentMapObjectData map;
    /// <summary>
    /// Records whether OnStop is subscribed on the unit, so apply and remove stay paired and never
    /// subscribe twice.
    /// </summary>
    private bool onStopApplied;
    private static readonly EntityCategory[] possibleTargets = {EntityCategory.Factory, EntityCategory.House};

    private static EntityData _festival;

    public EntityBase Target
    {
        get { return target; }
        set
        {
            // Assigning the current value again leaves targetPrevious unchanged.
            if(value == target)       
                return;

            targetPrevious = target;
            target = value;
        }
    }

    private static int QuestWaitTime
    {
        get
        {
            // The delay in seconds between handed-out quests comes from a configured expression
            // evaluated with the player's level as L.
            return (int)Player.Current.CitizenQuests.QuestWaitTime.Evaluate(new Expression.Arg("L", Player.Current.level));
        }
    }

    private static int MaxCustomers
    {
        // Example: level 25 gives 3 + floor(2.5) = 5 citizens holding quests at once.
        get { return 3 + Mathf.FloorToInt(Player.Active.level / 10f); }
    }

    public bool IsWaitingForQuest
    {
        get { return Quest != null && CurrentCustomers.Contains(this); }
    }

    public TaskData[] Generators
    {
        get { return generators; }
    }

    public virtual TaskData MainGenerator
    {
        get
        {
            return generators != null && generators.Length > 0 ? generators[0] : null;
        }
    }

    private string[] joyAnims = new[] {"stay_joy", "stay_joy2"};

    static EntityCitizen()
    {
        Player.OnBeforeLoad += (_player, b) =>
        {
            // Clearing the schedule and stopping the shared coroutine keeps a timer from the
            // previous player from carrying on.
            nextTimer = 0;
            if (timer != null)
            {
                Player.Current.StopCoroutine(timer);
                timer = null;
            }
        };
        Player.OnAfterLoaded += (_player, b) =>
        {
            if (!_player.IsCurrent())
                return;

            var citizens = _player.Entities.GetEntities<EntityCitizen>();
            // The list is shuffled so the citizens who win the limited quest slots vary from load
            // to load.
            foreach (var citizen in citizens.Shuffle())
            {
                if (citizen is EntityTourist)
                    continue;

                citizen.TakeQuest();
            }
        };
    }

    protected override void Init()
    {
        base.Init();
        IsTemporary = true;
        map = GetData<ComponentMapObjectData>();
        
        map.IsDraggable = false;
        map.IsDynamic = true;

        map.IsClickableSet(this, onSelectPriority: 5);
	    // Dragging a building on the map calls CancelMoving, so citizens heading for it pick a new
	    // route.
	    GameCamera.instance.onDragCellProgress += CancelMoving;
        
        var settings = GetSettings<ComponentFilterSettings>();
        var fData = settings.GetValue<FilterDatabaseLocalData>();

        // The filter's database entries become the quest generators; MainGenerator uses the first
        // one.
        if (fData == null)
        {
            Debug.LogError("EntityCustomer must have filter of type FilterDatabase");
            generators = null;
        }
        else
        {
            generators = new TaskData[fData.entries.Count];
            // An entry that is not TaskData becomes a null slot through the as cast.
            for(var i = 0; i < generators.Length; i ++)
                generators[i] = fData.entries[i] as TaskData;
        }
        
    }

    /// <summary>
    /// Always returns true, and re-routes only when the dragged building is this citizen's target.
    /// </summary>
    protected virtual bool CancelMoving()
    {
        if (Map.instance.CurrenltyDragged == null)
            return true;

        if (Target == Map.instance.CurrenltyDragged.data.Entity)
            StartMoving();

        return true;
    }

    public override void Start()
    {
        base.Start();
        TakeQuest();
    }

    #region Quest
    public bool TryCompleteQuest()
    {
        if (Quest == null)
            return false;

        // The completion check runs before any reward, so a failed check changes nothing.
        if (!Controller.Player.CitizenQuests.complete(Quest))
            return false;
        
        TakeReward();

        // The quest is saved first because CompleteQuest clears Quest and the events still need
        // it.
        var completedQuest = Quest;
        CompleteQuest(true);

        OnGlobalSold.Execute(this, completedQuest);
        OnSold.Execute(this, completedQuest);
        return true;
    }

    private void TakeReward()
    {
        var items = new List<Item>();
        // Only item rewards are granted here; other reward types are skipped.
        foreach (var reward in Quest.rewards)
        {
            if(reward.type == QuestRewardType.Items)
                items.Add(new Item(reward.itemID, reward.itemCount));
        }
        
        Player.Current.Items.AddItems(items, ViewGameObject, StatisticTag.RECIPE, ProcessMethod.Reject);
    }

    public bool TryRejectQuest()
    {
        if (Quest == null)
            return false;

        // The forced rejection's result isn't checked, so rejecting succeeds whenever a quest is
        // held.
        Controller.Player.CitizenQuests.forceReject(Quest);
        
        var rejectedQuest = Quest;
        CompleteQuest(false);

        OnGlobalRejected.Execute(this, rejectedQuest);
        OnRejected.Execute(this, rejectedQuest);
        return true;
    }

    protected virtual bool CanTakeQuest()
    {
        // A citizen in IDLE never takes a quest.
        if(CurrentEntityState == EntityState.IDLE)
            return false;
        
        // Taking a quest is also blocked when a quest is already held, the cap is reached, the
        // citizen is already listed, or the player isn't current.
        return !(Quest != null || CurrentCustomers.Count >= MaxCustomers || 
                 CurrentCustomers.Contains(this) || !Player.IsCurrent());
    }

    protected virtual void TakeQuest()
    {
        if(!CanTakeQuest())
            return;

        Quest = MakeQuest();

        // Generation can return null; the citizen then stays without a quest and off the list.
        if (Quest == null) 
            return;
        
        CurrentCustomers.Add(this);
        OnQuestRemind.Execute(this, Quest);
    }

    protected virtual QuestInfo MakeQuest()
    {
        return Player.Current.CitizenQuests.GenerateQuest(MainGenerator);
    }

    /// <summary>
    /// Replaces the held quest. The old quest is force-rejected first, then the given quest is set,
    /// or a new one is generated if CanTakeQuest allows. Listeners are notified even if Quest ends
    /// up null.
    /// </summary>
    public void GiveQuest(QuestInfo _quest = null)
    {
        if (Quest != null)
        {
            Controller.Player.CitizenQuests.forceReject(Quest);
            Quest = null;
        }
        
        CurrentCustomers.Remove(this);

        if (_quest != null || CanTakeQuest())
        {
            Quest = _quest ?? Player.Current.CitizenQuests.GenerateQuest(MainGenerator);
            CurrentCustomers.Add(this);
        }
        
        OnQuestRemind.Execute(this, Quest);
    }

    protected virtual void CompleteQuest(bool _isComplete)
    {
        Quest = null;
        CurrentCustomers.Remove(this);
        // Stopping coroutines cancels any greeting or joy animation that is running.
        if(ViewObject != null)
            ViewObject.StopAllCoroutines();
        // Each finished quest makes sure the shared timer is running, so a new quest is handed out
        // later.
        StartTimer();

        if (_isComplete)
            PlayJoy();
    }
    #endregion

    public virtual void PlayHello(string _animName = "stay_hello")
    {
        if (ViewObject != null && ViewObject.gameObject.activeInHierarchy)
            ViewObject.StartCoroutine(Hello(_animName));
    }

    protected virtual IEnumerator Hello(string _animName)
    {
        MoveStop();
        unit.appearance.TriggerState(_animName);
        yield return null;
        // The one-frame wait above lets the new animation become current before its remaining time
        // is read; walking to Target then resumes.
        yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft());
        MoveStart();
    }

    public void PlayJoy()
    {
        if (ViewObject != null)
            ViewObject.StartCoroutine(Joy());
    }

    private IEnumerator Joy()
    {
        MoveStop();
        unit.appearance.TriggerState(joyAnims.GetRandom());
        // The joy animation lasts a fixed five seconds.
        yield return new WaitForSeconds(5);
        MoveStart();
    }

    public void MoveStart()
    {
        if(unit == null || unit.IsMoving)
            return;

        StartMoving(Target);
    }

    public void MoveStop()
    {
        if(unit == null || !unit.IsMoving)
            return;

        DisapplyOnStop();
        unit.Stop();
    }

    #region Tutorial

    public virtual void TutorialMoveBegin()
    {
        MoveStop();
    }

    public virtual void TutorialMoveEnd()
    {
        if(CanMove())
            MoveStart();
    }
    #endregion

    protected void DisapplyOnStop()
    {
        if (!onStopApplied)
            return;

        unit.OnStop -= OnStop;
        onStopApplied = false;
    }

    protected void ApplyOnStop()
    {
        if (onStopApplied)
            return;

        unit.OnStop += OnStop;
        onStopApplied = true;
    }

    /// <summary>
    /// Looks up the "festival" entity data on first access and caches it in _festival.
    /// </summary>
    private static EntityData festival
    {
        get
            {
                if (_festival != null)
                    return _festival;
                
                _festival = EntityDatabase.instance["festival"];
                return _festival;
            }
    }
    /// <summary>
    /// Only factories and houses, excluding EntityBuilder instances, count as walking targets.
    /// </summary>
    protected virtual bool TargetMatch(EntityBase _entityBase)
    {
        if (!possibleTargets.Contains(_entityBase.EntityData.Category))
            return false;

        if (_entityBase is EntityBuilder)
            return false;

        return true;
    }

    protected virtual Vector3 GetPositionNearTarget(ComponentMapObjectSettings set)
    {
        return Target.ViewObjectPosition + set.EntrancePosition;
    }

    /// <summary>
    /// Citizens stand still in IDLE and PRODUCE.
    /// </summary>
    protected virtual bool CanMove()
    {
        return CurrentEntityState != EntityState.IDLE &&
               !(CurrentEntityState == EntityState.PRODUCE);
    }

    /// <summary>
    /// With no argument, picks a random matching building other than the current target (or the
    /// previous one if there is none). Without a quest the citizen walks to the entrance. With a
    /// quest it walks to the pre-entrance point or to a random point on the building's edge. If
    /// pathing fails or no building matches, it wanders nearby.
    /// </summary>
    protected virtual void StartMoving(EntityBase _target = null)
    {
        if (ViewObject == null || !CanMove())
            return;
        
        ApplyOnStop();

        if (_target == null)
        {
            var checkList = Player.Entities.GetEntities(TargetMatch);
            checkList.Remove(target != null ? target : targetPrevious);
            
            Target = checkList.GetRandom();
        }
        else
        {
            Target = _target;
        }

        if (Target != null)
        {
            var result = false;
            var tmd = Target.GetData<ComponentMapObjectData>();
            var set = tmd.Settings;
            if (Quest == null)
            {
                if (set != null && set.SpecifyEntrance)
                    result = unit.Move(Target.ViewObjectPosition + set.PreEntrancePosition,
                        GetPositionNearTarget(set));
                else
                    result = unit.Move(Target.ViewObjectPosition);
            }
            else
            {
                if (set != null && set.SpecifyEntrance)
                    result = unit.Move(GetQuestPoint(tmd));
                else if (set != null)
                {
                    Vector3 addPoint;
                    
                    // Each axis is equally likely to be the fixed one. The fixed axis gets ±0.5
                    // times (size + 1); the other gets a random value within that range. Example:
                    // a 3 by 3 footprint gives ±2 on one axis and -2 to 2 on the other, a ring
                    // just outside the building.
                    if(Random.value >= 0.5f)
                        addPoint = new Vector3(Random.Range(-0.5f, 0.5f)* (tmd.MapSize.x + 1), 0, (Random.value >= 0.5f ? -0.5f : 0.5f)*(tmd.MapSize.z + 1));
                    else
                        addPoint = new Vector3((Random.value >= 0.5f ? -0.5f : 0.5f)*(tmd.MapSize.x + 1), 0, Random.Range(-0.5f, 0.5f)* (tmd.MapSize.z + 1));

                    result = unit.Move(Target.ViewObjectPosition + addPoint);
                }
                else
                    result = unit.Move(Target.ViewObjectPosition);
            }

            // If no path is found, the citizen wanders within a 2 by 2 area around its position.
            if (!result)
                unit.MoveAround(ViewObjectPosition, Vector2.one * 2);
        }
        else
        {
            // Both targets are cleared so the next pick starts fresh.
            target = null;
            targetPrevious = null;
            unit.MoveAround(ViewObjectPosition, Vector2.one * 2);
        }

        // Listeners are told about the held quest again after each new move.
        if (Quest != null  && ViewObject != null)
            OnQuestRemind.Execute(this, Quest);
    }

    protected virtual Vector3 GetQuestPoint(ComponentMapObjectData _map)
    {
        return _map.Entity.ViewObjectPosition + _map.Settings.PreEntrancePosition;
    }

    /// <summary>
    /// The unit may report a stop while still moving; that case is ignored. Without a quest the
    /// citizen disappears into the building and a timer brings it back later. With a quest it
    /// clears its target and plays a random idle greeting.
    /// </summary>
    protected virtual void OnStop(Unit _unit)
    {
        if(unit.IsMoving)
            return;

        if (Quest == null)
        {
            ViewObjectDestroy();
            // The reappearance coroutine runs on the player object, and only while that object is
            // active.
            moveOutTimer =  Player.gameObject.activeInHierarchy ?  Player.StartCoroutine(exitBuildingTimer()) : null;
        }
        else
        {
            Target = null;
            PlayHello(unit.appearance.IdleAnimationStates.GetRandom());
        }
    }

    Coroutine moveOutTimer;
    IEnumerator exitBuildingTimer()
    {
        // The citizen stays hidden for 9 to 20 seconds.
        yield return new WaitForSeconds(Random.Range(9f, 20f));

        if (Target != null)
        {
            // If the target building is being dragged, the citizen reappears at its default spot
            // instead of at the building.
            if (Map.instance.CurrenltyDragged == null || Map.instance.CurrenltyDragged.data.Entity != Target)
            {
                var set = Target.GetSettings<ComponentMapObjectSettings>();
                if (set != null && set.SpecifyEntrance)
                    ViewObjectCreate(Target.ViewObjectWorldPosition + set.PreEntrancePosition);
                else
                    ViewObjectCreate(Target.ViewObjectWorldPosition);
            }
            else
                ViewObjectCreate();
        }
        else
            ViewObjectCreate();
        moveOutTimer = null;
    }
    
    /// <summary>
    /// nextTimer is set only when nothing is scheduled, so repeated completions don't push the next
    /// quest back. Example: at time 500 with a wait of 60, the next quest is due at 560.
    /// </summary>
    private static void StartTimer()
    {
        if (nextTimer <= 0)
            nextTimer = Clocks.time + QuestWaitTime;

        // Only one shared coroutine runs at a time.
        if (timer == null)
            timer = Player.Current.StartCoroutine(doTimer());
    }

    /// <summary>
    /// On each due time, gives a quest to one random eligible citizen. It keeps going while a
    /// citizen was found and a slot is still free; otherwise it clears the schedule and ends,
    /// leaving StartTimer free to restart it.
    /// </summary>
    private static IEnumerator doTimer()
    {
        var wfs = new WaitForSeconds(1);
        while (true)
        {
            while (nextTimer > Clocks.time)
            {
                yield return wfs;
            }

            var ctz = Player.Current.Entities.GetEntities<EntityCitizen>();
            ctz.RemoveAll(t => !t.CanTakeQuest());
            
            var next = ctz.GetRandom();
            
            if(next != null)
                next.TakeQuest();
            
            if (CurrentCustomers.Count < MaxCustomers && next != null)
            {
                // Adding to the previous due time rather than to the current time keeps the
                // spacing steady.
                nextTimer += QuestWaitTime;
                yield return null;
            }
            else
            {
                nextTimer = 0;
                timer = null;
                yield break;
            }
        }
    }
    
    /// <summary>
    /// Creates the Mobs pool and the per-prefab pool on first use, then spawns an instance and
    /// ensures it has a TownUnit. Returns null when the entity has no prefab.
    /// </summary>
    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        SpawnPool spawnPool;

        if (!PoolManager.Pools.TryGetValue("Mobs", out spawnPool))
        {
            spawnPool = PoolManager.Pools.Create("Mobs");
            spawnPool.dontReparent = false;
        }

        if (_entity.prefab == null)
            return null;
        
        PrefabPool pool;
        if (!spawnPool.prefabPools.TryGetValue(_entity.prefab.name, out pool))
        {
            pool = new PrefabPool(_entity.prefab.transform) {preloadAmount = 1};
            spawnPool.CreatePrefabPool(pool);
        }

        var instance = pool.SpawnInstance(Vector3.zero, Quaternion.identity);
        
        unit = instance.GetComponent<TownUnit>();
        if (unit == null) unit = instance.gameObject.AddComponent<TownUnit>();
        unit.InitManual();
        // OnStop is subscribed as soon as the unit exists, so the first arrival is handled.
        ApplyOnStop();

        return unit.gameObject;
    }

    protected override void ViewObjectDestructor()
    {
        ViewObject.Entity = null;
        Bubbles.HideAll(ViewObjectTransform, false);   
        
        SpawnPool spawnPool;
        
        // The view returns to the pool when the pool exists; otherwise the base destructor runs.
        if (PoolManager.Pools.TryGetValue("Mobs", out spawnPool))
            spawnPool.Despawn(ViewObjectTransform, spawnPool.transform);
        else
            base.ViewObjectDestructor();
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        // Stops any pending reappearance so a destroyed citizen isn't recreated, and removes it
        // from the shared list.
        if (moveOutTimer != null)
            Player.StopCoroutine(moveOutTimer);
            
        CurrentCustomers.Remove(this);
		GameCamera.instance.onDragCellProgress -= CancelMoving;
        base.Destroy(_isClearing, _removeViewObject);
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        StartMoving();
        
        map.mapObject.gameObject.layer = LayersManager.clickerLayer;
    }

    protected override void OnViewDisable()
    {
        DisapplyOnStop();
        base.OnViewDisable();
    }

    protected override void OnAfterStateChanged(EntityState _newState)
    {
        if (ViewObject == null || IsInitializing)
            return;

        switch (_newState)
        {
            case EntityState.IDLE:

                // Entering IDLE cancels reappearance, halts movement, rejects any held quest and
                // stops the view's coroutines.
                Player.StopCoroutine(ref moveOutTimer);
                DisapplyOnStop();
                MoveStop();
                TryRejectQuest();
                ViewObject.StopAllCoroutines();
                break;
            case EntityState.PRODUCE:
                Player.StopCoroutine(ref moveOutTimer);
                DisapplyOnStop();
                MoveStop();
                // Quests are taken here only once the player has loaded; during loading the
                // OnAfterLoaded handler does it.
                if(Player.Loaded)
                    TakeQuest();
                    
                break;
            default:
                StartMoving(Target);
                if(Player.Loaded)
                    TakeQuest();
                break;
        }
    }
}
