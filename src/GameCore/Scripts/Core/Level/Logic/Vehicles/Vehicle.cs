/*
 * Moves a Unity object along node paths as a round trip: Send drives it out along the reverse
 * route, and Summon brings it in along the forward nodes. Every trip goes through Set into the
 * StartPathRoutine coroutine. That coroutine turns the object toward the first leg and runs an
 * overridable preparation step. It then eases a progress value from 0 to 1 along a spline through
 * the nodes, notifying child IVehicleMoveReactor components at the start, on every frame and at
 * the end. PathDone reads IsGoingBack to decide between chaining the forward path and finishing,
 * which marks the vehicle available and fires return callbacks.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tools;

public class Vehicle : MonoBehaviour
{
    /// <summary>
    /// Distance units per second, used to turn path length into travel time in TimeInWay and
    /// StartPathRoutine.
    /// </summary>
    [SerializeField]
    protected float speed = 5f;

    [SerializeField]
    protected BezierPath path;

    /// <summary>
    /// Set by Send; when the outbound trip ends, PathDone sees it and starts the forward path
    /// instead of finishing.
    /// </summary>
    protected bool IsGoingBack;
    /// <summary>
    /// True only after a Send with no reversePath assigned; Summon and PathDone reset it.
    /// </summary>
    protected bool IsPathReversed;

    /// <summary>
    /// Optional route for Send; when null, path.reverseNodes is used.
    /// </summary>
    [SerializeField]
    protected BezierPath reversePath;

    protected Collider collider;

    public bool FixedRotation;

    /// <summary>
    /// Collected once in Awake from active children only, so reactors added later are not notified.
    /// </summary>
    protected IVehicleMoveReactor[] Reactors;

    /// <summary>
    /// Callback from the latest Send or Summon; OnReturn removes it from onReturn after invoking,
    /// so it fires once.
    /// </summary>
    protected EventHandler onReturnOnce;

    /// <summary>
    /// A negative value means no estimate is set; Send and Summon fill it only when negative, so a
    /// repeated call keeps the earlier estimate, and OnReturn clears it.
    /// </summary>
    [HideInInspector]
    public long ReturnTime = -1L;

    public static List<Vehicle> Existing = new List<Vehicle>();

    [SerializeField]
    protected Transform tiltPivot;

    /// <summary>
    /// Maps linear progress to eased progress in StartPathRoutine, so the vehicle speeds up and
    /// slows down at the ends.
    /// </summary>
    protected Easing.EaseFunction PathEasing = Easing.easeInOutSine;
    protected Easing.EaseFunction pathEasing = Easing.easeInOutSine;

    [Header("Tilt")]
    [SerializeField]
    protected float tiltPower = 15f;

    /// <summary>
    /// Acts as the "TiltRoutine is not running" flag for ToggleTilt.
    /// </summary>
    protected bool tiltRoutineDone = true;

    [Header("Wiggle")]

    [SerializeField]
    protected AnimationCurve wigglePositionCurve;

    [SerializeField]
    protected AnimationCurve wiggleRotationCurve;

    [SerializeField]
    protected Transform wigglePivot;

    [SerializeField]
    protected float wigglePower = 0.15f;

    protected FloatLinearTweener wiggleTweener;

    /// <summary>
    /// Captured in Awake so wiggle offsets are added to the rest pose rather than accumulating.
    /// </summary>
    protected Vector3 originalWigglePosition;

    /// <summary>
    /// False during any trip (PathBegin), and true once a trip ends with IsGoingBack false.
    /// </summary>
    public bool available { get; protected set; }

    #region Events

    public static event Action<Vehicle> OnVehicleEnabled;
    public static event Action<Vehicle> OnVehicleDisabled;

    public delegate void EventHandler();
    public event EventHandler onReturn;
    #endregion

    #region Properties
    /// <summary>
    /// When false, Send and Summon return early and Set starts no coroutine.
    /// </summary>
    public virtual bool unlocked { get { return true; } }
    #endregion

    public string locale_key = "vehicle";

    #region Unity
    protected virtual void Awake()
    {
        Reactors = GetComponentsInChildren<IVehicleMoveReactor>(false);
        collider = GetComponent<Collider>();
        originalWigglePosition = wigglePivot.transform.localPosition;
    }

    protected virtual void Start()
    {
        if (path != null)
        {
            // Placed at the first point before the first run, so the initial Set plays the forward
            // path and ends with the vehicle available.
            transform.position = path[0];
            Set(path.nodes);
        }
        else
        {
            Debug.LogError("Path is null");
        }
    }

    protected virtual void OnEnable()
    {
        Existing.Add(this);

        OnVehicleEnabled.Execute(this);
    }

    protected virtual void OnDisable()
    {
        Existing.Remove(this);

        // Coroutines halt when the object is deactivated, so the flag is reset here to let
        // ToggleTilt start TiltRoutine again.
        tiltRoutineDone = true;

        OnVehicleDisabled.Execute(this);
    }
    #endregion

    #region Methods
    public virtual void OnReturn()
    {
        ReturnTime = -1L;

        if (onReturn != null)
        {
            onReturn();
            onReturn -= onReturnOnce;
        }
    }

    /// <summary>
    /// Sums segment lengths, skipping pairs with a null node, then divides by speed, rounds, adds 3
    /// and multiplies by mult; segments of 4 and 6 at speed 5 give 2 seconds, so 5 with mult 1 or
    /// 10 by default.
    /// </summary>
    public int TimeInWay(Transform[] path, int mult = 2)
    {
        float dist = 0;
        for (int i = 1; i < path.Length; i++)
        {
            if (path[i] != null && path[i - 1] != null)
                dist += Vector3.Distance(path[i].position, path[i - 1].position);
        }

        float time = dist / speed;

        return mult * (Mathf.RoundToInt(time) + 3);
    }

    /// <summary>
    /// Takes the distance to the nearest node, adds the segment ending at each index from that node
    /// up to the second-to-last node, and converts the total to seconds plus 5.
    /// </summary>
    public int TimeInWay()
    {
        Transform closestPoint = path.nodes.First();
        foreach (var node in path.nodes)
        {
            if (Vector3.Distance(transform.position, node.position) < Vector3.Distance(transform.position, closestPoint.position))
            {
                closestPoint = node;
            }
        }

        // Index 0 is raised to 1 so the loop's i - 1 stays in range.
        int closestPointIndex = (path.nodes.IndexOf(closestPoint) == 0 ? 1 : path.nodes.IndexOf(closestPoint));

        float dist = Vector3.Distance(transform.position, closestPoint.position);
        if (IsPathReversed)
        {
            for (int i = closestPointIndex; i < path.nodes.Length - 1; i++)
            {
                dist += Vector3.Distance(path.nodes[i].position, path.nodes[i - 1].position);
            }
        }
        else
        {
            for (int i = closestPointIndex; i < path.nodes.Length - 1; i++)
            {
                dist += Vector3.Distance(path.nodes[i].position, path.nodes[i - 1].position);
            }
        }


        float time = dist / speed;

        return Mathf.RoundToInt(time) + 5;
    }
    public void Send(EventHandler onReturn = null)
    {
        // Only an available, unlocked vehicle can be sent out.
        if (!available || !unlocked) return;

        if (ReturnTime < 0L)
            ReturnTime = Clocks.time + TimeInWay(path.reverseNodes, 1);

        IsGoingBack = true;
        onReturnOnce = onReturn;
        if (onReturnOnce != null)
        {
            this.onReturn += onReturnOnce;
        }
        IsPathReversed = !reversePath;
        // The outbound trip ends in PathDone with IsGoingBack set, which chains straight into the
        // forward path back.
        Set(reversePath != null ? reversePath.nodes : path.reverseNodes);
    }

    public void Summon(EventHandler onReturn = null, int skipPoints = 0)
    {
        // Ignored while the vehicle is available; during a trip it restarts movement on the
        // forward path, because Set stops the running coroutine.
        if (available || !unlocked) return;

        if (ReturnTime < 0L)
            ReturnTime = Clocks.time + TimeInWay(path.nodes, 1);

        IsPathReversed = false;
        IsGoingBack = false;
        onReturnOnce = onReturn;
        if (onReturnOnce != null)
        {
            this.onReturn += onReturnOnce;
        }

        // With 6 nodes and skipPoints 3, the first three nodes are dropped and nodes 3–5 remain;
        // any skip count leaves at least 2 nodes.
        if (skipPoints > 0)
        {
            List<Transform> newPath = new List<Transform>();

            newPath.AddRange(path.nodes);

            int targetLenght = Mathf.Max(path.nodes.Length - skipPoints, 2);

            while (newPath.Count > targetLenght)
            {
                newPath.RemoveAt(0);
            }

            // Jumps to the shortened start only if it is closer to the final node, so the vehicle
            // never moves backwards.
            if (Vector3.Distance(transform.position, path.nodes[path.nodes.Length - 1].position) > Vector3.Distance(newPath[0].position, path.nodes[path.nodes.Length - 1].position))
            {
                transform.position = newPath[0].position;
            }

            transform.rotation = Quaternion.LookRotation(newPath[1].position - newPath[0].position);

            Set(newPath.ToArray());
        }
        else
        {
            Set(path.nodes);
        }
    }

    protected virtual void Set(Transform[] path)
    {
        // The coroutine is started and stopped by name, because the string overload of
        // StopCoroutine only stops coroutines started by name.
        iTween.Stop(gameObject);
        StopCoroutine("StartPathRoutine");
        if (unlocked)
            StartCoroutine("StartPathRoutine", path);
    }

    protected IEnumerator StartPathRoutine(Transform[] path)
    {
        PathBegin();

        for (int i = Reactors.Length - 1; i >= 0; i--)
        {
            Reactors[i].PathBegin(path);
        }

        // Needs at least two nodes; the target faces the first leg on the horizontal plane.
        Vector3 p = path[1].position;
        Quaternion targetRotation = Quaternion.LookRotation(new Vector3(p.x, transform.position.y, p.z) - transform.position);

        Quaternion startRotation = transform.rotation;

        float time = 0;

        if (!FixedRotation)
        {
            // Tilt is paused while preparing and turning in place, then restored if it was
            // running.
            bool tiltEnabled = !tiltRoutineDone;
            ToggleTilt(false);

            yield return null;

            yield return StartPathPrepareRoutine();

            if (tiltEnabled)
            {
                ToggleTilt(true);
            }

            // Clamp01 makes time reach exactly 1, so this exact comparison ends; the yaw turn
            // takes 2 seconds.
            while (time != 1f)
            {
                yield return null;
                time = Mathf.Clamp01(time + Time.deltaTime * 0.5f);
                transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y, time), 0);
            }
        }
        else
        {
            yield return StartPathPrepareRoutine();
        }

        float length = 0;

        for (int i = 1; i < path.Length; i++)
        {
            length += Vector3.Distance(path[i].position, path[i - 1].position);
        }

        Transform trans = transform;

        // timestep is the fraction of the path covered per second, so a whole trip lasts length /
        // speed seconds; easing only shifts speed within that time.
        float time2 = length / speed;
        float pos = 0f;
        float timestep = 1f / time2;

        Transform parent = trans.parent;

        Vector3[] prePath = iTween.PreparePath(path);

        // Spline points are stored in parent space and converted back every frame, so the route
        // follows the parent if it moves.
        for (int j = prePath.Length - 1; j >= 0; j--)
            prePath[j] = parent.InverseTransformPoint(prePath[j]);

        int numSections = path.Length;
        time = 0;

        while (true)
        {
            Vector3 prev = trans.position;
            float posEased = PathEasing(0f, 1f, pos);
            Vector3 pnt = parent.TransformPoint(iTween.Interp(prePath, posEased));
            // With 4 nodes and posEased 0.6, 0.6 × 4 = 2.4 gives target 2 and u 0.4; at posEased
            // 1, target is capped at 3.
            int target = Mathf.Min(Mathf.FloorToInt(posEased * numSections), numSections - 1);
            float u = posEased * numSections - target;

            trans.position = pnt;

            Quaternion rot = Interp(path[target], path.GetClamped(target + 1), u);

            OnMove(trans, prev, pnt, rot);

            for (int c = Reactors.Length - 1; c >= 0; c--)
            {
                Reactors[c].OnMove(trans.parent, prev, pnt, rot);
            }

            // The check comes after moving, so the last frame places the vehicle exactly at the
            // spline end before the loop exits.
            if (pos >= 1f)
                break;

            pos = Mathf.Min(1f, pos + Time.deltaTime * timestep);
            yield return null;
        }

        for (int i = Reactors.Length - 1; i >= 0; i--)
        {
            Reactors[i].PathDone(path);
        }

        PathDone(trans, trans.position, iTween.Interp(prePath, 1f), path.GetClamped(numSections).rotation);

        PathDone();
    }

    /// <summary>
    /// The base version ignores the node rotation and turns toward the direction of travel, closing
    /// 3 × deltaTime of the gap each frame.
    /// </summary>
    protected virtual void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
    {
        if (!FixedRotation)
            _trans.rotation = Quaternion.LerpUnclamped(_trans.rotation, Quaternion.LookRotation(_positionCurrent - _positionPrevious, Vector3.up), 3f * Time.deltaTime);
    }

    private Quaternion Interp(Transform _a, Transform _b, float _amount)
    {
        // Clamped so the unclamped slerp cannot overshoot past either node.
        _amount = Mathf.Clamp01(_amount);
        return Quaternion.SlerpUnclamped(_a.rotation, _b.rotation, Easing.linear(0, 1, _amount));
    }

    protected virtual void PathBegin()
    {
        available = false;
        // The collider stays off for the whole trip and is re-enabled only when the vehicle
        // finishes available.
        collider.enabled = false;
    }

    /// <summary>
    /// Hook that subclasses can override to wait before the vehicle starts along the path.
    /// </summary>
    protected virtual IEnumerator StartPathPrepareRoutine()
    {
        yield break;
    }

    protected virtual void PathDone(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
    {

    }

    protected virtual void PathDone()
    {
        // After an outbound Send trip this is false, so the forward path starts next; after that
        // trip it is true and the return callbacks run.
        available = !IsGoingBack;
        if (!available)
        {
            IsGoingBack = false;
            IsPathReversed = false;
            Set(path.nodes);
        }
        else
        {
            OnReturn();
            collider.enabled = true;
        }
    }

    /// <summary>
    /// Lerps in 1 ms steps of 0.001 × strength, with deltaTime capped at 1 second (1000 steps); at
    /// strength 5 and deltaTime 0.02, 20 steps of 0.5% leave about 90% of the gap.
    /// </summary>
    static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        deltaTime = 0.001f * strength;
        for (int i = 0; i < ms; ++i) from = Mathf.Lerp(from, to, deltaTime);
        return from;
    }

    /// <summary>
    /// Accumulated roll angle, kept between TiltRoutine runs.
    /// </summary>
    private float mAngle;

    public void ToggleTilt(bool active)
    {
        // Does nothing when the requested state already matches the running state.
        if (active == !tiltRoutineDone) return;

        if (active)
        {
            StartCoroutine("TiltRoutine");
        }
        else
        {
            StopCoroutine("TiltRoutine");
            tiltRoutineDone = true;
            tiltPivot.localRotation = Quaternion.identity;
        }
    }

    private IEnumerator TiltRoutine()
    {
        tiltRoutineDone = false;
        float yRotation = transform.localRotation.eulerAngles.y;
        while (true)
        {
            // Each frame's yaw change times tiltPower is added to the roll, which then springs
            // back toward 0, so turns make the vehicle lean and then level out.
            float y = Mathf.DeltaAngle(transform.localRotation.eulerAngles.y, yRotation);
            yRotation = transform.localRotation.eulerAngles.y;
            mAngle += y * tiltPower;
            mAngle = SpringLerp(mAngle, 0, 5, Time.deltaTime);
            tiltPivot.localRotation = Quaternion.Euler(0, 0, (mAngle));

            yield return null;
        }
    }

    protected void ToggleWiggle(bool active)
    {
        if (!wiggleTweener)
        {
            wiggleTweener = gameObject.AddComponent<FloatLinearTweener>();
            // The update callback maps the tweener value through both curves, scaled by
            // wigglePower, onto the wiggle pivot.
            wiggleTweener.Set(0f, 0f, 1f, 0.5f, 0.5f, delegate (float value)
            {
                wigglePivot.localPosition = originalWigglePosition + new Vector3(0, wigglePositionCurve.Evaluate(value) * wigglePower, 0);
                wigglePivot.localRotation = Quaternion.Euler(0, 0, wiggleRotationCurve.Evaluate(value) * wigglePower);
            }, null);
        }

        if (active)
        {
            wiggleTweener.to = 1f;

            // Reverses direction each time the tween finishes, so the wiggle loops until it is
            // switched off.
            wiggleTweener.onFinished = delegate (bool direction)
            {
                if (direction)
                {
                    wiggleTweener.PlayReverse();
                }
                else
                {
                    wiggleTweener.PlayForward();
                }

            };

            wiggleTweener.PlayForward();
        }
        else
        {
            // Clearing the finish handler leaves a single forward play toward 0.5 with no looping.
            wiggleTweener.to = 0.5f;

            wiggleTweener.onFinished = null;

            wiggleTweener.PlayForward();
        }
    }
    #endregion
}
