/*
 * Drives a cat citizen that never takes quests and reacts only to entity state changes. When the
 * girl entity is sold, a run timer starts and the cat follows the girl's moves until the cooldown
 * passes; then both are set to BROKEN. Tapping the cat in ATTACK grants one item and switches it
 * to UPGRADE. Tapping it in BROKEN grants another item and destroys it. Each state change sets the
 * cat's movement and animation.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityCat : EntityCitizen
{
    public long TimeToRun { get; set; }
    private EntityGirl entityGirl;
    /// <summary>
    /// The cooldown is in seconds (five minutes) and is added to Clocks.time when the run timer
    /// starts.
    /// </summary>
    private int runCoolDown = 5 * 60;

    private string[] anims = {"dop_1", "dop_2", "dop_3"};

    protected override bool CanTakeQuest()
    {
        return false;
    }

    /// <summary>
    /// The girl is looked up on first use and cached after that.
    /// </summary>
    private EntityGirl EntityGirl
    {
        get
        {
            if (entityGirl == null)
                entityGirl = Player.Current.Entities.GetEntity<EntityGirl>();
            return entityGirl;
        }
        set { entityGirl = value; }
    }

    private void Awake()
    {
        if (EntityGirl != null)
            EntityGirl.OnSold += EntityGirl_OnSold;
    }

    public override void Start()
    {
        base.Start();
        var data = GetData<ComponentMapObjectData>();
        // Removing the handler before adding it keeps a repeated Start from registering TryCollect
        // twice.
        data.OnSelectFirst -= TryCollect;
        data.OnSelectFirst += TryCollect;
    }

    private void EntityGirl_OnSold(EntityCitizen arg1, Mimenia.SDK.Quests.QuestInfo arg2)
    {
        StartRunTimer();
    }

    protected override void StartMoving(EntityBase _target = null)
    {
        var gilrl = Player.Current.Entities.GetEntity<EntityGirl>();
        // In UPGRADE the cat heads for the girl's current target, and does nothing if that is the
        // target it had before.
        if (CurrentEntityState == EntityState.UPGRADE)
        {
            if (gilrl.Target == targetPrevious)
                return;

            base.StartMoving(gilrl.Target);
        }
        else
            base.StartMoving(_target);
    }

    /// <summary>
    /// Returning true marks the tap as handled; states other than ATTACK and BROKEN return false.
    /// </summary>
    private bool TryCollect(bool arg1)
    {
        if (CurrentEntityState == EntityState.ATTACK)
        {
            Player.Current.Items.AddItem(69, 1, ViewGameObject, StatisticTag.CAT);
            StateChange(EntityState.UPGRADE);
            return true;
        }
        if (CurrentEntityState == EntityState.BROKEN)
        {
            Player.Current.Items.AddItem(70, 1, ViewGameObject, StatisticTag.CAT);
            Destroy();
            return true;
        }

        return false;
    }

    protected override void OnStop(Unit _unit)
    {
        if(CurrentEntityState == EntityState.BROKEN)
        {
            Target = null;
            // On arrival in BROKEN the cat drops its target and plays a random extra animation,
            // replacing the base hide-or-greet behaviour.
            PlayHello(anims.GetRandom());
        }
    }

    protected override IEnumerator Hello(string _animName)
    {
        // No greeting in UPGRADE, so the cat stays still, facing the girl.
        if (CurrentEntityState == EntityState.UPGRADE)
            yield break;
        
        MoveStop();
        unit.appearance.TriggerState(_animName);
        // Waits one frame so the triggered animation is current before its remaining time is read.
        yield return null;
        yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft());
        MoveStart();
    }

    protected override void OnAfterStateChanged(EntityState _newState)
    {
        if (ViewObject == null || IsInitializing)
            return;

        switch (_newState)
        {
            case EntityState.IDLE:
                DisapplyOnStop();
                MoveStop();
                break;
            case EntityState.ATTACK:
                MoveStop();
                unit.appearance.TriggerState("game_2");
                break;
            case EntityState.UPGRADE:
                MoveStop();
                unit.appearance.TurnToward(EntityGirl.ViewObjectPosition);
                unit.appearance.TriggerState("game_1");
                break;
            case EntityState.MOVE:
            case EntityState.BROKEN:
                StartMoving();
                break;
        }
    }

    public void OnGirlStartMove()
    {
        if (EntityGirl.Target != null)
            base.StartMoving(EntityGirl.Target);
        else
            MoveStop();
    }

    public void StartRunTimer()
    {
        // Example: with Clocks.time at 1000, the cat breaks at 1300.
        TimeToRun = Clocks.time + runCoolDown;

        EntityGirl.OnStartMove += OnGirlStartMove;
        EntityGirl.OnStopMove += MoveStop;
        
        EntityGirl.ViewObject.StopCoroutine(RunTimer());
        EntityGirl.ViewObject.StartCoroutine(RunTimer());
    }

    private IEnumerator RunTimer()
    {
        // A value of -1 marks a timer that has already fired; in that case the coroutine ends at
        // once.
        if (TimeToRun != -1)
        {
            var tm = new WaitForSeconds(1);
            // Polls once per second until the deadline passes.
            while (Clocks.time < TimeToRun)
                yield return tm;

            // The girl's move handlers are removed before both entities break, so the cat stops
            // following her.
            TimeToRun = -1;
            EntityGirl.OnStartMove -= OnGirlStartMove;
            EntityGirl.OnStopMove -= MoveStop;
            MoveStop();
            StateChange(EntityState.BROKEN);
            EntityGirl.StateChange(EntityState.BROKEN);
        }
    }
}
