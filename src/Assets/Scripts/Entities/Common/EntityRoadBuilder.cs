/*
 * Places a draggable placeholder for a road-type entity and hands its drop point to the matching
 * road system. CreateDraggable finds the database entry with this behaviour whose name matches the
 * request and creates it under the camera's screen point, snapped to the nav grid. It then applies
 * the requested entity's pack, size and drag rules and starts a drag. Dropping calls BuildRoad,
 * which gives itself and its position to TheRoad or Path by entity name and then destroys itself;
 * cancelling destroys the placeholder. TakeMoney charges the pack price per tile.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Road;
using UnityEngine;
using Path = Mimenia.SDK.Road.Path;

[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentMapObject))]
public class EntityRoadBuilder : EntityBase {
	public int EntityID;

	/// <summary>
	/// Raised with the tile count after an immediate or a deferred payment.
	/// </summary>
	public static Action<int> OnBuyed;

	public EntityData Entity {
		get { return EntityDatabase.instance[EntityID]; }
		set { EntityID = value.id; }
	}

	public EntityBuildData Pack { get; private set; }

	public event Action OnPlaced;

	public static EntityRoadBuilder CreateDraggable(EntityData _entity) {
		List<DatabaseEntry> databaseEntries = EntityDatabase.instance.GetByBehaviour<EntityRoadBuilder>();

		if (databaseEntries == null || databaseEntries.Count == 0) {
			Debug.LogError("Can't find object with EntityRoadBuilder behaviour in the database!");
			return null;
		}

		DatabaseEntry entity = null;
		// If several entries match, the last one wins; with no match, entity stays null.
		foreach (DatabaseEntry d in databaseEntries) {
			if (d.name == _entity.name) {
				entity = d;
			}
		}
		EntityData entData = (EntityData) entity;

		Vector3 position = GameCamera.instance.ScreenPointToNavCoord();

		// Snapped to the nav grid using the rounded-up footprint, then lifted 2 units.
		position = Map.SnapToNavGrid(position, entData.GetSettings<ComponentMapObjectSettings>().Size.Ceil());
		position += Vector3.up*2;

		EntityRoadBuilder roadBuilder = (EntityRoadBuilder) Create(entData, position);
		roadBuilder.ApplyEntity(_entity);
		EntityView entityView = roadBuilder.ViewObjectCreate(_entity);

		MapObject entityMapObject = entityView.GetComponent<MapObject>();

		entityMapObject.StartDrag(roadBuilder.BuildRoad, () => roadBuilder.Destroy());

		roadBuilder.OnPlaced.Execute();

		return roadBuilder;
	}

	public void ApplyEntity(EntityData _entity) {
		Entity = _entity;
		Pack = _entity.GetPack(Player);

		ComponentMapObjectData mapData = GetData<ComponentMapObjectData>();
		ComponentMapObjectSettings settings = _entity.GetSettings<ComponentMapObjectSettings>();
		// Takes width and depth from the footprint and height from TentHeight.
		mapData.CustomMapSize = new Vector3(settings.Size.x, settings.TentHeight, settings.Size.z);

		ApplyLogic();
	}

	private void ApplyLogic() {
		ComponentMapObjectSettings settings = Entity.GetSettings<ComponentMapObjectSettings>();
		
		if (settings != null) {
			System.Func<MapObject, EntityData, Pathfinding.GraphNode, bool> logic = settings.GetDragLogic();
			
			if (logic != null) {
				// Node checks always use this builder's current Entity, not the data the caller
				// passes in.
				GetData<ComponentMapObjectData>().IsNodeAvailable = (_o, _data, _arg3) => { return logic(_o, Entity, _arg3); };
			}
		}
	}

	/// <summary>
	/// Cost is price times tileCount, e.g. 10 per tile for 4 tiles removes 40. If removal fails,
	/// the view is destroyed and Payment opens; acceptance calls payAccepted and OnBuyed, and the
	/// method returns false at once.
	/// </summary>
	public bool TakeMoney(int tileCount, Payment.EventHandler payAccepted, Payment.EventHandler payDenied) {
		if (!Player.Items.RemoveItem(Pack.itemType.id, Pack.price*tileCount, ViewGameObject, StatisticTag.BUILD)) {
			ViewObjectDestroy();
			Payment.Pay(
				new Item(Pack.itemType, Pack.price*tileCount),
				StatisticTag.BUILD,
				() => {
					payAccepted();
					OnBuyed.Execute(tileCount);
				},
				payDenied,
				ViewGameObject);

			return false;
		}

		OnBuyed.Execute(tileCount);
		return true;
	}

	public void BuildRoad() {
		// A negative EntityID is logged and the builder destroyed.
		if (EntityID < 0) {
			Debug.LogError("Can't start constuction. Entity is not assigned!");
			Destroy();
			return;
		}
		ViewObjectDestroy();

		// Names other than Highway and Path add no point, and the builder is still destroyed.
		switch (Entity.name) {
			case "Highway":
				TheRoad.Instance.RoadBuilder = this;
				TheRoad.Instance.AddPoint(ViewObjectPosition);
				break;
			case "Path":
				Path.Instance.RoadBuilder = this;
				Path.Instance.AddPoint(ViewObjectPosition);
				break;
			default:
				break;
		}

		Destroy();
	}
}
