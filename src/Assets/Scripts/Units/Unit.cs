/*
 * Three MonoBehaviours for units in the game world. TownUnit moves either through Unit's own
 * movement or through its required NavAgent, relaying the agent's move and stop callbacks into
 * Unit's onMove and onStop events and stepping the transform towards each reported position;
 * enabled instances share a static list used for local avoidance. YardUnit starts automatic
 * walking from a target's path or collider area and reacts to taps. DynamicTarget registers
 * enabled objects in static lists keyed by name so other code can look them up.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;

[RequireComponent(typeof(NavAgent))]
public class TownUnit : Unit
{
    /// <summary>
    /// Shared by every TownUnit; OnEnable and OnDisable add and remove by IncludeInAvoidanceList,
    /// so keep that flag unchanged while the unit is enabled or the add and remove will not match.
    /// </summary>
    private static readonly List<Unit> Units = new List<Unit>();
    
    private NavAgent navAgent;

    public bool MoveAroundWithNavigator = false;
	[SerializeField] private float speed = 1;
	public float Speed { get { return speed; } set { speed = value; } }

	public bool IncludeInAvoidanceList = true;
	public event Action OnEnabled;

	protected override void Awake()
	{
		base.Awake();

		if (appearance == null && appearancePrefab != null) SetupAppearance();

		// These handlers keep IsMoving in step with the stop and move events and forward both
		// events to the appearance.
		OnStop += (Unit _e) =>
		       	{
					if(appearance != null) appearance.OnStop();
                    IsMoving = false;
              };

		OnMove += (Unit _e, Vector3 position) =>
		       	{
					IsMoving = true;
					if (appearance != null) appearance.OnMove(position, 1);

					if(View != null) DoLocalAvoidance();
				};

        navAgent = GetComponent<NavAgent>();
        navAgent.onStop = ()=> onStop.Execute(this);
        // Each position the agent reports is reached at most speed units per second; for example,
        // speed 1 at a 0.02 s frame moves 0.02 units.
        navAgent.onMove += (Vector3 _pos) =>
		       	{
                    onMove.Execute(this, _pos);
                    MoveVector = _pos - transform.position;
                    transform.position = Vector3.MoveTowards(transform.position, _pos, Time.deltaTime * speed);

				};
    }


    #region Movement

    /// <summary> Moves the target by NavAgent towards a specific point.
    /// <para>Will generate a shortest 3-point path</para>
    /// <para> Uses NavAgent if MoveAroundWithNavigator is true, otherwise moves by just transform.position offset </para>
    ///</summary>
    public override bool Move(Vector3 _point)
    {
        // Without the navigator, movement is left entirely to the base Unit.
        if (!MoveAroundWithNavigator) return base.Move(_point);
        // Current walking and the agent are stopped before the new target is set, so old and new
        // movement do not overlap.
        StopWalking();
        IsMoving = true;
        return navAgent.MoveToPoint(_point);
    }

    /// <summary> Moves the target by NavAgent towards a relative point.
    /// <para>Will generate a shortest 3-point path</para>
    /// <para> Uses NavAgent if MoveAroundWithNavigator is true, otherwise moves by just transform.position offset </para>
    ///</summary>
    public override bool Move(params Vector3[] _point)
    {
        if (!MoveAroundWithNavigator) return base.Move(_point);
        StopWalking();
        IsMoving = true;
        return navAgent.MoveToPoint(_point);
    }

    /// <summary> Stops by Refreshing NavAgent target position to currentPosition.
    ///</summary>
    public void Stop()
    {
        StopWalking();
        // When the agent is not moving, onStop is raised here directly, and only if the unit still
        // counts as moving.
        if (navAgent.IsMoving()) navAgent.Stop();
        else if(IsMoving) onStop.Execute(this);
    }

    public override void StopWalking()
    {
        navAgent.Stop(); base.StopWalking();
    }

    #endregion

    #region Unity Stuff

    void OnEnable()
    {
        if (IncludeInAvoidanceList) Units.Add(this);
	    if (OnEnabled != null) OnEnabled();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (IncludeInAvoidanceList) Units.Remove(this);
    }

    #endregion

    #region Virtual (for local avoidance purposes)

    protected override List<Unit> GetOthers()   { return Units; }
    protected override float GetSpeed()         { return speed; }
    protected override float GetHalfSize()      { return 1f; }

    #endregion


	#region Automatic Walk

	/// <summary> Moves unit in the Path by NavAgent and Smoothly rotates its transform.
	/// <para>Uses NavAgent if MoveAroundWithNavigator is true, otherwise moves by just transform.position offset </para>
	///</summary>
	public override void Move(BezierPath _path)
	{
		// MoveAroundWithNavigator is saved and restored, so anything base.Move changes in that
		// flag does not last.
		bool movNav = MoveAroundWithNavigator;
		base.Move(_path);
		MoveAroundWithNavigator = movNav;
	}

	public override void MoveAround(UnitPath _pathData, UnitPathPosition _firstPoint = null)
	{
		IsMoving = true;
        // With no path or an empty path, the unit only walks to the first point, if one is given.
        if (_pathData == null || _pathData.IsEmtpy()) { if (_firstPoint != null) Move(_firstPoint.GetRandomPoint()); return; }
		// The agent is sent to the starting point before base path-following begins.
		navAgent.MoveToPoint(_firstPoint != null ? _firstPoint.GetRandomPoint() : _pathData.GetFirst().GetRandomPoint());
		base.MoveAround(_pathData, _firstPoint);
	}

	protected override void MoveStep (Transform _trans, Vector3 _destination, float _speed)
	{
        // The manual step is skipped while the agent is moving, so the transform is not driven by
        // both at once.
        if(!navAgent.IsMoving()) base.MoveStep(_trans, _destination, _speed);
    }

	protected override void MoveStart (Vector3 _destination)
	{
		if(MoveAroundWithNavigator) navAgent.MoveToPoint(_destination);
		// For parented units the destination is reported with the parent's position added.
		if(Trans.parent != null) onMove.Execute(this, Trans.parent.position + _destination);
		else                     onMove.Execute(this, _destination);
	}

	protected override void MoveStop ()
	{
		base.MoveStop();
        if(navAgent.IsMoving()) navAgent.Stop();
	}

	#endregion

}



public class YardUnit : Unit, IClickable
{
	public GameObject AutomaticWalkTarget;
	
	protected Collider collider;
	private MapObject view;

	protected List<Mimenia.SDK.Entities.EntityBase> list;

	[SerializeField]
	protected float speed = 1;

	protected override void Awake()
	{
		base.Awake();

		collider = GetComponent<Collider>();

        if (appearance == null && appearancePrefab != null) SetupAppearance();
    }

	/// <summary>
	/// A UnitPathMono on the target is preferred; otherwise the walk area comes from the target's
	/// MapObject collider or its own BoxCollider, and with neither there is no walking.
	/// </summary>
	private void Start()
	{
		view = GetComponentInParent<MapObject>();
		
		if(AutomaticWalkTarget)
		{
			UnitPathMono _path = AutomaticWalkTarget.GetComponent<UnitPathMono>();
			if(_path != null)
			{
				MoveAround(_path.Path);
			}
			else
			{
				BoxCollider col;
				MapObject targetView = AutomaticWalkTarget.GetComponent<MapObject>();
				if(targetView == null)
				{
					col = AutomaticWalkTarget.GetComponent<BoxCollider>();
					if(col == null) return;
				}
				else col = targetView.Collider;
					
				MoveAroundGlobal(col.GetPoint(), col.size.xz());
			}
		}
	}

	public void OnTap()
	{
        // The unit pauses and plays a short squash-and-stretch on its scaling node before
        // forwarding the tap to its MapObject.
        Pause(2);
        appearance.OnPause();
		TweenScaleMulti.Begin(appearance.ScalingNode.gameObject, 0.3f, Vector3.one, Vector3.one, new Vector3(1.1f, 0.8f, 1.1f), new Vector3(0.95f, 1.1f, 0.95f), Vector3.one);

		if(view != null)
			view.OnTap();

		
	}

	#region Migration
	public void Set(Vector3 yardCenter, float yardWidth, float yardHeight)
	{
		
	}
	#endregion
    #region Virtual (for local avoidance purposes)

    /// <summary>
    /// The entity's "size" value, default 0.5, is halved; for example, size 2 gives 1.
    /// </summary>
    protected override float GetHalfSize()
    {
        float size = 0.5f;
        if(View != null) size = View.Entity.EntityData.GetValue("size", size);
        return size * 0.5f;
    }

    protected override float GetSpeed()
    {
        float speed = 0.5f;
        // The speed comes from the entity's "speed" value with a default of 0.5.
        if (View != null) speed = View.Entity.EntityData.GetValue("speed", speed);
        return speed;
    }

    protected override List<Unit> GetOthers()
    {
		if (View == null) return new List<Unit>();
		// Builds a new list on each call from the yard's animals; the cast throws if the entity is
		// not an EntityAnimal.
		var yard = ((EntityAnimal)View.Entity).Yard;
		var li = new List<Unit>(yard.Units.Count);
		foreach (var animal in yard.Units)
			li.Add(animal.unit);
		return li; 
    }

    #endregion
}

public class DynamicTarget : MonoBehaviour
{
    public StringHashed Name = "testTarget";
    public static event Action<DynamicTarget> OnEnabled, OnDisabled;
    public event Action<DynamicTarget> OnThisEnabled, OnThisDisabled;

    void OnEnable()
    {
        // Each enabled target is registered under its Name and in Existing, and disabling removes
        // it from both.
        var strings = Links.GetOrNew(Name);
        strings.Add(this);
        Existing.Add(this);

        OnEnabled.Execute(this);
        OnThisEnabled.Execute(this);
    }

    void OnDisable()
    {
        var strings = Links.GetOrNew(Name);
        strings.Remove(this);
        Existing.Remove(this);

        OnDisabled.Execute(this);
        OnThisDisabled.Execute(this);
    }

    /// <summary>
    /// Holds every currently enabled target in the order they were enabled.
    /// </summary>
    public static List<DynamicTarget> Existing = new List<DynamicTarget>();
	[JetBrains.Annotations.CanBeNull]
    public static List<DynamicTarget> Find(string _name)
    {
        List<DynamicTarget> _objs;
        // Returns the stored list itself rather than a copy, so later enables and disables show up
        // in it; returns null when Links has no entry for the name.
        if (Links.TryGetValue(_name, out _objs))
            return _objs;
        return null;
    }

	private static Dictionary<string, List<DynamicTarget>> Links = new Dictionary<string, List<DynamicTarget>>(); 
}
