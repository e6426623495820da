using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionEntityGot : TutorialCondition
{
	public const string Name = "Conditions/EntityGot";

	/// <summary>Сущность, которая считается</summary>
	public EntityData Entity;

	/// <summary>Подсчитывать ли ещё не достроенные здания?</summary>
	[Tooltip("Включать ли ещё не достроенные здания в расчёт?")]
	public bool IncludeNotComplete = false;
	
	/// <summary>Кол-во, необходимое для выполнения условия. Если 0, то выполняется при отсутствии сущностей.</summary>
	[Tooltip("Необходимое минимальное количество сущностей данного вида для продолжения. Строящиеся не включены в расчёт")]
	public int Count = 1;

	/// <summary>
	/// If the target is already met, no events are subscribed at all.
	/// </summary>
	protected override void Begin()
	{
		if (Check())
		{
			return;
		}
		EntityBuilder.OnGlobalBuilt += OnBuilt;
		EntityYard.OnAnimalAdded += OnAdded;
		// Destruction matters only when waiting for zero entities; positive counts only watch for
		// new ones.
		if (Count == 0)
		{
			EntityBase.OnEntityDestroy += Check;
		}
	}

	private bool Check()
	{
		var entities = Player.Current.Entities.GetEntities(Entity);

		//Объявляем тут, чтобы каждый раз не создавать.
		int i;
		int cnt = 0;

		var count = entities.Count;
		// Entities still under construction are EntityBuilder instances and are skipped unless
		// IncludeNotComplete is set.
		for (i = count - 1; i >= 0; i--)
		{
			if (IncludeNotComplete || !(entities[i] is EntityBuilder))
			{
				cnt++;
			}
		}

		// Count 0 means none may exist; otherwise at least Count. E.g. Count 3 with 4 finished
		// passes.
		if (Count > 0 ? cnt >= Count : cnt == Count)
		{
			Complete();
			return true;
		}
		return false;
	}

	protected override void End()
	{
		EntityBuilder.OnGlobalBuilt -= OnBuilt;
		EntityYard.OnAnimalAdded -= OnAdded;
		EntityBase.OnEntityDestroy -= Check;
	}

	//Пусть вызывает аниму, если был добавлен наш Entity.
	private void OnAdded(EntityAnimal entityAnimal)
	{
		//Вызывем Check, если добавленная аниме - та, которая нам нужна.
		if (entityAnimal.EntityData == Entity)
		{
			Check();
		}
	}

	//Вызывает Check, если было построено здание нашего Entity.
	private void OnBuilt(EntityBase _entityBase, bool _isBuilt)
	{
		if (_isBuilt && _entityBase.EntityData == Entity)
		{
			Check();
		}
	}

	private void Check(EntityBase _entityBase, bool _b)
	{
		if (_entityBase.EntityData == Entity)
		{
			Check();
		}
	}
}
