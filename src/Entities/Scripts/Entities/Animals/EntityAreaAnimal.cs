/*
 * A temporary map animal that walks between random walkable grid nodes of its Area and pauses for
 * idle animations between moves. Enabling the view subscribes to area-unlock and player-change
 * events and starts the first walk; disabling the view unsubscribes. Each OnStop from the unit
 * stops the animal and schedules WaitAndStart, which calls MoveStart again. The animal removes
 * itself when its area becomes unlocked or when the active player is not the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Pathfinding;
using SWS;
using UnityEngine;
using Random = UnityEngine.Random;

public class EntityAreaAnimal : EntityBase
{
    public Area Area { get; set; }

    public EntityAreaAnimal()
    {
        
    }
    
    protected override void Init()
    {
        base.Init();
        
        IsTemporary = true;

        ComponentMapObjectData component = GetData<ComponentMapObjectData>();
        component.IsDraggable = false;
        component.IsDynamic = true;
        component.IsClickableSet(this, true, 5);
        component.OnSelectFirst += OnSelect;
    }

    private bool OnSelect(bool b)
    {
        if (b)
        {
            UIExtendBigAreaInterface.Show(Area);
            return true;
        }

        return false;
    }

    #region Вид

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        Area.OnGlobalUnlocked += Check;
        Player.OnActiveChanged += Player_OnActiveChanged;
        unit = ViewObject.GetComponent<TownUnit>();
        MoveStart();
    }

    #endregion
    
    private void Player_OnActiveChanged(Player player)
    {
        if (!player.IsCurrent())
        {
            Destroy();
        }
    }

    private void Check(Area area, bool unlocked)
    {
        // Reacts only when the event reports an unlock and this animal's own Area is unlocked. The
        // view must exist because the delayed destroy runs as a coroutine on it.
        if (unlocked && Area.Unlocked && ViewObject != null)
        {
            ViewObject.StartCoroutine(WaitAndDestroy());
        }
    }

    private IEnumerator WaitAndDestroy()
    {
        ClickerObjectBase.PlayPuff(ViewObjectPosition, "Puff");
        yield return new WaitForSeconds(0.5f);
        Destroy();
    }

    /// <summary>
    /// A stop while the unit still reports moving is ignored; otherwise the animal idles before its
    /// next walk.
    /// </summary>
    protected virtual void OnStop(Unit _unit)
    {
        if (unit.IsMoving)
        {
            return;
        }
    
        MoveStop();
        ViewObject.StartCoroutine(WaitAndStart());
    }

    private IEnumerator WaitAndStart()
    {
        turnCount++;
        if (turnCount < 1)
        {
            yield return null;
        }
        else
        {
            turnCount = 0;

            // After each idle trigger, one frame is yielded before CurrentAnimationTimeLeft is
            // read. The wait is then twice that time, so each state plays about two runs.
            for (int i = 0; i < 3; i++)
            {
                unit.appearance.TriggerState(
                    unit.appearance.IdleAnimationStates.GetRandom().ToString());
                yield return null;
                yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft() * 2);
            }
        }

        MoveStart();
    }

    #region Logic


    public void MoveStart(float speed = 0.3f)
    {
        if (unit == null || unit.IsMoving)
            return;

        unit.Speed = speed;

        if (ViewObject == null)
            return;

        if (Area == null) return;

        ApplyOnStop();
        // Picks only from walkable nodes and rerolls while the pick equals the previous target.
        // When just one walkable node exists, that node is reused.
        var walkableNodes = Area.Nodes.FindAll(x => x.Walkable);
        GridNode rNode = walkableNodes.GetRandom();
        while (rNode == curNode && walkableNodes.Count > 1)
        {
            rNode = walkableNodes.GetRandom();
        }

        Vector3 position = (Vector3)rNode.position;
        bool moved = unit.Move(position);
        curNode = rNode;
        unit.appearance.TriggerState("Move");

        // A refused move retries with a new random node at the default speed of 0.3, even if a
        // different speed was passed.
        if (!moved)
        {
            MoveStart();
        }
    }

    protected void DisapplyOnStop()
    {
        if (!onStopApplied)
            return;

        unit.OnStop -= OnStop;
        onStopApplied = false;
    }

    /// <summary>
    /// The flag keeps OnStop subscribed at most once, so repeated MoveStart calls do not make a
    /// single stop run OnStop twice.
    /// </summary>
    protected void ApplyOnStop()
    {
        if (onStopApplied)
            return;

        unit.OnStop += OnStop;
        onStopApplied = true;
    }

    public void MoveStop()
    {
        if (unit == null || !unit.IsMoving)
            return;

        DisapplyOnStop();
        unit.Stop();
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();

        Area.OnGlobalUnlocked -= Check;
        Player.OnActiveChanged -= Player_OnActiveChanged;
        DisapplyOnStop();
    }

    #endregion

    /// <summary>
    /// Stopping all coroutines on the view cancels a pending idle pause or delayed destroy, then
    /// the animal walks in the new Area at speed 0.8.
    /// </summary>
    public void ChangeArea(Area newArea)
    {
        MoveStop();
        this.Area = newArea;
        ViewObject.StopAllCoroutines();
        MoveStart(0.8f);
    }

    private TownUnit unit;
    /// <summary>
    /// The last chosen target, kept so the same node is not picked twice in a row.
    /// </summary>
    private GridNode curNode;

    private int turnCount = 0;

    private bool onStopApplied = false;
}
