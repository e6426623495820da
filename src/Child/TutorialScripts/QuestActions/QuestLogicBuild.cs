/*
 * A quest objective that completes when the player owns at least Count matching entities, matched
 * by one EntityData or by a category. OnQuestBegin turns a negative Count into an absolute target
 * and subscribes to the builder confirm and built events. Each event runs CheckComplete, which
 * applies the match rule and compares GetProgress with Count. Confirm can also finish the current
 * build job. OnStart completes at once if the target is already met, and OnOwnerEnd removes the
 * three handlers. Count is saved under "c".
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using UnityEngine;
using Item = Mimenia.SDK.Items.Item;
using EntityCategory = Mimenia.SDK.Entities.EntityCategory;

/// <summary>
/// Student is should build a certain amount of a building. <settings>
///<para />[Autoname]Build: %target% </autoname> </settings>
/// </summary>
public class QuestLogicBuild : QuestLogic
{
	public enum Kind
	{
		ByKind,
		ByCategory
	}
	public new const string Name = "Quests/Build";
	public const string Description = "Построить указанное количество зданий.";

	[Tooltip("Требуемое количество сущностей. Если ввести отрицательное число, то заданием будет построить ЕЩЁ указанное число сущностей. Т.е. -1 - это построить 1 новое здание.")]
	public int Count = 1;

	[Tooltip("Тип выбора")]
	public Kind SelectionType;
	public EntityData Data;
	public EntityCategory Category;

	[Tooltip("Автоматически ускорять при постройке")]
	public bool AutomaticSpeedUp;

	[Tooltip("Вкючать ли незавершенные строения в расчет")]
	public bool IncludeIncomplete;

	protected override string Autoname()
	{
		return "Build: " + GetObjectiveName();
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();
		if (Count < 0)
		{
			// Example: with 3 matching entities and Count = -2, Count becomes 3 - (-2) = 5,
			// meaning two more. The stored result is positive, so this branch is not taken again.
			Count = GetProgress() - Count;
		}
		EntityBuilder.OnGlobalConfirm += CheckComplete;
		EntityBuilder.OnGlobalConfirm += TrySpeedUp;
		EntityBuilder.OnGlobalBuilt += CheckComplete;
	}

	private void TrySpeedUp(EntityBuilder _entityBuilder, bool _b)
	{
		EntityData data = _entityBuilder.Entity;
		if (SelectionType == Kind.ByCategory)
		{
			// In category mode, fences also count toward a Decoration target, and any other
			// category mismatch is ignored. This test must match the one in CheckComplete.
			if (data.Category != Category && (data.Category != EntityCategory.Fence || Category != EntityCategory.Decoration))
			{
				return;
			}
		}
		else if (data != Data)
		{
			return;
		}
		if (AutomaticSpeedUp)
		{
			// Only the builder's current queued job is finished, once per confirm event.
			ComponentJobQueueData _jobs = _entityBuilder.GetData<ComponentJobQueueData>();
			if (_jobs.GotJob())
				_jobs.DoCurrentJob();
		}
	}

	protected override void OnStart()
	{
		if (GetProgress() >= Count)
		{
			Complete();
		}
	}

	protected override void OnOwnerEnd()
	{
		EntityBuilder.OnGlobalConfirm -= CheckComplete;
		EntityBuilder.OnGlobalBuilt -= CheckComplete;
		EntityBuilder.OnGlobalConfirm -= TrySpeedUp;
	}

	private void CheckComplete(EntityBase _entityBase, bool _b)
	{
		CheckComplete(_entityBase.EntityData);
	}

	private void CheckComplete(EntityBuilder _entityBuilder, bool _b)
	{
		CheckComplete(_entityBuilder.Entity);
	}

	private void CheckComplete(EntityData _data)
	{
		if (SelectionType == Kind.ByCategory)
		{
			if (_data.Category != Category && (_data.Category != EntityCategory.Fence || Category != EntityCategory.Decoration))
			{
				return;
			}
		}
		else if (_data != Data)
		{
			return;
		}

		// Progress is recounted from the player's entities rather than incremented, so repeated
		// events cannot overcount. The progress update fires whether or not the quest completed.
		if (GetProgress() >= Count)
		{
			Complete();
		}
		onProgressUpdate.Execute();
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this,
			Language.Get("QuestBuild") + ": " + GetObjectiveName().CapitalLocalize() + " x " + Count,
			Language.Get(GetObjectiveName() + "_info"),
			SelectionType == Kind.ByKind
				? Data != null
					? Data.icon
					: null
				: EntityDatabase.instance.GetSettings(Category).Icon,
			GetProgress(),
			Count
		);
	}

	public override void Show()
	{
		if (SelectionType == Kind.ByKind)
		{
			List<EntityBuilder> _builders = Mimenia.SDK.Player.Current.Entities.GetEntities<EntityBuilder>(Data);
			// With nothing of this kind under construction, the shop opens on it; otherwise the
			// nearest builder is shown.
			if (_builders.Count == 0)
			{
				ShopWindow.Show(Data);
			}
			else
			{
				ShowObject(GameCamera.instance.FindNearest(_builders));
			}
		}
		else
		{
			List<EntityBuilder> _builders = Mimenia.SDK.Player.Current.Entities.GetEntities<EntityBuilder>(Category);
			if (_builders.Count == 0)
			{
				ShopWindow.Show(Category);
			}
			else
			{
				ShowObject(GameCamera.instance.FindNearest(_builders));
			}
		}
	}

	public virtual int GetProgress()
	{
		List<EntityBase> list = SelectionType == Kind.ByKind
			? Mimenia.SDK.Player.Current.Entities.GetEntities(Data)
			: Mimenia.SDK.Player.Current.Entities.GetEntities(Category);
		if (!IncludeIncomplete)
		{
			// Builders are removed unless IncludeIncomplete is set.
			list.RemoveAll(t => t is EntityBuilder);
		}
		// For Decoration, built fences are added: 4 decorations and 2 fences give 6. The test
		// reads Category whatever SelectionType is.
		return Category == EntityCategory.Decoration ? list.Count + HouseFenceBuilder.Instance.GetFenceCount() : list.Count;
	}

	private string GetObjectiveName()
	{
		return SelectionType == Kind.ByCategory
			? Category.ToString()
			: Data != null ? Data.name : "null";
	}

	public override JsonObject Serialize()
	{
		JsonObject _result = base.Serialize();
		_result["c"] = Count;
		return _result;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		_data.Get("c", ref Count);
	}
}
