/*
 * Spawns either database entities or plain prefab copies at a fixed position, and can make them
 * the new tutorial targets. Entity spawning tops up the player's existing instances to Count.
 * GameObject spawning always adds Count new copies, which SpawnPool keeps per stage controller so
 * they can be destroyed when that controller stops.
 */
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSpawn : TutorialAction
{
	public const string Name = "Entities/Spawn";

	public enum Option
	{
		Entity,
		GameObject
	}

	public Option SpawnType;

	[DatabaseEntryFilter]
	public EntityData Entity;

	public GameObject Object;

	[Tooltip("Количество сущностей, которые должны быть на карте.")]
	public byte Count = 1;

	[VectorPositioner]
	public Vector3 Position;

	public bool SetTarget;

	[Tooltip("Обновить существующие сущности")]
	public bool UpdateExistingEntities = true;

	protected override string Autoname()
	{
		switch( SpawnType )
		{
			case Option.Entity:
				return string.Format("Spawn Entity: {0}", (Entity != null ) ? Entity.name : "null" );
			case Option.GameObject:
				return string.Format("Spawn Object: {0}", (Object != null ) ? Object.name : "null" );
		}
		return base.Autoname();
	}

	protected override void Begin()
	{
		Vector3 pos = Position;
		if( SetTarget )
		{
			Owner.Targets.Clear();
			Owner.UITargets.Clear();
		}

		switch( SpawnType )
		{
			case Option.Entity:
				List<Mimenia.SDK.Entities.EntityBase> instances = Mimenia.SDK.Player.Current.Entities.GetEntities( Entity );
				// Creates only the shortfall: with Count 3 and one existing instance, i runs 2
				// then 1 and two are made; with Count at or below the existing number, none are
				// made.
				for( int i = Count - 1; i >= instances.Count; i-- )
				{
					Mimenia.SDK.Entities.EntityBase e = Mimenia.SDK.Entities.EntityBase.Create( Entity, pos );
					if( SetTarget )
						Owner.Targets.Add( e );
					e.ViewObjectCreate();
				}

				// Existing instances get a view and are moved to Position, and join the targets
				// when SetTarget is on.
				if( UpdateExistingEntities )
				{
					foreach( var instance in instances )
					{
						instance.ViewObjectCreate();
						instance.ViewObjectWorldPosition = pos;
						if( SetTarget )
							Owner.Targets.Add( instance );
					}
				}
				break;
			case Option.GameObject:
				// Removing before adding keeps a single subscription even when several spawn
				// actions share a Root.
				Root.OnStopEvent -= RootOnStop;
				Root.OnStopEvent += RootOnStop;

				List<GameObject> poolInstances = SpawnPool.GetOrNew( Root );
				// Unlike the entity case, objects that already exist are not counted.
				for( int i = Count - 1; i >= 0; i-- )
				{
					GameObject obj = Instantiate( Object );
					obj.transform.position = pos;
					poolInstances.Add( obj );
					if( SetTarget )
						Owner.UITargets.Add( obj );
				}
				break;
		}

		if( SetTarget )
			GameCamera.UpdateRestrictions();

		Complete();
	}

	/// <summary>
	/// Static, so one subscription cleans up every object spawned for that controller.
	/// </summary>
	private static void RootOnStop( ITutorialStageController _tutorialStageController )
	{
		_tutorialStageController.OnStopEvent -= RootOnStop;

		List<GameObject> spawned = SpawnPool.GetOrDefault( _tutorialStageController );
		if( spawned == null )
			return;

		foreach( GameObject obj in spawned )
		{
			if( obj != null )
				Destroy( obj );
		}

		SpawnPool.Remove( _tutorialStageController );
	}

	private static readonly Dictionary<ITutorialStageController, List<GameObject>> SpawnPool = new Dictionary<ITutorialStageController, List<GameObject>>();
}
