/*
 * Defines a quest where the player must start production or collect drops on buildings of one
 * chosen type or of a whole category. OnGenerate picks the target: either the category, or a
 * random eligible EntityData. The objective class then sizes the required action count from how
 * many such buildings the player owns. OnQuestBegin subscribes one global job-queue event
 * according to Job, and OnEnd removes the same one. Each matching event goes through AddProgress,
 * which increments Progress and completes the quest at Count. The objective keeps Count, Progress
 * and the entity id in JSON, because those fields are not Unity-serialized.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class QuestLogicDoJob_Objective : Objective
{
	/// <summary>
	/// Коэффициент, показывающий процент от текущего количества зданий нужного типа
	/// с которыми требуется провести действия.
	/// Т.е. 1.0 - Это значит, что действие нужно произвести 1.0 * Количество зданий раз.
	/// </summary>
	[Tooltip(
		"Коэффициент, показывающий процент от текущего количества зданий нужного типа с которыми требуется провести действия." +
		"Т.е. 1.0 - Это значит, что действие нужно произвести 1.0 * Количество зданий раз.")]
	public float Koef;

	[Tooltip("Минимальное количесто дполнительно требуемых кликов.")]
	public int MinAdd = 1;

	[Tooltip("Максимальное количесто дполнительно требуемых кликов.")]
	public int MaxAdd = 3;

	[NonSerialized]
	public int Count;
	[NonSerialized]
	public int Progress;

	[NonSerialized]
	public EntityData EntityType;

	public void Generate(EntityCategory _category)
	{
		List<EntityBase> list = Player.Current.Entities.GetEntities(_category);
		// Count is ceil(buildings × Koef) plus a random extra from MinAdd to MaxAdd inclusive,
		// since integer Random.Range excludes its upper bound, hence the +1. E.g. 5 buildings,
		// Koef 0.5 and an extra of 2 give 3 + 2 = 5; the result is never below 1.
		Count = Mathf.Max(1, Mathf.CeilToInt(list.Count * Koef) + Random.Range(MinAdd, MaxAdd + 1));
	}

	public void Generate(EntityData _type)
	{
		// A null type leaves EntityType and Count unchanged.
		if(_type == null)
			return;

		EntityType = _type;

		if(Koef > 0)
		{
			List<EntityBase> list = Player.Current.Entities.GetEntities(_type);
			Count = Mathf.Max(1, Mathf.CeilToInt(list.Count * Koef) + Random.Range(MinAdd, MaxAdd + 1));
		}
		else
		{
			// With Koef zero or below, owned buildings are ignored and only the random extra
			// applies, still at least 1.
			Count = Mathf.Max(1, Random.Range(MinAdd, MaxAdd + 1));
		}
	}

	public override JsonObject Serialize()
	{
		JsonObject obj = base.Serialize();

		obj["c"] = Count;
		obj["p"] = Progress;

		if(EntityType != null)
			obj["e"] = EntityType.id;

		return obj;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);

		_data.Get("c", ref Count);
		_data.Get("p", ref Progress);

		EntityType = EntityDatabase.instance[_data.Get("e", -1)];
	}
}

public class QuestLogicDoJob : QuestLogic<QuestLogicDoJob_Objective>
{
	public const string Name = "Quests/DoJob";
	public const string Description = "Запустить производство/ Собрать урожай для категории в целом.";

	public enum SelectionKind
	{
		ByCategory,
		ByType
	}

	public enum JobKind
	{
		[Tooltip("Запустить таймер: загрузить бизнес, посадить пшеницу и т.д.")] BeginJob,
		[Tooltip("Собрать произведенные предметы")] CollectDrop
	}

	[Serializable]
	public class EntityDataList
	{
		public List<EntityData> List = new List<EntityData>();

		public int Count { get { return List.Count; } }

		public EntityData this[int _i]
		{
			get { return List[_i]; }
			set { List[_i] = value; }
		}
	}

	public SelectionKind QuestKind = SelectionKind.ByType;

	[Tooltip("Категория, здания которого типа будут учитываться.")]
	[ConditionVisible("QuestKind", "ByCategory")]
	public EntityCategory Category = EntityCategory.House;

	[Tooltip("Сущность, выбираемая из списка случайных образом.")]
	[ConditionVisible("QuestKind", "ByType")]
	public EntityDataList Entities = new EntityDataList();

	[Tooltip("BeginJob - Запустить таймер: загрузить бизнес, посадить пшеницу и т.д." +
		"CollectDrop - Собрать произведенные предметы.")]
	public JobKind Job = JobKind.CollectDrop;

	[Tooltip("Награда за каждое дейсвие, увеличивающее счетчик.")]
	public ItemFloat[] RewardPerAction = new ItemFloat[0];

	public override Item[] GetBonusReward()
	{
		// The bonus scales with the required count, not with the progress made.
		return ItemHelper.Convert(RewardPerAction, Obj.Count);
	}

	protected override void OnGenerate()
	{
		if (Obj == null)
		{
			Debug.LogError("Objective in DoJob is Null for " + name);
			return;
		}
		switch(QuestKind)
		{
			case SelectionKind.ByCategory:
				Obj.Generate(Category);
				break;

			case SelectionKind.ByType:

				List<EntityData> list = new List<EntityData>(Entities.Count);

				// Keeps entities the player already owns or whose minimum level has been reached;
				// null entries are logged and skipped.
				for(int i = Entities.Count - 1; i >= 0; --i)
				{
					EntityData data = Entities[i];

					if (data == null)
					{
						Debug.LogError("Entity for DoJob Quest is not specified! " + name);
						continue;
					}

					// An entry is skipped only when the player is below its minimum level and also
					// owns none of that type.
					if(Player.Current.level < data.GetMinLevel() && Player.Current.Entities.GetEntity(data) == null)
						continue;

					list.Add(data); //Если здание на данный момент не куплено, но может быть (level >= minLevel)
				}

				Obj.Generate(list.GetRandom());

				break;
		}
	}

	/// <summary>
	/// Returns null when the quest has no owner actions or is not ByType. For ByType it adds one
	/// line per null entry and per entity whose minimum level exceeds the quest level, so an empty
	/// string means every entry passed.
	/// </summary>
	public override string GetObjectivesCorrect()
	{
		if(OwnerActions == null)
			return null;

		string res = null;

		switch (QuestKind)
		{
			case SelectionKind.ByType:

				if(Entities.Count == 0)
				{
					return "Entities are not specified!";
				}

				res = string.Empty;

				for(int i = Entities.Count - 1; i >= 0; --i)
				{
					if(Entities[i] == null)
						res += "Entity at position " + i + " is not specified!\n";
					else if(OwnerActions.OwnerQuest.Level < Entities[i].GetMinLevel())
						res += "Entity " + Entities[i].name + " got level " + Entities[i].GetMinLevel() + " while quest got level " + OwnerActions.OwnerQuest.Level + "\n";
				}
				break;
		}

		return res;
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();

		switch(Job)
		{
			case JobKind.BeginJob:

				// Only the event matching Job is subscribed; OnEnd has to mirror this switch to
				// remove the same handler.
				ComponentJobQueueData.OnGlobalProduceEnqueue += OnBeginJob;
				break;

			case JobKind.CollectDrop:
				ComponentJobQueueData.OnGlobalDropsClaimed += OnCollectDrop;
				break;
		}
	}

	public override bool ShouldAbandon()
	{
		return Obj.Count <= 0;
	}

	protected override void OnStart()
	{
		// Completes a quest whose restored progress already reached the target.
		if(Obj.Progress >= Obj.Count)
			Complete();
	}

	protected override void OnEnd()
	{
		switch(Job)
		{
			case JobKind.BeginJob:
				ComponentJobQueueData.OnGlobalProduceEnqueue -= OnBeginJob;
				break;

			case JobKind.CollectDrop:
				ComponentJobQueueData.OnGlobalDropsClaimed -= OnCollectDrop;
				break;
		}
	}

	private void OnCollectDrop(ComponentJobQueueData _componentJobQueueData)
	{
		AddProgress(_componentJobQueueData.Entity.EntityData);
	}

	private void OnBeginJob(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		AddProgress(_componentJobQueueData.Entity.EntityData);
	}

	private void AddProgress(EntityData _data)
	{
		if(_data == null)
			return;

		// ByType matches by reference against the generated EntityType; ByCategory accepts any
		// building in Category.
		switch (QuestKind)
		{
			case SelectionKind.ByType:
				if(_data != Obj.EntityType)
					return;
				break;

			case SelectionKind.ByCategory:
				if(_data.Category != Category)
					return;
				break;
		}

		++Obj.Progress;
		onProgressUpdate.Execute();

		if(Obj.Progress >= Obj.Count)
			Complete();
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		switch(QuestKind)
		{
			case SelectionKind.ByType:

				return new QuestActions.Objective(this,
				string.Format(Language.Get("QuestDoJob_" + Job), Obj.EntityType != null ? Obj.EntityType.name.CapitalLocalize() : "null"),
				Language.Get(Obj.EntityType != null ? Obj.EntityType.name + "_hint" : "null"),
				Obj.EntityType != null ? Obj.EntityType.icon : null,
				Obj.Progress,
				Obj.Count);

			case SelectionKind.ByCategory:
				// The first database entry of the category supplies the icon.
				EntityData icon = (EntityData)EntityDatabase.instance.GetByCategory(Category).First();
				return new QuestActions.Objective(this,
				string.Format(Language.Get("QuestDoJob_" + Job), Category.ToString().CapitalLocalize()),
				Language.Get(Category + "_hint"),
				icon != null ? icon.icon : null,
				Obj.Progress,
				Obj.Count);
		}

		return null;
	}

	public override void Show()
	{
		switch(QuestKind)
		{
			case SelectionKind.ByType:

				// Highlights owned buildings of the target type, or opens the shop on that type
				// when the player owns none.
				List<EntityBase> list = Player.Current.Entities.GetEntities(Obj.EntityType);

				if(list.Count > 0)
					ShowObject(list, true);
				else
					ShopWindow.Show(Obj.EntityType);

				break;

			case SelectionKind.ByCategory:

				list = Player.Current.Entities.GetEntities(Category);

				if(list.Count > 0)
					ShowObject(list, true);
				else
					ShopWindow.Show(Category);

				break;
		}
	}
}
