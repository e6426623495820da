/*
 * A pen entity that holds animals of one configured type. Init reads the unit type and the min and
 * max counts from filter values and takes the footprint from the map object. Start creates animals
 * until MinUnits exist. UnitAdd moves an animal in from any previous yard, places it at a free
 * spot and subscribes to its job queue, so feeding and production raise OnFed and OnProduce and
 * drive the yard animator. Membership is saved as a list of unit IDs under "un" and restored after
 * load.
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

[EntityFriendKeepBehaviour]
[RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter))]
public class EntityYard : EntityBase
{
	[System.NonSerialized]
	public EntityData UnitType;
	
	[System.NonSerialized]
	public Vector2 YardSize;
	
	[System.NonSerialized]
	public int MinUnits, MaxUnits;
	
	[System.NonSerialized]
	public List<EntityAnimal> Units = new List<EntityAnimal>();

	protected ComponentMapObjectData Map = null;

	private Animator animator;
	
	protected override void Init()
    {
        base.Init();
		
		UnitType = FilterValues.GetValue<EntityData>(EntityData, "animal", null);

	    if (UnitType == null)
	    {
	        Debug.LogError("EntityYard lacks FilterValues with 'animal' param");
	    }
		// Missing values default to 0. A MaxUnits of 0 makes UnitAdd reject every animal,
		// including those created in Start.
		MinUnits = FilterValues.GetValue(EntityData, "min", 0);
		MaxUnits = FilterValues.GetValue(EntityData, "max", 0);

		Map = GetData<ComponentMapObjectData>();
		YardSize = new Vector2(Map.MapSize.x, Map.MapSize.z);
    }
	
	public override void Start() {
		base.Start();
		
		// Animals already in Units count toward MinUnits, so only the shortfall is created.
		for(int i = Units.Count; i < MinUnits; i++)
		{
			var unit = (EntityAnimal)Create(UnitType, ViewObjectPosition, null, Controller);
			unit.ViewObjectCreate();
			
			UnitAdd(unit, true);
		}
	}
	
	public static event System.Action<EntityAnimal> OnAnimalAdded;
	public event System.Action<EntityAnimal> OnFed;
	public event System.Action<EntityAnimal, EntityJob> OnProduce;
	
	public bool UnitExist(EntityAnimal _unit)
	{
		return Units.Contains(_unit);
	}
	
	/// <summary>
	/// Null, duplicate, or over-capacity adds are ignored.
	/// </summary>
	public virtual void UnitAdd(EntityAnimal _unit, bool _asNewUnit = true)
	{
		if(_unit == null || UnitExist(_unit) || Units.Count >= MaxUnits)
			return;
		
		// Leaving the previous yard first detaches that yard's DidFed and DidProduce handlers from
		// the animal's queue.
		if(_unit.Yard != null)
			_unit.Yard.UnitRemove(_unit);
		
		Units.Add(_unit);
		_unit.Parent = this;
		_unit.Yard = this;
		
		_unit.ViewObjectWorldPosition = GetYardPosition(_unit);
		
		var jobs = _unit.GetData<ComponentJobQueueData>();
		jobs.OnProduceBegin += DidFed;
		jobs.OnProduceFinish += DidProduce;
		
		var anim = GetData<ComponentAnimatorData>();
		if(anim != null)
		{
			// Any enqueued job switches the yard to "act1". A finished job switches it to "off"
			// only when no animal in the yard still has a job.
			jobs.OnProduceEnqueue += delegate {
				anim.SwitchToState("act1");
			};
			jobs.OnProduceFinish += delegate
			{
				if(Units.Find(x => x.GetData<ComponentJobQueueData>().GotJob()) == null)
					anim.SwitchToState("off");
			};
		}
		
		OnAnimalAdded.Execute(_unit);
	}
	
	public virtual void UnitRemove(EntityAnimal _unit)
	{
		var jobs = _unit.GetData<ComponentJobQueueData>();
		jobs.OnProduceBegin -= DidFed;
		jobs.OnProduceFinish -= DidProduce;
		
		Units.Remove(_unit);
	}
	
	private void DidFed(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		var anim = GetData<ComponentAnimatorData>();
		if(anim != null)
			anim.SwitchToState("act1");
		
		OnFed.Execute((EntityAnimal)_componentJobQueueData.Entity);
	}
	
	private void DidProduce(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		OnProduce.Execute((EntityAnimal)_componentJobQueueData.Entity, _entityJob);
	}
	
	public UnitPath GetPath()
	{
		if(ViewObject == null)
			return null;
		
		var pathProvider = ViewObject.GetComponentInChildren<UnitPathMono>();
		return pathProvider != null ? pathProvider.Path : null;
	}

	/// <summary>
	/// Without a path, it returns a random offset around the yard origin based on YardSize. With a
	/// path, it makes up to 5 attempts to find a random node point with no other animal within a
	/// squared distance of 0.8. If all 5 fail, the last point is used. _except keeps an animal from
	/// blocking itself.
	/// </summary>
	public Vector3 GetYardPosition(EntityAnimal _except = null)
	{
		var path = GetPath();
		
		if(path == null)
		{
			return ViewObjectWorldPosition + YardSize.RandomXZ(-.4f,.4f);
		}
		
		int tries = 0;
		var newPoint = Vector3.zero;
		while(tries++ < 5)
		{
			var node = path.GetRandom();
			newPoint = node.GetRandomPoint();
			
			bool beak = false;
			foreach(var unit in Units)
			{
				if(_except == unit) continue;
				
				if((unit.ViewObjectWorldPosition - newPoint).sqrMagnitude < .8f)
				{
					beak = true;
					break;
				}
			}
			
			if(!beak)
				break;
		}

		return newPoint;
	}
	
	protected override void OnViewEnable()
	{
		base.OnViewEnable();

		// All views are created before any repositioning, so every animal's position exists when
		// the free-spot checks run.
		foreach (var animal in Units)
		{
			animal.ViewObjectCreate();
		}
			
		foreach(var unit in Units)
			unit.ViewObjectWorldPosition = GetYardPosition(unit);
		
		ViewObject.ChildNode.gameObject.AddComponent<SortingGroupSorter>();
	}
	
	public override JsonObject Serialize()
	{
		var json = base.Serialize();

		// Only animals whose Yard is still this one are written.
		var units = new JsonArray(Units.Count);
		foreach(var unit in Units)
			if(unit.Yard == this)
				units.Add(unit.ID);

		json["un"] = units;
		return json;
	}
	
	public override void AfterDeserialize(JsonObject _data)
	{
		base.AfterDeserialize(_data);
		
		var units = JSONHelper.Get<JsonArray>(_data, "un", null);
		// IDs are cast to ushort. Unknown IDs or non-animal entities become null, which UnitAdd
		// ignores; _asNewUnit is false here.
		if(units != null)
			foreach(var id in units)
				UnitAdd(Controller.GetEntityByID(id.Cast<ushort>()) as EntityAnimal, false);
	}
}
