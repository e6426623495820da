/*
 * Picks entities on the map as tutorial targets by ID, by database entry or by category, then
 * orders them. Begin fills Owner.Targets, makes sure each target has a view and colliders, and
 * completes; with AutoUpdate it registers the action in Listeners under its Root. A static
 * constructor hooks entity creation and destruction once for the whole type. Each such event
 * gathers and sorts targets again for every registered action until its Root stops.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public partial class TutorialActionSetTarget : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Targets/EntitySelect";
	public const string Description = "Выбирает сущность/сущности на карте по определённому условию. Найденные сущности используются в других функциях.";

	public enum SortType : byte
	{
		ByEntity,
		ByID,
		ByCategory
	}

	/// <summary>
	/// Each value is read according to Type, as an entity ID, a database index or a category
	/// number.
	/// </summary>
	public ushort[] Data = new ushort[ 1 ];

	public SortType Type;
	public OrderType Order;

	[Tooltip( "Автоматически обновлять список целей при изменении их числа на карте" )]
	public bool AutoUpdate;

	/// <summary>
	/// GetTargets reads this static copy, not the instance field, so Begin sets it just before the
	/// call.
	/// </summary>
	private static bool clearList;
	public bool ClearList = true;

	/// <summary>
	/// Keyed by stage controller, so each Root has at most one auto-updating action.
	/// </summary>
	private static readonly Dictionary<ITutorialStageController, TutorialActionSetTarget> Listeners = new Dictionary<ITutorialStageController, TutorialActionSetTarget>( 32 );

	static TutorialActionSetTarget()
	{
		EntityBase.OnEntityCreate += OnCreate;
		EntityBase.OnEntityDestroy += OnDestroy;
	}

	protected override string Autoname()
	{
		if( Data.Length == 0 )
			return base.Autoname();

		switch( Type )
		{
			case SortType.ByID:
				return base.Autoname() + ": " + Data[ 0 ];
			case SortType.ByEntity:
				// The label uses only the first Data value.
				return base.Autoname() + ": " + EntityDatabase.instance[ Data[ 0 ] ];
			case SortType.ByCategory:
				return base.Autoname() + ": " + (EntityCategory)Data[ 0 ];
		}
		return base.Autoname();
	}

	protected override void Begin()
	{
		clearList = ClearList;

		GetTargets( Owner.Targets, Type, Order, Data );
		foreach( EntityBase e in Owner.Targets )
		{
			e.ViewObjectCreate();

			if( e.ViewObject == null )
				continue;

			// Once a view exists, map objects also have their colliders requested.
			ComponentMapObjectData dataMapObject = e.GetData<ComponentMapObjectData>();
			if( dataMapObject != null )
				dataMapObject.mapObject.RequestColliders();
		}

		GameCamera.UpdateRestrictions();

		Complete();

		if( AutoUpdate == false )
		{
			// Without AutoUpdate, any listener registered earlier for this Root is dropped.
			Root.OnStopEvent -= OnStop;
			Listeners.Remove( Root );
		}
		else
		{
			Root.OnStopEvent += OnStop;
			Listeners.Replace( Root, this );
		}
	}

	private static void OnDestroy( EntityBase _entityBase, bool _b )
	{
		UpdateTargets();
	}

	private static void OnCreate( EntityBase _entityBase )
	{
		UpdateTargets();
	}

	private static void OnStop( ITutorialStageController _tutorialStageController )
	{
		Listeners.Remove( _tutorialStageController );
		_tutorialStageController.OnStopEvent -= OnStop;
	}

	private static void UpdateTargets()
	{
		foreach( TutorialActionSetTarget instance in Listeners.Values )
		{
			// A fresh list is filled, so the static clear flag has no effect here.
			List<EntityBase> found = new List<EntityBase>();
			GetTargets( found, instance.Type, instance.Data );

			List<EntityBase> targets = instance.Owner.Targets;
			// Without ClearList, new matches are merged into the current targets and ones already
			// present are skipped.
			if( instance.ClearList )
				targets.Clear();
			foreach( EntityBase e in found )
			{
				if( !targets.Contains( e ) )
					targets.Add( e );
			}
			SortTargets( targets, instance.Order );
		}
	}

	public static void GetTargets( List<EntityBase> _list, SortType Type, params ushort[] Data )
	{
		// Matches from each Data value are appended in turn, so an entity matched by two values
		// appears twice.
		if( clearList )
			_list.Clear();

		foreach( ushort data in Data )
		{
			switch( Type )
			{
				case SortType.ByID:
					EntityBase e = Mimenia.SDK.Player.Active.Entities.GetEntityByID( data );
					if( e != null )
						_list.Add( e );
					break;
				case SortType.ByEntity:
					List<EntityBase> entities = Mimenia.SDK.Player.Active.Entities.GetEntities( EntityDatabase.instance[ data ] );
					if( entities != null )
						_list.AddRange( entities );
					break;
				case SortType.ByCategory:
					List<EntityBase> entities2 = Mimenia.SDK.Player.Active.Entities.GetEntities( (EntityCategory)data );
					if( entities2 != null )
						_list.AddRange( entities2 );
					break;
			}
		}
	}

	public static void GetTargets( List<EntityBase> _list, SortType Type, OrderType _order, params ushort[] Data )
	{
		GetTargets( _list, Type, Data );
		// Ordering is applied only after all values have been gathered.
		SortTargets( _list, _order );
	}
}
