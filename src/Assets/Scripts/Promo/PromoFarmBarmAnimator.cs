/*
 * Animates one unit of a promo farm or barn, reporting to a PromoFarmBarnAnimatorsController
 * Owner. The Owner supplies IsAnimal, AnimatorName, speed, a path and the list of sibling
 * animators. A building plays named Animator states built from the state and AnimatorName. An
 * animal instead sets bool parameters and idle triggers, and in the grow state it wanders its path
 * in a coroutine, steering away from siblings. currentState and inProcess record the last
 * requested state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PromoFarmBarnAnimator : MonoBehaviour {
    #region consts

    /// <summary>
    /// Format for grow states: an AnimatorName of "wheat" and subState 2 give "grow_wheat_2".
    /// </summary>
    public const string grow = "grow_{0}_{1}";
    public const string ready = "ready_";
    public const string harwest = "harvest_";
    public const string idle = "idle";

    #endregion

    public bool inProcess = false;

    Animator anim;
    public PromoFarmBarnAnimatorsController Owner;
    public FarmBarmAnimState currentState = FarmBarmAnimState.idle;
    [SerializeField]
    private FarmBarnAppearance appearance;
    #region mono
    private void Reset() {
        appearance = GetComponentInChildren<FarmBarnAppearance>();
    }

    public Vector3 myPosition {
        get {
            return transform.position;
        }
    }

    /// <summary>
    /// Resolves the Animator lazily and caches it: one on this object is preferred, and otherwise
    /// one on a child is used.
    /// </summary>
    Animator animator {
        get {
            return anim ?? (anim = GetComponent<Animator>() == null ? GetComponentInChildren<Animator>() : GetComponent<Animator>());
        }
    }
    #endregion
    /// <summary>
    /// Plays the state only if layer 0 has it, and logs a warning otherwise. It does nothing when
    /// no controller is assigned.
    /// </summary>
    public void SwitchToState(string _animName) {
        if (animator.runtimeAnimatorController == null) return;

        if (animator.HasState(0, Animator.StringToHash(_animName))) {
            animator.Play(_animName);
        } else {
            Debug.LogWarning("Animation with name " + _animName + " is not found");
        }
    }

    /// <summary>
    /// Parameter calls are skipped while no Owner is set.
    /// </summary>
    public void SetBool(string _name, bool _value) {
		if (Owner != null) 
			animator.SetBool (_name, _value);
    }

    public void SetTrigger(string _trigger) {
        if (Owner != null)
            animator.SetTrigger(_trigger);
    }

    /// <summary>
    /// Records the state before acting on it. Without an Owner, only the fields change. For
    /// animals, Random.Range(1, 4) with ints picks Idle1, Idle2 or Idle3.
    /// </summary>
    public void StartAnimation(FarmBarmAnimState state, int subState = 1) {
		currentState = state;
        inProcess = true;
        if (Owner != null) {
            if (!Owner.IsAnimal) {
                switch (state) {
                case FarmBarmAnimState.grow:
							SwitchToState (string.Format (grow, Owner.AnimatorName, subState));
                        break;
                    case FarmBarmAnimState.harvest:
							SwitchToState (harwest + Owner.AnimatorName);
                        break;
                    case FarmBarmAnimState.ready:
							SwitchToState (ready + Owner.AnimatorName);
                        break;
                }
            } else {
                switch (state) {
                    case FarmBarmAnimState.grow:
							SetBool ("IsHungry", false);
							SetBool ("IsReady", false);
                        MoveAround(Owner.GetPath());
                        break;
                    case FarmBarmAnimState.harvest:
							SetBool ("IsHungry", true);
							SetBool ("IsReady", false);
                            SetTrigger("Idle" + UnityEngine.Random.Range(1, 4));
                        StopWalking();
                        break;
                    case FarmBarmAnimState.ready:
							SetBool ("IsHungry", false);
							SetBool ("IsReady", true);
							SetTrigger ("Idle" + UnityEngine.Random.Range (1, 4));
                        StopWalking();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Returns false, changing nothing, when the unit is already in the requested state.
    /// </summary>
    public bool TryStartAnimation(FarmBarmAnimState state, int subState = 1) {
        if (currentState == state) {
            return false;
        } 
        inProcess = true;
        StartAnimation(state, subState);
        return true;
    }

    /// <summary>
    /// Only re-enters grow with the new sub-state while a process is already flagged.
    /// </summary>
    public void TryStartAnimation(int subState) {
        if (!inProcess) return;

        inProcess = true;
        StartAnimation(FarmBarmAnimState.grow, subState);
    }

    /// <summary>
    /// Returns a building to "idle" only when no process is flagged. Animals are left as they are.
    /// </summary>
    public void StopAnimation() {
        if (Owner != null) {
            if (!Owner.IsAnimal && !inProcess) {
                SwitchToState(idle);
            }
        }
    }

    /// <summary>
    /// startJob chooses grow, and otherwise harvest. A building also reports its new state to the
    /// Owner's StartGrowAnim.
    /// </summary>
    public void MouseEnter(bool startJob = true)
    {
		inProcess = true;
        FarmBarmAnimState nextState;

        if (startJob)
        {
            nextState = FarmBarmAnimState.grow;
        }
        else
        {
            nextState = FarmBarmAnimState.harvest;
        }

        if (currentState == nextState)
            return;

        StartAnimation(nextState);

        if (!Owner.IsAnimal)
        {
            Owner.StartGrowAnim(currentState, this);
        }
    }

    #region Animal

    public Transform Trans {
        get {
            return transform;
        }
    }

    public bool IsMoving {
        get; protected set;
    }

    /// <summary>
    /// Stops every coroutine on this component, including any walk, and tells the appearance to
    /// stop.
    /// </summary>
    public void StopWalking() {
        IsMoving = false;
        StopAllCoroutines();
        MoveStop();
    }


    void MoveStop() {
        appearance.OnStop();
    }

    /// <summary>
    /// Stops any current walk first, so only one walking routine runs at a time.
    /// </summary>
    void MoveAround(UnitPath _pathData, UnitPathPosition _firstPoint = null) {
        StopWalking();
        StartCoroutine(WalkingRoutine(_firstPoint, _pathData));
    }

    float GetSpeed() {
		return Owner.speed;
    }

    float GetSize() {
		return 0.5f;
    }

    void MoveStart(Vector3 targetPosition, Vector3 startPosition) {
        appearance.OnMove(targetPosition, startPosition, 1);
    }

    void MoveStep(Transform _trans, Vector3 _destination, float _speed) {
        _trans.localPosition = Vector3.MoveTowards(_trans.localPosition, _destination, Time.deltaTime * _speed);
    }

    /// <summary>
    /// Loops until stopped. Each leg picks a destination, walks toward it while pushing away from
    /// siblings, then waits at the next path point.
    /// </summary>
    IEnumerator WalkingRoutine(UnitPathPosition currentPoint, UnitPath _pathData) {
        var trans = transform;
        UnitPathPosition previousPoint = null;
        if (currentPoint == null) {
            currentPoint = _pathData.GetRandom();
        }
        var speed = GetSpeed();
        var size = GetSize();
        var units = Owner.animators;
        while (true) {
            int fails = 0;
            bool failed = false;
            Vector3 destination;
            // Tries random points in the current path area until one is at least 1.25 (size +
            // 0.75) from every sibling. It keeps the last try after six attempts.
            while (true) {
                destination = currentPoint.GetRandomPoint(true, trans.parent);
                bool flag = false;
                foreach (var unit in units) {
                    if (unit == this) continue;
                    if ((destination - unit.gameObject.transform.localPosition).magnitude < size + 0.75f) {
                        flag = true;
                        break;
                    }
                }
                if (!flag) {
                    break;
                }

                if (fails >= 5) {
                    break;
                }
                fails++;
            }

            float failTimeout = 0;
            float distPrev = float.MaxValue;
            IsMoving = true;
            MoveStart(destination, transform.localPosition);
            while (trans.localPosition != destination && IsMoving) {
                MoveStep(trans, destination, speed);
                var dstFloat = float.MaxValue;
                bool isCollided = false;
                // Within size 0.5 of a sibling, the unit is pushed along the separation vector
                // scaled by (0.5 - distance) × 3 per second. dstFloat ends as the distance to the
                // last sibling in the list.
                foreach (var unit in units) {
                    if (unit == this) continue;
                    var side = (trans.localPosition - unit.gameObject.transform.localPosition);
                    dstFloat = side.magnitude;
                    if (dstFloat < size) {
                        isCollided = true;
                        trans.localPosition += side * Mathf.Max(0, size - dstFloat) * Time.deltaTime * 3;
                    }
                }
                // Time spent colliding without gaining distance adds up. After 1 s the leg is
                // abandoned.
                if (isCollided && distPrev >= dstFloat) {
                    failTimeout += Time.deltaTime;
                }
                distPrev = dstFloat;
                if (failTimeout >= 1) {
                    failed = true;
                    break;
                }
                yield return null;
            }
            IsMoving = false;
            MoveStop();

            // After a failed leg, the walk re-anchors on the path point nearest the unit's
            // position. The next wait is cut to 5% of its usual length.
            if (failed) {
                previousPoint = currentPoint;
                currentPoint = _pathData.GetNearest(trans.position);
            }

            var nextPoint = _pathData.GetNext(currentPoint, previousPoint);
            yield return new WaitForSeconds(nextPoint.Wait.Random() * (failed ? 0.05f : 1f));
            previousPoint = currentPoint;
            currentPoint = nextPoint;
        }

    }
    #endregion
}
