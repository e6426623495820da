/*
 * A car citizen that moves only while it has a Driver and is in the MOVE state. Setting Driver
 * starts a trip to a random entity matching TargetMatch, aimed at the road point nearest that
 * entity. Clearing Driver stops the car. When the car stops, OnStop turns it, puts the driver's
 * view back on the map beside it and clears Driver. Targets the unit can't route to are kept in
 * failedTargets and skipped until a move succeeds. The car's facing survives view rebuilds and
 * saves as "r", and its map object type follows its state.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using Mimenia.SDK.Tools;

[EntityFriendKeepBehaviour]
public class EntityCadillac : EntityCitizen
{
	private ComponentMapObjectData map;
	private bool IsReversed;
	/// <summary>
	/// Holds targets whose Move call failed in the current search. Each retry therefore has one
	/// fewer candidate, so the search ends either in a successful move or with no target. The set
	/// is cleared in both cases.
	/// </summary>
	private readonly HashSet<EntityBase> failedTargets = new HashSet<EntityBase>();

	private EntityCitizen driver;
	public EntityCitizen Driver
	{
		get { return driver; }
		set
		{
			// Assigning the same driver again does nothing, so a trip is not restarted.
			if(driver == value) return;
			driver = value;
			if(value != null)
			{
				StartMoving();
			}
			else
			{
				MoveStop();
			}
		}
	}

	protected override bool CanTakeQuest()
	{
		return false;
	}

	protected override void StartMoving(EntityBase _target = null)
	{
		// Without a unit, a driver or the MOVE state, no target is chosen and nothing moves.
		if(unit == null || Driver == null || CurrentEntityState != EntityState.MOVE) return;

		if(_target == null)
		{
			var targets = Player.Entities.GetEntities(TargetMatch);
			// Drops the current target, or targetPrevious when target is null, so the car doesn't
			// pick the same destination twice in a row.
			targets.Remove(target != null ? target : targetPrevious);
			targets.RemoveAll(e => failedTargets.Contains(e));
			Target = targets.GetRandom();
		}
		else
		{
			Target = _target;
		}

		ApplyOnStop();

		if(Target != null)
		{
			var data = Target.GetData<ComponentMapObjectData>();
			var settings = data.Settings;
			// If no pathfinding graph is active, the method returns after Target is set and the
			// car stays where it is.
			if(AstarPath.active == null || AstarPath.active.astarData == null) return;
			var grid = AstarPath.active.astarData.gridGraph;
			// The destination is the road point nearest the grid node under the target, not the
			// target's own position.
			var target = TheRoad.GetNearestRoadPoint(grid.GetNearest(Target.ViewObjectPosition).node);
			bool success;
			if(settings == null || !settings.SpecifyEntrance)
			{
				success = unit.Move(target);
			}
			else
			{
				// With an entrance set, the road point is moved 1.5 units toward the target's
				// pre-entrance point. For example, a road point at (0,0,0) and an entrance offset
				// ending at (3,0,4) give the direction (0.6,0,0.8) and a destination of
				// (0.9,0,1.2).
				var vector = (Target.ViewObjectPosition + settings.PreEntrancePosition - target).normalized;
				target = target + vector * 1.5f;
				success = unit.Move(target);
			}

			if(!success)
			{
				failedTargets.Add(Target);
				// Retries with a new random pick; the failed target is now left out.
				StartMoving();
				return;
			}
			failedTargets.Clear();
		}
		else
		{
			failedTargets.Clear();
			// No reachable candidate is left, so this is handled as an arrival and the driver gets
			// out.
			OnStop(unit);
		}
	}

	public override void PlayHello(string _animName)
	{}

	protected override void OnStop(Unit _unit)
	{
		// Does nothing while the unit is still moving, so only a real stop ends the trip.
		if(unit == null || unit.appearance == null || unit.IsMoving) return;
		if(Target != null)
		{
			unit.appearance.TurnToward(Target.ViewObjectPosition);
			// The toggled Reverted value later decides which side the driver is placed on and is
			// the value saved as "r".
			unit.appearance.Reverted = !unit.appearance.Reverted;
		}

		Target = null;
		if(Driver != null)
		{
			// Driver is cleared first, which runs MoveStop through the setter. The kept reference
			// then gets a view one unit away from the car: along +x when Reverted, otherwise along
			// +z.
			var _driver = Driver;
			Driver = null;
			_driver.ViewObjectCreate(ViewObjectPosition + (unit.appearance.Reverted ? new Vector3(1, 0, 0) : new Vector3(0, 0, 1)));
		}
	}

	protected override void Init()
	{
		base.Init();

		map = this.GetData<ComponentMapObjectData>();
		map.IsDraggable = false;
		this.CurrentEntityState = EntityState.MOVE;
		IsTemporary = false;
	}

	protected override EntityState OnStateChanged(EntityState _newState)
	{
		var oldType = map.ObjectType;
		// A moving car is a FreeWalker map object and any other state makes it Normal. The map is
		// re-applied only when this type actually changes and a view exists.
		map.ObjectType = _newState == EntityState.MOVE ? MapObject.Type.FreeWalker : MapObject.Type.Normal;

		if(oldType != map.ObjectType && ViewObject != null)
		{
			map.mapObject.ApplyToMap(true);
		}

		if(unit != null)
		{
			// The unit component is enabled only in MOVE.
			unit.enabled = _newState == EntityState.MOVE;

			switch (_newState)
			{
				case EntityState.BROKEN:
					unit.appearance.TriggerState("broken_" + (_newState == CurrentEntityState ? "2" : "1"));
					break;
				case EntityState.UPGRADE:
					unit.appearance.TriggerState("repair");
					break;
				case EntityState.IDLE:
					unit.appearance.TriggerState("ready");
					break;
			}
		}

		return _newState;
	}

	protected override void OnViewEnable()
	{
		unit.appearance.Reverted = IsReversed;
		base.OnViewEnable();
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();
		if(unit != null)
		{
			// The facing is saved before unit is dropped, so the next view and the next save keep
			// it.
			IsReversed = unit.appearance.Reverted;
		}
		unit = null;
	}

	public override JsonObject Serialize()
	{
		var result = base.Serialize();
		if(unit != null)
		{
			IsReversed = unit.appearance.Reverted;
		}

		// Written as 1 or 0; Deserialize reads any non-zero value as reversed.
		result["r"] = IsReversed ? 1 : 0;

		return result;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		IsReversed = JSONHelper.Get(_data, "r", 0) != 0;

		// A car loaded without a state goes back into MOVE.
		if (CurrentEntityState == EntityState.NONE)
		{
			CurrentEntityState = EntityState.MOVE;
		}

		if (CurrentEntityState == EntityState.MOVE && CarSpawner.Instance != null && !Player.Quests.IsFestivalActive())
		{
			// On load, a moving car is placed at the spawner's InPoint, except while a festival is
			// active.
			ViewObjectPosition = CarSpawner.Instance.InPoint;
		}
	}
}
