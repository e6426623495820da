/*
 * A tourist citizen that walks from the port plane to aviaries that hold animals, takes a quest
 * there, feeds the animals, waits out a cooldown and finally returns to the port. A static list
 * shared by all tourists pairs each visible aviary with at most one tourist heading to it, so
 * tourists spread over different aviaries. StartMoving records these claims, TargetMatch reads
 * them, and the aviary visibility event adds and removes list entries. A quest completion starts a
 * timer, and BackToShip cancels that timer and sends the tourist to the port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

public class EntityTourist : EntityCitizen
{
    private bool isComingBack;
    private bool isWaitForTimerEnd;
    /// <summary>
    /// Shared by every tourist; each entry is an aviary plus the tourist that has currently claimed
    /// it, or null when unclaimed.
    /// </summary>
    private static List<TargetTourist> targets;

    private class TargetTourist
    {
        public EntityTourist EntityTourist { get; set; }
        public EntityBase Target { get; set; }
    }

    private EntityPortPlane port;

    /// <summary>
    /// Runs once, on first use of the type: it seeds the list with the current player's aviaries
    /// that have units, then follows visibility changes, and empties the list before each player
    /// load.
    /// </summary>
    static EntityTourist()
    {
        targets = new List<TargetTourist>();
        foreach (var aviary in Player.Current.Entities.GetEntities<EntityAviary>())
            if (aviary.Units.Count > 0)
            {
                targets.Add(new TargetTourist
                {
                    Target = aviary
                });
            }

        EntityBase.OnEntityVisibility += OnVisibilityChanged;
        Player.OnBeforeLoad += (_player, _b) => targets.Clear();
    }

    /// <summary>
    /// Cooldown between quests from the spawner's expression with L set to the player level; the
    /// default "60 + L * 5" gives 110 at level 10.
    /// </summary>
    static int QuestWaitTime
    {
        get { return (int) TouristSpawner.Instance.QuestWaitTime.Evaluate(new Expression.Arg("L", (float) Player.Current.level)); }
    }

    /// <summary>
    /// Only the current player's aviaries are tracked; an aviary that becomes visible is added as
    /// an unclaimed entry and one that is hidden loses its entry.
    /// </summary>
    private static void OnVisibilityChanged(EntityView entityView, bool enabled)
    {
        if (!Player.Active.IsCurrent()) return;

        var entity = entityView.Entity as EntityAviary;
        if (ReferenceEquals(entity, null)) return;

        if (enabled)
        {
            targets.Add(new TargetTourist
            {
                Target = entity
            });
        }
        else
        {
            var item = targets.Find(x => x.Target == entity);
            targets.Remove(item);
        }
    }

    private EntityPortPlane Port
    {
        // Looked up once and cached in the field.
        get { return port != null ? port : port = Controller.GetEntity<EntityPortPlane>(); }
    }

    public override void Start()
    {
    }

    public static event Action<EntityTourist> OnTouristCreate;
    public static event Action<EntityTourist> OnTouristDestroy;
    public event Action OnBack;

    protected override void Init()
    {
        base.Init();
        // A sold tourist that was already heading to the port restarts its move there.
        OnSold += (citizen, info) =>
        {
            if (Target == Port)
                StartMoving(Port);
        };

        // The spawner records every created tourist through this event.
        OnTouristCreate.Execute(this);
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        base.Destroy(_isClearing, _removeViewObject);
        OnTouristDestroy.Execute(this);
    }

    /// <summary>
    /// Stops walking, cancels the quest cooldown coroutine and rejects any open quest before moving
    /// to the port. The coming-back flag makes later stops and moves redirect to the port.
    /// </summary>
    public void BackToShip()
    {
        MoveStop();
        isComingBack = true;
        ViewObject.StopCoroutine(ref localTimer);
        TryRejectQuest();
        StartMoving(Port);
    }

    protected override void OnStop(Unit _unit)
    {
        // A tourist sent back while on the way elsewhere turns toward the port at the next stop.
        if (isComingBack && Target != Port && CanMove())
        {
            BackToShip();
            return;
        }

        if (unit == null || unit.IsMoving)
            return;

        // Arrival at the port removes the view and raises OnBack, which the spawner uses to see
        // whether every tourist has returned; nothing happens in the IDLE state.
        if (Target == Port)
        {
            if (CurrentEntityState == EntityState.IDLE)
                return;

            ClickerObjectBase.PlayPuff(ViewObjectPosition, "Puff");
            ViewObjectDestroy();
            OnBack.Execute();
            isComingBack = false;
            return;
        }

        // No quest is taken at an aviary the player is dragging; holding a quest clears the target
        // so the tourist stays put.
        if (Map.instance.CurrenltyDragged == null || Target != Map.instance.CurrenltyDragged.data.Entity)
            TakeQuest();

        if (Quest != null)
            Target = null;

        PlayHello((string)unit.appearance.IdleAnimationStates.GetRandom(null));
    }

    protected override Vector3 GetPositionNearTarget(ComponentMapObjectSettings set)
    {
        if (Target == Port)
            return Target.ViewObjectPosition + set.EntrancePosition;

        Vector3 offset;

        // Picks one of two sides at random: either the +z edge at a random x, or the +x edge at a
        // random z, each half a unit outside the footprint. For a 4 by 2 footprint this gives x in
        // -2.5..2.5 with z 1.5, or x 2.5 with z in -1.5..1.5.
        if (Random.value >= 0.5f)
        {
            offset = new Vector3(Random.Range(-0.5f, 0.5f) * (set.Size.x + 1), 0, 0.5f * (set.Size.z + 1));
        }
        else
        {
            offset = new Vector3(0.5f * (set.Size.x + 1), 0, Random.Range(-0.5f, 0.5f) * (set.Size.z + 1));
        }

        return Target.ViewObjectPosition + offset;
    }

    protected override QuestInfo MakeQuest()
    {
        return base.MakeQuest();
    }

    protected override IEnumerator Hello(string _animName)
    {
        MoveStop();

        // Without a quest the greeting plays once and walking resumes; the extra frame lets the
        // new state report its remaining time. With a quest the tourist keeps cycling idle
        // animations until the quest is cleared.
        if (Quest == null)
        {
            unit.appearance.TriggerState(_animName);
            yield return null;
            yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft());
            MoveStart();
        }
        else
        {
            while (Quest != null)
            {
                unit.appearance.TriggerState(unit.appearance.IdleAnimationStates.GetRandom(
                    default(UnitAppearance.AnimationState)
                    ).Value);
                yield return null;
                yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft());
            }
        }
    }

    protected override void CompleteQuest(bool _isComplete)
    {
        // The feed item shows the first task's item, and an aviary animal may start eating, only
        // while not returning.
        if (!isComingBack)
        {
            var feedItem = this.GetViewComponentInChildren<FeedItem>();
            if (feedItem != null && Quest != null)
                feedItem.Init(Quest.tasks.First(null).Item);

            PlayAnimalEat();
        }

        base.CompleteQuest(_isComplete);

        if (isComingBack)
            return;

        // The cooldown starts after every completion, and the feed animation only plays for a
        // successful one.
        StartTimer();

        if (_isComplete)
            PlayFeed();
    }

    private void PlayAnimalEat()
    {
        // Only an animal without a queued job is fed, in the aviary this tourist has claimed.
        var target = targets.Find(x => x.EntityTourist == this);
        if (target != null)
        {
            var aviary = target.Target as EntityAviary;
            if (aviary != null)
            {
                var animal = aviary.Units.GetRandom(default(EntityAnimal));
                if (!animal.GetData<ComponentJobQueueData>().GotJob())
                    animal.Feed();
            }
        }
    }

    public void PlayFeed()
    {
        if (ViewObject != null)
            ViewObject.StartCoroutine(Feed());
    }

    IEnumerator Feed()
    {
        // Walking resumes after five seconds unless the tourist was sent back meanwhile.
        MoveStop();
        unit.appearance.TriggerState("Feed");
        yield return new WaitForSeconds(5);

        if (!isComingBack)
            MoveStart();
    }

    /// <summary>
    /// Quests are refused in the IDLE state, for other players, while returning and during the
    /// cooldown.
    /// </summary>
    protected override bool CanTakeQuest()
    {
        if (CurrentEntityState == EntityState.IDLE) return false;
        if (Quest != null || !Player.IsCurrent()) return false;
        if (isComingBack) return false;
        if (isWaitForTimerEnd) return false;
        return true;
    }

    protected override void StartMoving(EntityBase _target = null)
    {
        // Any move while returning is replaced by a move to the port.
        if (isComingBack && _target != Port)
        {
            BackToShip();
            return;
        }

        // Releases every claim held by this tourist before a new target is chosen.
        foreach (var target in targets)
        {
            if (target != null && target.EntityTourist == this)
                target.EntityTourist = null;
        }

        // During the cooldown the tourist wanders to a random node tagged 3 in area 133 instead of
        // to an aviary.
        if (isWaitForTimerEnd && !isComingBack)
        {
            targetPrevious = null;
            ApplyOnStop();
            var area133 = AreaManager.instance.AllAreas.Find(x => x.Index == 133);
            if (area133 != null)
                unit.Move((Vector3)area133.Nodes.FindAll(x => x.Tag == 3).GetRandom(null).position);
            return;
        }

        base.StartMoving(_target);

        // Claims the aviary entry that matches the chosen target, so other tourists prefer
        // different aviaries.
        if (Target != null && !(Target is EntityPortPlane))
        {
            var target = targets.Find(x => x != null && x.Target == Target);
            if (target != null)
                target.EntityTourist = this;
        }
    }

    protected override Vector3 GetQuestPoint(ComponentMapObjectData _map)
    {
        if (_map.Entity == Port)
            return _map.Entity.ViewObjectPosition + _map.Settings.EntrancePosition;

        // A tourist with a claim uses the base quest point; otherwise it gets a random spot beside
        // the target.
        var hasAnyTarget = targets.Exists(t => t.EntityTourist == this);
        if (hasAnyTarget)
            return base.GetQuestPoint(_map);

        return GetPositionNearTarget(_map.Settings);
    }

    private void StartTimer()
    {
        if (CurrentEntityState == EntityState.IDLE || isComingBack)
            return;

        // nextTimer is compared against Clocks.time by the coroutine, which checks once per
        // second.
        nextTimer = Clocks.time + QuestWaitTime;
        isWaitForTimerEnd = true;
        if (ViewObject != null)
            ViewObject.StartCoroutine(doTimer(), ref localTimer);
    }

    IEnumerator doTimer()
    {
        var wfs = new WaitForSeconds(1);
        while (nextTimer > Clocks.time)
            yield return wfs;

        nextTimer = -1;
        if (CurrentEntityState != EntityState.IDLE && !isComingBack)
            base.StartMoving(null);
        isWaitForTimerEnd = false;
        localTimer = null;
    }

    private Coroutine localTimer;

    protected override bool TargetMatch(EntityBase _entityBase)
    {
        // Accepts only aviaries with units. When unclaimed entries exist, the aviary must be one
        // of them; when none are left, any such aviary matches.
        var tourists = targets.FindAll(x => x.EntityTourist == null);
        if (_entityBase is EntityAviary && ((EntityAviary) _entityBase).Units.Count > 0)
        {
            if (tourists.Count == 0 || tourists.Find(x => x.Target == _entityBase) != null)
                return true;
        }

        return false;
    }
}
