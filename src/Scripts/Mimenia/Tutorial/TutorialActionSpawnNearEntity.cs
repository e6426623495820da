using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Создаёт сущность относительно другого объекта
/// </summary>
public class TutorialActionSpawnNearEntity : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Entities/SpawnNear";

	/// <summary>
	/// Если задано, целевой сущностью становится вновь созданная
	/// </summary>
	public bool SetTarget;

	/// <summary>
	/// Сущность, которая создается
	/// </summary>
	[Tooltip("Сущность, которая создается")]
	[DatabaseEntryFilter]
	public EntityData SpawnEntity;

	/// <summary>
	/// Сущность, относительно которой указывается положение
	/// </summary>
	[Tooltip("Сущность, относительно которой указывается положение")]
	[DatabaseEntryFilter]
	public EntityData PlaceEntity;

	/// <summary>
	/// Сдвиг от позиции целевой сущности
	/// </summary>
	[Tooltip("Сдвиг от позиции целевой сущности")]
	[VectorPositioner]
	public Vector3 Offset;

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
    {
		// A missing anchor entity is logged and the action completes without spawning anything.
		EntityBase entity = Player.Current.Entities.GetEntity(PlaceEntity);
		if (entity == null)
		{
			Debug.LogError("Entity not found");
			Complete();
			return;
		}

		Vector3 place;
		// Entities with a specified entrance use the pre-entrance point as the base, and Offset is
		// added after it. Example: (10,0,5) + (0,0,-2) + (1,0,0) = (11,0,3).
		if (entity.GetSettings<Mimenia.SDK.Entities.ComponentMapObjectSettings>().SpecifyEntrance)
		{
			place = entity.ViewObjectPosition + entity.GetSettings<Mimenia.SDK.Entities.ComponentMapObjectSettings>().PreEntrancePosition + Offset;
		}
		else
		{
			place = entity.ViewObjectPosition + Offset;
		}

		// Targets are cleared before the spawn, so the spawned entity becomes the only target.
		if (SetTarget)
		{
			Owner.Targets.Clear();
			Owner.UITargets.Clear();
		}

		EntityBase newEntity = Player.Current.Entities.GetEntity(SpawnEntity);

		// A new entity gets the position when it is created. An existing one is moved there
		// through ViewObjectCreate.
		if (newEntity == null)
		{
            newEntity = EntityBase.Create(SpawnEntity, place);

			if (SetTarget)
			{
				Owner.Targets.Add(newEntity);
			}

			newEntity.ViewObjectCreate();
		}
		else
		{
			newEntity.ViewObjectCreate(place);

			if (SetTarget)
			{
				Owner.Targets.Add(newEntity);
			}
		}

		// Camera restrictions are refreshed only when the target list was changed.
		if (SetTarget)
		{
			GameCamera.UpdateRestrictions();
		}

		Complete();
	}
}
