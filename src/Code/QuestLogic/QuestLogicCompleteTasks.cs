/*
 * Counts completions of quests whose OwnerID equals Target.id and completes after Count of them,
 * keeping the counter under "p". OnQuestBegin completes immediately if the restored count already
 * suffices. Otherwise it subscribes to the global completion event and, when IgnoreTimeouts is
 * set, to citizen sale events; OnEnd unsubscribes both.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

public class QuestLogicCompleteTasks : QuestLogic
{
	public const string Name = "Quests/CompleteTasks";

	public TaskData Target;
	public int Count = 1;
	public bool IgnoreTimeouts;

	int Progress;

	protected override void OnQuestBegin()
	{
		if (Progress >= Count)
		{
			Complete();
			return;
		}
		
		QuestManagerBasic.OnGlobalQuestComplete += CheckComplete;
		if (IgnoreTimeouts) EntityCitizen.OnGlobalSold += Refresh;
	}

	protected override void OnEnd()
	{
		QuestManagerBasic.OnGlobalQuestComplete -= CheckComplete;
		if (IgnoreTimeouts) EntityCitizen.OnGlobalSold -= Refresh;
	}

	/// <summary>
	/// When a citizen from the target generator is sold and the goal is still unmet, makes that
	/// citizen give a new quest right away.
	/// </summary>
	void Refresh(EntityCitizen _entityCitizen, QuestInfo _questInfo)
	{
		if (_entityCitizen.MainGenerator == Target && Progress < Count)
			_entityCitizen.GiveQuest();
	}

	void CheckComplete(QuestManagerBasic _questManagerBasic, QuestInfo _questInfo)
	{
		if (_questInfo.OwnerID != Target.id) return;

		Progress++;
		onProgressUpdate.Execute();
		
		if (Progress >= Count)
		{
			Complete();
		}
	}

	protected override void OnStart()
	{
		if (Progress >= Count)
		{
			Complete();
		}
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("QuestCompleteTasks", Target.name.CapitalLocalize()), Target.icon,
			Progress, Count);
	}

	public override void Show()
	{
		List<EntityCitizen> citizens = Player.Active.Entities.GetEntities<EntityCitizen>();
		// Puts citizens that hold a quest first, so the first match highlighted is preferably one
		// with an active quest.
		citizens.Sort((l, r) => (r.Quest != null).CompareTo(l.Quest != null));
		foreach (EntityCitizen ec in citizens)
		{
			if (ec.MainGenerator == Target)
			{
				ShowObject(ec, false);
				break;
			}
		}
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		data["p"] = Progress;
		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		Progress = _data.Get("p", 0);
	}
}
