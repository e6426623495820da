/*
 * Completes a tutorial step once the player owns at least Count repaired entities of the given
 * data; otherwise it waits on the static repair event and recounts after each matching repair.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionEntityRepaired : TutorialCondition
{
	public const string Name = "Conditions/EntityRepaired";

	/// <summary>Сущность, починка которой проверяется</summary>
	public EntityData Entity;

	/// <summary>Кол-во, необходимое для выполнения условия.</summary>
	[Tooltip("Необходимое минимальное количество сущностей данного вида для продолжения.")]
	public int Count = 1;

	protected override void Begin()
	{
		int val = Player.Current.Entities.GetEntities(Entity).FindAll(x=>x is EntityRepairable && (x as EntityRepairable).IsRepaired).Count;
		if (val >= Count)
			Complete();
		else
			EntityRepairable.OnEntityRepaired += OnRepaired;
	}

	protected override void End()
	{
		EntityRepairable.OnEntityRepaired -= OnRepaired;
	}

	private void OnRepaired(EntityBase _entity)
	{
		if (_entity.EntityData == Entity)
		{
			// Unsubscribing first keeps Begin from stacking a second handler when it recounts.
			End();
			Begin();
		}
	}
}
