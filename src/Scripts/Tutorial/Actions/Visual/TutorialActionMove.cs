/*
 * Sends units found under the tutorial's targets to a point, and can wait until they stop. A unit
 * either stands at the point or wanders inside AreaSize around it. Entity targets are tried before
 * UI targets, and with FirstTargetOnly the first object that has a Unit ends the search. Each
 * moved unit is put on waitList and subscribed to OnStop. When a unit stops, StopChecker removes
 * it, notifies its entity if that entity is a TutorialActionMoveReactor, and completes once
 * waitList is empty.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionMove : TutorialAction
{
    public new const string Name = "Visual/MoveUnit";

    [VectorPositioner]
    public Vector3 Target;
    [Tooltip("Размер зоны в точке назначения, в пределах которой Юнит будет перемещаться. Если оставить ноль - будет стоять на месте.")]
    public Vector2 AreaSize = Vector3.zero;
    [Tooltip("Перемещать лишь первую найденную цель")]
    public bool FirstTargetOnly = true;
    [Tooltip("Ждать ли пока Юнит дойдет до точки.")]
    public bool WaitForComplete = true;

    private readonly List<Unit> waitList = new List<Unit>();

    protected override void Begin()
    {
        // The wait list is reset because the same action instance can begin again.
        waitList.Clear();
        foreach (var target in Owner.Targets)
        {
            // Entities implementing TutorialActionMoveReactor are told the move starts.
            // StopChecker later calls TutorialMoveEnd on them.
            var tutorialMove = target as TutorialActionMoveReactor;
            if (tutorialMove != null)
                tutorialMove.TutorialMoveBegin();

            if (Move(target.ViewGameObject) && FirstTargetOnly)
            {
                TryComplete();
                return;
            }
        }
        foreach (var target in Owner.UITargets)
        {
            if (Move(target) && FirstTargetOnly)
            {
                TryComplete();
                return;
            }
        }
        TryComplete();
    }

    private void TryComplete()
    {
        if (!WaitForComplete || waitList.Count == 0)
            Complete();
    }

    private bool Move(GameObject _object)
    {
        if (_object == null)
            return false;
        var unit = _object.GetComponentInChildren<Unit>();
        if (unit == null)
            return false;

        unit.OnStop += StopChecker;
        waitList.Add(unit);
        var result = true;
        if (AreaSize != Vector2.zero)
            unit.MoveAroundGlobal(Target, AreaSize);
        else
            result = unit.Move(Target);
        // A failed Move unregisters the unit at once without completing. TryComplete in Begin then
        // completes if nothing is left to wait for.
        if (!result)
            StopChecker(unit, false);
        // Returns true even when the move failed, so with FirstTargetOnly a failed first unit
        // still ends the search.
        return true;
    }

    private void StopChecker(Unit _caller, bool _callComplete)
    {
        _caller.OnStop -= StopChecker;
        waitList.Remove(_caller);

        var entity = _caller.GetComponent<EntityView>();
        if (entity != null)
        {
            var tutorialMove = entity.Entity as TutorialActionMoveReactor;
            if (tutorialMove != null)
                tutorialMove.TutorialMoveEnd();
        }

        if (waitList.Count == 0 && _callComplete)
            Complete();
    }

    /// <summary>
    /// This overload matches the OnStop event signature, so a real stop can trigger Complete.
    /// </summary>
    private void StopChecker(Unit _caller)
    {
        StopChecker(_caller, true);
    }
}
