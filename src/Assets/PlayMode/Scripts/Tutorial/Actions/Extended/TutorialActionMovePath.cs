/*
 * Sends the units found under tutorial targets along a Bezier path and, when WaitForComplete is
 * set, finishes the action only after the moved units raise OnStop. Begin scans scene targets and
 * then UI targets, handing each game object to Move, which finds a Unit in its children,
 * subscribes StopChecker and records the unit in waitList. StopChecker unsubscribes each stopped
 * unit, removes it from the list and completes the action once the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialActionMovePath : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Visual/MoveUnitPath";

    public BezierPath Path;

    [Tooltip("Перемещать лишь первую найденную цель")]
    public bool FirstTargetOnly = true;

    [Tooltip("Ждать ли пока Юнит дойдет до точки.")]
    public bool WaitForComplete = true;

    private List<Unit> waitList = new List<Unit>();

    protected override void Begin()
    {
        if (!Path)
        {
            Debug.LogError("Path not specified!");
            Complete();
            return;
        }

        waitList.Clear();
        foreach (var target in Owner.Targets)
        {
            if (Move(target.ViewGameObject) && FirstTargetOnly)
            {
                if(!WaitForComplete)
                    Complete();
                return;
            }
        }
        
        foreach (var target in Owner.UITargets)
        {
            if (Move(target) && FirstTargetOnly)
            {
                if (!WaitForComplete)
                    Complete();
                return;
            }
        }

        // Completes at once when no unit was moved, because StopChecker never fires for an empty
        // list and the action would otherwise never finish.
        if(!WaitForComplete || waitList.Count == 0)
            Complete();
    }

    private bool Move(GameObject _object)
    {
        var unit = _object.GetComponentInChildren<Unit>();

        if (unit == null)
            return false;

        unit.OnStop += StopChecker;
        waitList.Add(unit);
        unit.Move(Path);

        return true;
    }

    private void StopChecker(Unit _caller)
    {
        _caller.OnStop -= StopChecker;
        waitList.Remove(_caller);

        if (waitList.Count == 0)
            Complete();
    }
}
