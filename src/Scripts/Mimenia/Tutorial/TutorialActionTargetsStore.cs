using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Сохраняет (или подгружает) выбранные сущности в определённый слот памяти
/// </summary>
public class TutorialActionTargetsStore : Mimenia.SDK.Tutorial.TutorialAction
{
	/// <summary>
	/// Внутренние данные сохранения
	/// </summary>
	private class StoredData
	{
		/// <summary>
		/// Сущности
		/// </summary>
		public List<EntityBase> Entities = new List<EntityBase>();
		/// <summary>
		/// UI
		/// </summary>
		public List<GameObject> UI = new List<GameObject>();
	}


	/// <summary>
	/// Место хранения
	/// </summary>
	private static readonly Dictionary<ITutorialStageController, StoredData[]> Store = new Dictionary<ITutorialStageController, StoredData[]>();

	/// <summary>
	/// Глобальное хранилище
	/// </summary>
	private static readonly StoredData[] GlobalStore = new StoredData[StoreSize];


	public const string Name = "Targets/StoreTargets";

	/// <summary>
	/// Действие с таргетами
	/// </summary>
	public enum StoreAction
	{
		/// <summary>
		/// Перезаписать данные в слоте
		/// </summary>
		Replace,
		/// <summary>
		/// Добавить данные в слот
		/// </summary>
		Add,
		/// <summary>
		/// Очистить слот
		/// </summary>
		Clear,
		/// <summary>
		/// Загрузить слот в действующие таргеты
		/// </summary>
		Load
	}

	/// <summary>
	/// Делает хранение в пяти слотах
	/// </summary>
	private const int StoreSize = 5;

	/// <summary>
	/// Выбранный слот хранения
	/// </summary>
	[Range(0, StoreSize-1)]
	public int Slot;

	/// <summary>
	/// Действие
	/// </summary>
	public StoreAction Action;

	/// <summary>
	/// Хранить данные в глобальном хранилище, чтобы сохранять между различными туториалами. Иначе хранилище будет создаваться под каждый туториал, что позволит пользоваться
	/// слотами, не пересекаясь между туториалами
	/// </summary>
	public bool UseGlobalStorage;

	protected override string Autoname()
    {
		// Example: Action Load and Slot 2 add ": Load, Slot 2" to the base name.
		return base.Autoname() + ": " + Action + ", Slot " + Slot;
	}

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
    {
		// Следим за удалением туториала
		Root.OnStopEvent -= OnOwnerStopped;
		// Remove-then-add keeps a single subscription even when several store actions run under
		// the same Root.
		Root.OnStopEvent += OnOwnerStopped;
		
		// Clear never creates storage. Clearing a slot that was never written does nothing.
		if (Action == StoreAction.Clear)
		{
			if (!UseGlobalStorage)
			{
				StoredData[] storage;

				if (Store.TryGetValue(Root, out storage))
				{
					storage[Slot] = null;
				}
			}
			else
			{
				GlobalStore[Slot] = null;
			}
			Complete();
			return;
		}

		StoredData[] store;

		if (!UseGlobalStorage)
		{
			// Per-tutorial storage is created on first use, keyed by Root, with StoreSize (5)
			// slots, so Slot must be 0..4.
			if (!Store.TryGetValue(Root, out store))
			{
				store = new StoredData[StoreSize];
				Store.Add(Root, store);
			}
		}
		else
		{
			store = GlobalStore;
		}

		StoredData data = store[Slot];

		// An empty slot is filled before the switch, so Load from an unused slot leaves the
		// targets empty.
		if (data == null)
		{
			data = new StoredData();
			store[Slot] = data;
		}

		switch (Action)
		{
			case StoreAction.Replace:
				// The slot keeps the same entity and object references as the targets, not copies
				// of them.
				data.Entities.Clear();
				data.UI.Clear();
				data.Entities.AddRange(Owner.Targets);
				data.UI.AddRange(Owner.UITargets);
				break;

			case StoreAction.Add:
				data.Entities.AddRange(Owner.Targets);
				data.UI.AddRange(Owner.UITargets);
				break;

			case StoreAction.Load:
				Owner.Targets.Clear();
				Owner.UITargets.Clear();
				Owner.Targets.AddRange(data.Entities);
				Owner.UITargets.AddRange(data.UI);
				// Targets were replaced, so the camera restrictions are rebuilt.
				GameCamera.UpdateRestrictions();
				break;
		}
		Complete();
	}
	
	/// <summary>
	/// Вызывается, когда удаляется туториал
	/// </summary>
	/// <param name="_tutorialStageController">The tutorial stage controller.</param>
	private void OnOwnerStopped(ITutorialStageController _tutorialStageController)
	{
		if (!ReferenceEquals(_tutorialStageController, null))
		{
			// Only per-tutorial storage is dropped. GlobalStore slots outlive any single tutorial.
			Store.Remove(_tutorialStageController);
		}
	}
}
