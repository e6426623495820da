/*
 * Moves one farm animal around the yard and switches its Animator between the grow, ready, harvest
 * and idle clips for a given drop. The owning FarmBarnAnimatorsController sets Owner. It also
 * calls the animation methods, both directly and in timed waves. Most animation calls do nothing
 * until Owner is set. Walking runs as a coroutine over a UnitPath: it picks a free waypoint, steps
 * toward it each frame and pushes away from the other animators in Owner.animators. If it is
 * blocked for about a second, it rejoins the nearest path point. FarmBarnAppearance gets OnMove
 * and OnStop at the start and end of each leg.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using System.Collections;
using System;

public class FarmBarnAnimator : MonoBehaviour
{
    /// <summary>
    /// Format for grow clip names: drop name "wheat" with subState 2 gives "grow_wheat_2". The
    /// ready and harvest names below are the prefix followed by the drop name.
    /// </summary>
    public const string grow = "grow_{0}_{1}";
    public const string ready = "ready_";
    public const string harwest = "harvest_";
    public const string idle = "idle";

    /// <summary>
    /// Set true whenever an animation is started. StopAnimation only returns to idle while it is
    /// false. This class never clears it; the controller's InProcessAll can set it false.
    /// </summary>
    public bool inProcess = false;
    public static event Action<FarmBarnAnimator> OnClick;
    public FarmBarmAnimState currentState = FarmBarmAnimState.idle;

    private Animator anim;

    public FarmBarnAnimatorsController Owner;
    /// <summary>
    /// Resolves the Animator once and caches it. It prefers one on this GameObject and falls back
    /// to the first one found in the children.
    /// </summary>
    Animator animator => anim ?? (anim = GetComponent<Animator>() == null ? GetComponentInChildren<Animator>() : GetComponent<Animator>());
    [SerializeField]
    private FarmBarnAppearance appearance;

   
    /// <summary>
    /// Plays a clip by state name on layer 0. It does nothing when no controller is assigned, and
    /// it only logs a warning when the state is missing, so a wrong drop name never throws.
    /// </summary>
    public void SwitchToState(string _animName)
    {
        if (animator.runtimeAnimatorController == null)
        {
            return;
        }

        
        if (animator.HasState(0, Animator.StringToHash(_animName)))
        {
            animator.Play(_animName);
        }
        else
        {
            Debug.LogWarning("Animation with name " + _animName + " is not found");
        }
    }

    /// <summary>
    /// Both parameter setters, like the clip switches, are ignored until the controller has
    /// assigned Owner.
    /// </summary>
    public void SetBool(string _name, bool _value)
    {
        if (Owner != null)
        {
            animator.SetBool(_name, _value);
        }
    }

    public void SetTrigger(string _trigger)
    {
        if (Owner != null)
        {
            animator.SetTrigger(_trigger);
        }
    }

    /// <summary>
    /// currentState and inProcess are recorded before the Owner check, so the state changes even
    /// when no clip can play. The idle state has no case here; it is reached only through
    /// StopAnimation.
    /// </summary>
    public void StartAnimation(FarmBarmAnimState state, string dropName, int subState = 1)
    {
        currentState = state;
        inProcess = true;

        if (Owner != null)
        {
            switch (state)
            {
                case FarmBarmAnimState.grow:
                    SwitchToState(string.Format(grow, dropName, subState));
                    break;
                case FarmBarmAnimState.harvest:
                    SwitchToState(harwest + dropName);
                    break;
                case FarmBarmAnimState.ready:
                    SwitchToState(ready + dropName);
                    break;
            }
        }
    }
    /// <summary>
    /// Returns false, and starts nothing, when the animator is already in the requested state. The
    /// controller's waves use this result to decide whether to pause before the next animator or
    /// group.
    /// </summary>
    public bool TryStartAnimation(FarmBarmAnimState state, string dropName, int subState = 1)
    {
        if (currentState == state)
        {
            return false;
        }

        inProcess = true;
        StartAnimation(state, dropName, subState);
        return true;
    }

    /// <summary>
    /// Restarts the grow clip at a new stage, but only on an animator already marked busy. Idle
    /// animators are left alone.
    /// </summary>
    public void TryStartAnimation(string dropName, int subState)
    {
        if (inProcess)
        {
            inProcess = true;
            StartAnimation(FarmBarmAnimState.grow, dropName, subState);
        }
    }

    /// <summary>
    /// Returns to the idle clip only when Owner is set and the animator is not marked busy.
    /// </summary>
    public void StopAnimation()
    {
        if (Owner != null && !inProcess)
        {
            SwitchToState(idle);
        }
    }

    public Vector3 myPosition
    {
        get
        {
            return transform.position;
        }
    }

    /// <summary>
    /// Handles a pointer passing over this animal during a drag. startJob picks grow, otherwise
    /// harvest. Owner must be set, because Owner.Farm is read without a null check.
    /// </summary>
    public void MouseEnter(bool startJob = true)
    {
        if (Owner.Farm != null)
        {
            // The busy flag is set before any early return, so an animal that was hovered but not
            // restarted still will not fall back to idle.
            inProcess = true;
            FarmBarmAnimState state;
            if (startJob)
            {
                state = FarmBarmAnimState.grow;
            }
            else
            {
                state = FarmBarmAnimState.harvest;
            }

            if (currentState == state)
            {
                return;
            }

            string dropname;
            switch (state)
            {
                case FarmBarmAnimState.grow:
                    dropname = Owner.JobData.GetCurrentJob().AsItem.name;
                    break;
                case FarmBarmAnimState.harvest:
                    // Harvest needs at least one drop; its name is taken from the first drop. Grow
                    // uses the name of the current job's item.
                    if (Owner.JobData.GetDrop().Length > 0)
                    {
                        dropname = Owner.JobData.GetDrop().First().AsItem.name;
                        break;
                    }
                    else
                    {
                        return;
                    }
                default:
                    return;
            }


            StartAnimation(state, dropname);
            // Plays the clip here, then asks the controller to spread the same state outward to
            // the neighbours in distance rings.
            Owner.StartGrowAnim(currentState, this, dropname);
        }
    }


    //Movment

    public Transform Trans => transform;
    public bool IsMoving { get; protected set; }

    /// <summary>
    /// StopAllCoroutines ends the walking routine and any other coroutine started on this
    /// component. The appearance then goes to an idle pose.
    /// </summary>
    public void StopWalking()
    {
        IsMoving = false;
        StopAllCoroutines();
        MoveStop();
    }

    private void MoveStop()
    {
        appearance.OnStop();
    }

    /// <summary>
    /// Пошли гулять!!!
    /// </summary>
    private void MoveAround(UnitPath _pathData, UnitPathPosition _firstPoint = null)
    {
        // Stops any earlier walk first, so only one WalkingRoutine runs at a time.
        StopWalking();
        StartCoroutine(WalkingRoutine(_firstPoint, _pathData));
    }

    private float GetSpeed()
    {
        return Owner.speed;
    }
    private float GetSize()
    {
        // Personal radius used by the walking routine. Another animal closer than this gets pushed
        // apart, and a target closer than this plus 0.75 counts as taken.
        return 0.5f;
    }
    private void MoveStart(Vector3 targetPosition, Vector3 startPosition)
    {
        appearance.OnMove(targetPosition, startPosition);
    }

    private void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {
        // Moves in local space by at most speed times the frame time. It never overshoots, so the
        // exact equality check in the walking loop is eventually met.
        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime * _speed);
    }

    /// <summary>
    /// Рутина елементарных перемещений
    /// </summary>
    private IEnumerator WalkingRoutine(UnitPathPosition currentPoint, UnitPath _pathData)
    {
        // Loops forever: choose a free point near the current waypoint, walk there while resolving
        // overlaps, then wait and move on to the next waypoint. With no starting point, it begins
        // at a random waypoint.
        Transform trans = transform;
        UnitPathPosition previousPoint = null;

        if (currentPoint == null)
        {
            // Start from a random point
            currentPoint = _pathData.GetRandom();
        }

        float speed = GetSpeed();
        float size = GetSize();
        // The shared list of every animal on this farm, used for both spacing and collision
        // checks.
        var units = Owner.animators;

        while (true)
        {
            // Find free position
            int fails = 0;
            bool failed = false;

            Vector3 destination;
            
            // Samples a point around the current waypoint until it lies at least 1.25 from every
            // other animal. fails is checked before it is incremented, so at most six samples are
            // taken, and the last one is used even if it is busy.
            while (true)
            {
                // Get next point
                destination = currentPoint.GetRandomPoint(true, trans.parent);
                
                // Check free space
                bool isBusy = false;

                foreach (var unit in units)
                {
                    if (unit == this)
                    {
                        continue;
                    }

                    if ((destination - unit.gameObject.transform.localPosition).magnitude < size + 0.75f)
                    {
                        isBusy = true;
                        break;
                    }
                }

                if (!isBusy || fails >= 5)
                {
                    break;
                }
                fails++;
            }

            // Start walking
            float failTimeout = 0;
            // Starts at float.MaxValue so the first frame of a collision always counts toward the
            // stuck timer.
            float distPrev = float.MaxValue;

            IsMoving = true;

            MoveStart(destination, transform.localPosition);

            // The leg ends when the exact destination is reached, or when something else clears
            // IsMoving.
            while (trans.localPosition != destination && IsMoving)
            {
                // Move someone
                MoveStep(trans, destination, speed);

                // Check collision
                float distance = float.MaxValue;
                bool isCollided = false;

                foreach (var someone in units)
                {
                    if (someone == this)
                    {
                        continue;
                    }

                    Vector3 a = trans.localPosition - someone.gameObject.transform.localPosition;
                    // distance is overwritten for each other animal, so after the loop it holds
                    // the distance to the last one in the list. The jam check below compares that
                    // value between frames.
                    distance = a.magnitude;

                    if (distance < size)
                    {
                        isCollided = true;
                        // Pushes along the separation vector in proportion to the overlap. For
                        // example, at distance 0.3 the factor is 0.2 times 3 times the frame time.
                        trans.localPosition += a * Mathf.Max(0, size - distance) * Time.deltaTime * 3;
                    }
                }

                // Check traffic jam
                if (isCollided && distPrev >= distance)
                {
                    // Stuck time builds up only while colliding and not moving apart, and it is
                    // not reset when that stops.
                    failTimeout = failTimeout + Time.deltaTime;
                }

                distPrev = distance;

                // After a total of one second of being blocked, the leg is abandoned.
                if (failTimeout >= 1)
                {
                    // Stuck
                    failed = true;
                    break;
                }

                yield return null;
            }

            IsMoving = false;
            MoveStop();

            // After a failure, the walk continues from the waypoint nearest the real position, and
            // the following pause is cut to 5 percent of the waypoint's wait.
            if (failed)
            {
                previousPoint = currentPoint;
                currentPoint = _pathData.GetNearest(trans.position);
            }

            // Get new random point
            UnitPathPosition node = _pathData.GetNext(currentPoint, previousPoint);

            // Wait ... yeah :3
            yield return new WaitForSeconds(node.Wait.Random() * (failed ? 0.05f : 1));

            // Passing the previous waypoint to GetNext lets the path choose a next node that takes
            // this into account.
            previousPoint = currentPoint;
            currentPoint = node;
        }
    }
}
