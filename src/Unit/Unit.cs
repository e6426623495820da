/*
 * Moves a Unity GameObject through several movement modes, each run as one coroutine held in
 * moveCoroutine: straight moves through a list of points, an iTween-driven Bezier path, endless
 * random wandering inside a rectangle, and walking between positions of a UnitPath with crowd
 * avoidance. Every mode reports through the same three hooks. MoveStart fires when a leg begins,
 * MoveStep moves the transform each frame, and MoveStop fires when the leg ends. These forward to
 * the UnitAppearance and raise the OnMove and OnStop events. Every mode starts by calling
 * StopWalking, so only one movement coroutine is tracked at a time.
 */
using System;
using System.Collections.Generic;

using Mimenia.SDK;

using UnityEngine;
using Random = UnityEngine.Random;

[SelectionBase]
public class Unit : MonoBehaviour
{
    /// <summary>
    /// Backing delegates for the OnStop and OnMove events, kept as fields so subclasses and
    /// MoveStep/MoveStop can read or swap the whole invocation list.
    /// </summary>
    protected Action<Unit> onStop;
    protected Action<Unit, Vector3> onMove;
    public event Action<Unit> OnStop { add => onStop += value; remove => onStop -= value; }
    public event Action<Unit, Vector3> OnMove { add => onMove += value; remove => onMove -= value; }
	public Transform appearanceNode;
	public Transform appearancePrefab;
	public UnitAppearance appearance;
    public Transform bubbleNode;
    /// <summary>
    /// Set for the current leg of a move, and the walk loops end a leg early when it turns false.
    /// IsWalking instead reports whether a movement coroutine exists at all.
    /// </summary>
    public bool IsMoving { get; protected set; }
	public Transform Trans;
    /// <summary>
    /// Last per-frame offset from MoveStep. It is not normalized, so its length grows with speed.
    /// MoveStart and MoveStop zero it. DoLocalAvoidance dots two units' vectors, so a standing unit
    /// yields zero.
    /// </summary>
    protected Vector3 MoveVector = Vector3.zero;
    /// <summary>
    /// Removes the current appearance. It then spawns a new one from appearancePrefab under
    /// appearanceNode or, with no prefab, reuses a UnitAppearance on this GameObject.
    /// </summary>
    protected void SetupAppearance()
    {
        UnitAppearance.Despawn(appearance);
        appearance = (appearancePrefab != null) ? UnitAppearance.Spawn(appearanceNode, appearancePrefab) : GetComponent<UnitAppearance>();
	}
	/// <summary>
	/// In Create, Awake runs inside AddComponent before the prefab fields are assigned, so there it
	/// only caches Trans. Scene-placed units with a prefab but no appearance get it spawned here.
	/// </summary>
	protected virtual void Awake()
    {
        if (Trans == null)
        {
            Trans = transform;
        }
		if(appearance == null && appearancePrefab != null)
        {
			SetupAppearance();
		}
	}
    /// <summary>
    /// Range in seconds for the random pause between targets in the point and wandering routines.
    /// </summary>
    public float WaitMin = 1.5f;
    public float WaitMax = 4.5f;
    /// <summary>
    /// A null prefab only removes the current appearance.
    /// </summary>
    protected void SetupAppearance(Transform prefab)
    {
        appearancePrefab = prefab;
        UnitAppearance.Despawn(appearance);
        if(appearancePrefab != null)
        {
            appearance = UnitAppearance.Spawn(appearanceNode, appearancePrefab);
        }
    }
    /// <summary>
    /// Builds a unit from scratch: a root GameObject, a child node for the appearance at its
    /// origin, the TUnit component, the spawned appearance and a bubble node. The bubble node is
    /// looked up on the unit's own object first. When absent, a new one is made and given a
    /// billboard rotation toward the main camera. The unit is returned disabled, so the caller must
    /// enable it.
    /// </summary>
    public static TUnit Create<TUnit>(GameObject _prefab) where TUnit : Unit
    {
        GameObject gameObject = new GameObject();
        GameObject appearanceNodeObj = new GameObject("appearence");
        appearanceNodeObj.transform.SetParent(gameObject.transform, false);
        appearanceNodeObj.transform.localPosition = new Vector3();
        TUnit unit = gameObject.AddComponent<TUnit>();
        unit.appearanceNode = appearanceNodeObj.transform;
        unit.appearancePrefab = _prefab.transform;
        unit.SetupAppearance();
        GameObject bubbleNodeObj = unit.gameObject.FindChildGameObject("bubble node");
        Transform bubbleNodeTransform;
        if (bubbleNodeObj == null)
        {
            bubbleNodeObj = new GameObject("bubble node");
            bubbleNodeTransform = bubbleNodeObj.transform;
            bubbleNodeTransform.localScale = Vector3.one;
            bubbleNodeTransform.localPosition = new Vector3(0, 2, 0);
            Billboard.ApplyBillboardRotation(bubbleNodeTransform, Camera.main, false, false, true);
        }
        else
        {
            bubbleNodeTransform = bubbleNodeObj.transform;
        }
        unit.bubbleNode = bubbleNodeTransform;
        // worldPositionStays false keeps the local (0, 2, 0) offset set above, so a newly made
        // node ends up two units above the root.
        bubbleNodeTransform.SetParent(gameObject.transform, false);
        unit.enabled = false;
        return unit;
    }
    /// <summary>
    /// Adopts an appearance already on this GameObject for units not made by Create. It returns at
    /// once if an appearance is already set.
    /// </summary>
    public void InitManual()
    {
        if (appearance != null)
        {
            return;
        }
        appearanceNode = transform;
        appearancePrefab = transform;
        appearance = GetComponent<UnitAppearance>();
        if (appearance == null) appearance = gameObject.AddComponent<UnitAppearance>();
    }
    Coroutine moveCoroutine;
	/// <summary>
	/// Looked up once on first use and cached in _view.
	/// </summary>
	protected EntityView View { get { return _view ?? (_view = GetComponent<EntityView>()); } }
    EntityView _view;
    protected virtual float GetSpeed() => 1f;
    protected virtual float GetHalfSize() => 0.25f;
    Coroutine pauseRoutine;
    public bool IsPaused;
    /// <summary>
    /// Units to avoid. The default null turns CheckFree and DoLocalAvoidance into no-ops.
    /// </summary>
    protected virtual List<Unit> GetOthers() => null;
    public bool IsWalking() => moveCoroutine != null;
    /// <summary>
    /// Acts only while a movement coroutine exists. MoveStop runs the OnStop handlers before the
    /// coroutine is stopped. The second check covers a handler that already cleared moveCoroutine
    /// through a nested StopWalking.
    /// </summary>
    public virtual void StopWalking()
    {
         if (moveCoroutine != null)
        {
            IsMoving = false;
            MoveStop();
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }          
        }
    }
    /// <summary>
    /// Sets IsPaused and hands CallTimeout a callback that clears it after _time. An earlier
    /// pending timer is stopped first, so the newest call decides when the pause ends. Paused
    /// routines hold position but keep running.
    /// </summary>
    public void Pause(float _time)
    {
        if (pauseRoutine != null)
        {
            StopCoroutine(pauseRoutine);
            pauseRoutine = null;
        }
        IsPaused = true;
        pauseRoutine = this.CallTimeout(() => IsPaused = false, _time);
    }
    /// <summary>
    /// The Move overloads share one pattern: stop any current movement, mark IsMoving and start the
    /// routine. On an inactive GameObject no coroutine starts, yet IsMoving is left true and true
    /// is returned.
    /// </summary>
    public virtual bool Move(Vector3 _point)
    {
        StopWalking();
        IsMoving = true;
        
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(MovingRoutine(_point));
        }
        return true;
    }
    public virtual bool Move(params Vector3[] _points)
    {
        StopWalking();
        IsMoving = true;
        
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(MovingRoutine(_points));
        }
        return true;
    }
    public virtual void Move(BezierPath _path)
    {
        StopWalking();
        IsMoving = true;
        
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(MovingRoutine(_path));
        }
    }
    /// <summary>
    /// Wanders without end around _center, which is compared against localPosition and so acts as a
    /// point in the parent's space. _area is the full width (x) and depth (z) of the rectangle.
    /// </summary>
    public virtual void MoveAround(Vector3 _center, Vector2 _area)
    {
        StopWalking();
        
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(WalkingRoutine(_center, _area));
        }
    }
    /// <summary>
    /// Same as MoveAround, but _center is in world space and is converted for each target.
    /// </summary>
    public virtual void MoveAroundGlobal(Vector3 _center, Vector2 _area)
    {
        StopWalking();
        
        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(WalkingRoutineGlobal(_center, _area));
        }
    }
    /// <summary>
    /// With no path, falls back to wandering a 1 by 1 square around the current world position.
    /// </summary>
    public virtual void MoveAround(UnitPath _pathData, UnitPathPosition _firstPoint = null)
    {
        StopWalking();

        if (gameObject.activeSelf)
        {
            moveCoroutine = StartCoroutine(_pathData != null ? WalkingRoutine(_firstPoint, _pathData) : WalkingRoutine(Trans.position, new Vector3(1f, 0f, 1f)));
        }
    }
    /// <summary>
    /// iTween moves the transform along the node list and calls StopWalking by name when done,
    /// which ends this coroutine. The loop below only reports motion.
    /// </summary>
    System.Collections.IEnumerator MovingRoutine(BezierPath _path)
    {
        if (_path.count == 0)
        {
            StopWalking();
            yield break;
        }
        var speed = GetSpeed();
        float length = 0;
        for(int a = 1; a < _path.count - 1; a++)
        {
            length += Vector3.Distance(_path[a], _path[a - 1]);
        }
		var pos = _path.nodes.First(null).position;
        Trans.position = pos;
        MoveStart(pos);
        var posPrev = Trans.localPosition;
        // The time is length / speed, e.g. a length of 6 at speed 2 gives 3 seconds. Linear easing
        // keeps the pace even along the path.
        iTween.MoveTo(gameObject, iTween.Hash(
            "path", _path.nodes,
            "time", length / speed,
            "looktime", 0.5f,
            "easetype", "linear",
            "oncomplete", "StopWalking"
        ));
        yield return null;
        while (true)
        {
            pos = Trans.localPosition;
            // Passes a point one frame ahead, pos + (pos - posPrev), with speed 0. MoveTowards
            // then moves nothing, so MoveStep only updates facing, MoveVector and OnMove while
            // iTween does the moving. Moving from (1,0,0) to (2,0,0) gives the target (3,0,0).
            MoveStep(Trans, pos + pos - posPrev, 0);
            posPrev = pos;
            yield return null;
        }
    }
    /// <summary>
    /// Visits the points in order, each counted as reached within about 0.55 units (squared
    /// distance below 0.3). It pauses for a random WaitMin to WaitMax between points but not after
    /// the last. MoveStart fires only for the first point, and no MoveStop is issued between
    /// points.
    /// </summary>
    System.Collections.IEnumerator MovingRoutine(params Vector3[] _path)
    {
        if(_path.Length == 0)
        {
            StopWalking();
            yield break;
        }
        var speed = GetSpeed();
        var pnt = 0;
        yield return null;
        while (pnt < _path.Length)
        {
            IsMoving = true;
            Vector3 destination = _path[pnt];
            if (pnt == 0)
            {
                MoveStart(destination);
            }
            while ((Trans.localPosition - destination).sqrMagnitude >= .3f && IsMoving)
            {
                if (IsPaused == false)
                {
                    MoveStep(Trans, destination, speed);
                }
                yield return null;
            }
            if (++pnt < _path.Length)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            }
            // A pause that began during the wait delays the next point until it is lifted.
            while (IsPaused)
            {
                yield return null;
            }
        }
        StopWalking();
    }
    /// <summary>
    /// Picks a random target in the rectangle each round, e.g. _area (4, 2) gives x offsets in [-2,
    /// 2] and z offsets in [-1, 1]. Each leg ends near the target or when IsMoving is cleared,
    /// followed by MoveStop, a random wait and any pause. It never ends by itself; only StopWalking
    /// or deactivation stops it.
    /// </summary>
    System.Collections.IEnumerator WalkingRoutine(Vector3 _center, Vector2 _area)
    {
        var speed = GetSpeed();
        while (true)
        {
            var halfYardWidth = _area.x * .5f;
            var halfYardHeight = _area.y * .5f;
            IsMoving = true;
            var destination = _center + new Vector3(UnityEngine.Random.Range(-halfYardWidth, halfYardWidth), 0, UnityEngine.Random.Range(-halfYardHeight, halfYardHeight));
            MoveStart(destination);
            while ((Trans.localPosition - destination).sqrMagnitude >= .3f && IsMoving)
            {
                if (IsPaused == false)
                {
                    MoveStep(Trans, destination, speed);
                }
                yield return null;
            }
            MoveStop();
            yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            while (IsPaused)
            {
                yield return null;
            }
        }
    }
    /// <summary>
    /// Converts each world-space target into the parent's local space because arrival is checked
    /// against localPosition. The parent is read once when the routine starts.
    /// </summary>
    System.Collections.IEnumerator WalkingRoutineGlobal(Vector3 _center, Vector2 _area)
    {
        var parent = Trans.parent;
        var speed = GetSpeed();
        var halfYardWidth = _area.x * .5f;
        var halfYardHeight = _area.y * .5f;
        while (true)
        {
            IsMoving = true;
            var destination = _center + new Vector3(UnityEngine.Random.Range(-halfYardWidth, halfYardWidth), 0, UnityEngine.Random.Range(-halfYardHeight, halfYardHeight));
            if(parent != null)
            {
                destination = parent.InverseTransformPoint(destination);
            }
            MoveStart(destination);
            while ((Trans.localPosition - destination).sqrMagnitude >= .3f && IsMoving)
            {
                if (IsPaused == false)
                {
                    MoveStep(Trans, destination, speed);
                }
                yield return null;
            }
            MoveStop();
            yield return new WaitForSeconds(UnityEngine.Random.Range(WaitMin, WaitMax));
            while (IsPaused)
            {
                yield return null;
            }
        }
    }
    /// <summary>
    /// Convenience forms that use GetOthers and GetHalfSize.
    /// </summary>
    protected bool CheckFree(Vector3 _destination)
    {
        return CheckFree(_destination, GetOthers(), GetHalfSize());
    }
    protected float? DoLocalAvoidance()
    {
        return DoLocalAvoidance(GetOthers(), GetHalfSize());
    }
    /// <summary>
    /// Null and empty lists return true at once. Null entries and the entry on this unit's
    /// EntityView GameObject are skipped, so the list may contain this unit itself. The test radius
    /// is 0.75 of _size.
    /// </summary>
    protected bool CheckFree(Vector3 _destination, List<Unit> _others, float _size)
    {
        if (_others == null || _others.Count == 0)
        {
            return true;
        }

        foreach (var other in _others)
        {
            if (other == null || other.gameObject == View.gameObject)
            {
                continue;
            }
            var d2 = _destination - other.Trans.position;
            if (d2.magnitude < _size * .75f)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Pushes this unit away from every other unit closer than collideSize (twice _size), scaled by
    /// frame time. It returns null for a null list or when no unit is in range; otherwise it
    /// returns a distance that WalkingRoutine watches to detect being stuck.
    /// </summary>
    protected float? DoLocalAvoidance(List<Unit> _others, float _size)
    {
        if (_others == null)
        {
            return null;
        }
        float distCurrent = float.MaxValue;
        bool found = false;
        var collideSize = _size * 2f;
        // Per-frame strength of 3 per second, e.g. 0.05 for a 1/60 s frame.
        var attenuation = Time.deltaTime * 3f;
        var attenuationHalf = attenuation * .5f;
        foreach (var other in _others)
        {
            if (other == null || other.gameObject == View.gameObject)
            {
                continue;
            }
            var dif = (Trans.position - other.Trans.position);
            distCurrent = dif.magnitude;
            if (distCurrent < collideSize)
            {
                found = true;
                // Dot of the two unnormalized move vectors, floored at -0.35. A standing unit has
                // a zero MoveVector, which selects the near-zero branch.
                float otherDirection = Mathf.Max(-.35f, Vector3.Dot(MoveVector, other.MoveVector));
                // The straight push applies only inside _size, and the side push anywhere inside
                // collideSize. With _size 0.25, distance 0.2 and attenuation 0.06: distRemains =
                // 0.05 * 0.06 = 0.003 and distSideRemains = 0.3 * 0.03 = 0.009. dif is not
                // normalized, so pushes also scale with the distance.
                float distRemains = Mathf.Max(0, _size - distCurrent) * attenuation;
                float distSideRemains = Mathf.Max(0, collideSize - distCurrent) * attenuationHalf;
                // Head-on: half the straight push plus a sideways step along the perpendicular
                // (dif.z, 0, -dif.x). The step is positively weighted because otherDirection - 0.1
                // is negative.
                if (otherDirection < 0f)
                {
                    Trans.position += dif * distRemains * .5f;
                    Trans.position -= (otherDirection - .1f) * new Vector3(dif.z, 0, -dif.x) * distSideRemains;
                }
                else if (System.Math.Abs(otherDirection) < .01f)
                {
                    Trans.position += dif * distRemains * .5f;
                    Trans.position += new Vector3(dif.z, 0, -dif.x) * distSideRemains * .25f;
                }
                else
                {
                    Trans.position += dif * distRemains;
                }
            }
        }
        return found ? distCurrent : (float?)null;
    }
    /// <summary>
    /// Walks between positions of a UnitPath forever. It starts on the position overlapping the
    /// unit, in which case the first leg has zero length. Otherwise it heads to a random point in
    /// the nearest position, or in the given point if the unit is not already on it. Each round
    /// walks a straight leg, may play a random state of the reached position, waits, then takes the
    /// next position from GetNext, with a target chosen through CheckFree.
    /// </summary>
    System.Collections.IEnumerator WalkingRoutine(UnitPathPosition _currentPoint, UnitPath _pathData)
    {
        yield return null;
        UnitPathPosition previousPoint = null;
        var destination = Trans.position;
        if (_currentPoint == null)
        {
            _currentPoint = _pathData.GetOverlapping(Trans.position);
            if (_currentPoint == null)
            {
                _currentPoint = _pathData.GetNearest(Trans.position);
                destination = _currentPoint.GetRandomPoint(parent: Trans.parent);
            }
        }
        else if (_currentPoint != _pathData.GetOverlapping(destination))
        {
            destination = _currentPoint.GetRandomPoint(parent: Trans.parent);
        }
        var speed = GetSpeed();
        var size = GetHalfSize();
        var units = GetOthers();
        while (true)
        {
            var failTimeout = 0f;
            var distPrev = float.MaxValue;
            var failed = false;
            IsMoving = true;
            MoveStart(destination);
            var direction = destination - Trans.position;
            // Legs are timed, not measured: a leg ends after distance / speed seconds of unpaused
            // walking, e.g. 3 units at speed 1.5 take 2 seconds. Avoidance pushes can therefore
            // leave the unit off the exact target.
            var moveDuration = direction.magnitude / speed;
            direction = direction.normalized * speed;
            var moveTime = 0f;
            while (moveTime < moveDuration && IsMoving)
            {
                if (IsPaused)
                {
                    yield return null;
                    continue;
                }
                // The target lies speed units ahead along the leg, so MoveTowards advances speed *
                // deltaTime per frame in a straight line.
                MoveStep(Trans, Trans.position + direction, speed);
                var dstFloat = DoLocalAvoidance(units, size);
                // Stuck detection: while the avoidance distance does not grow, failTimeout rises
                // by half the frame time; otherwise it decays by the full frame time. Reaching 1
                // means about 2 seconds without progress, e.g. 120 frames at 60 fps, and aborts
                // the leg.
                if (dstFloat != null && (dstFloat <= distPrev || dstFloat < 0f))
                {
                    failTimeout += Time.deltaTime * .5f;
                }
                else if (failTimeout > 0f)
                {
                    failTimeout = Mathf.Max(0, failTimeout - Time.deltaTime);
                }
                if (dstFloat != null)
                {
                    distPrev = dstFloat.Value;
                }
                else
                {
                    distPrev = float.MaxValue;
                }
                if(failTimeout >= 1f)
                {
                    failed = true;
                    break;
                }
                moveTime += Time.deltaTime;
                yield return null;
            }

            IsMoving = false;
            MoveStop();
            var timeOffset = 0f;
            // StateChance acts as a percentage over 0..99. With 30, the state plays when
            // Random.value is below about 0.303.
            if (_currentPoint.States.Length > 0 && UnityEngine.Random.value * 99f < _currentPoint.StateChance)
            {
                var state = _currentPoint.States.GetRandom();
                // Left clears Reverted and Right sets it; Unchanged keeps the current facing.
                switch (state.FlipState)
                {
                    case UnitAppearance.FlipState.Left:
                        appearance.Reverted = false;
                        break;
                    case UnitAppearance.FlipState.Right:
                        appearance.Reverted = true;
                        break;
                }
                if (state.AnimationName.IsDefined)
                {
                    appearance.TriggerState(state.AnimationName.Hash);
                }
                timeOffset = state.DurationOffset;
            }
            // After an aborted leg the unit re-anchors on the nearest position, and the position
            // it failed on is passed to GetNext as the previous one.
            if (failed)
            {
                previousPoint = _currentPoint;
                _currentPoint = _pathData.GetNearest(Trans.position);
            }

            var node = _pathData.GetNext(_currentPoint, previousPoint);
            yield return null;
            yield return new WaitForSeconds(_currentPoint.Wait.Random());
			// Waits out what remains of the animator's current state plus the state's
			// DurationOffset. The remaining time is read only after the waits above.
			yield return new WaitForSeconds(appearance.CurrentAnimationTimeLeft() + timeOffset);
            while (IsPaused)
            {
                yield return null;
            }
            previousPoint = _currentPoint;
            _currentPoint = node;
            // Tries up to six random points. It stops at the first one that passes CheckFree;
            // after five failures it keeps the sixth regardless.
            var fails = 0;
            while (true)
            {
                destination = _currentPoint.GetRandomPoint(parent: Trans.parent);
                var dstFloat = CheckFree(destination, units, size);
                if (dstFloat || fails >= 5)
                {
                    break;
                }
                fails++;
            }
        }
    }
    /// <summary>
    /// Zeroes MoveVector so a unit starting a leg counts as standing in avoidance until its first
    /// MoveStep.
    /// </summary>
    protected virtual void MoveStart(Vector3 _destination)
    {
        MoveVector = Vector3.zero;
		appearance.OnMove(_destination);
    }
    /// <summary>
    /// Moves at most deltaTime * _speed toward _destination. The appearance and OnMove subscribers
    /// get the destination every frame.
    /// </summary>
    protected virtual void MoveStep(Transform _trans, Vector3 _destination, float _speed)
    {
		appearance.OnMove(_destination);
        MoveVector = _destination - _trans.position;
        _trans.position = Vector3.MoveTowards(_trans.position, _destination, Time.deltaTime * _speed);
        onMove.Execute(this, _destination);
    }
    /// <summary>
    /// onStop is cleared while its handlers run, so a nested MoveStop reached from a handler finds
    /// no handlers. The saved list is then written back, replacing any change made to the event
    /// during the call.
    /// </summary>
    protected virtual void MoveStop()
    {
        MoveVector = Vector3.zero;
        appearance.OnStop();
        var handler = onStop;
        onStop = null;
        handler.Execute(this);
        onStop = handler;
    }
    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so the handle and IsMoving are cleared
    /// here and IsWalking reads false afterward.
    /// </summary>
    protected virtual void OnDisable()
    {
        IsMoving = false;
        moveCoroutine = null;
    }
}
