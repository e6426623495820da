/*
 * Counts completed quests of the configured QuestType and completes at Count; by default that is
 * five citizen quests. The handler is attached when the quest begins and removed when it ends.
 * OnStart completes immediately when restored progress already meets the target. Progress is saved
 * under "p" and read back with a default of 0.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

public class QuestLogicQuestsComplete : QuestLogic
{
	public const string Name = "Quests/CompleteQuests";
	public const string Description = "Завершить определенное количество квестов указанного вида";
	[SerializeField] QuestType Type = QuestType.Citizen;
	public int Count = 5;

	protected int progress;

	protected override string Autoname()
	{
		return "CompleteQuests: " + Type + " x " + Count;
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();

		QuestManagerBasic.OnGlobalQuestComplete += CompleteCheck;
	}

	protected override void OnStart()
	{
		if (progress >= Count)
		{
			Complete();
		}
	}

	protected override void OnEnd()
	{
		QuestManagerBasic.OnGlobalQuestComplete -= CompleteCheck;
	}

	void CompleteCheck(QuestManagerBasic _questManagerBasic, QuestInfo _questInfo)
	{
		if (_questInfo == null || _questInfo.type != Type) return;
		// Increments before comparing, so with Count 5 the fifth matching completion (progress 5)
		// triggers Complete. The progress update is sent afterwards in either case.
		if (++progress >= Count)
		{
			Complete();
		}

		onProgressUpdate.Execute();
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("QuestCompleteQuests") + ": " + Type.ToString().CapitalLocalize() + " x " + Count,
			Language.Get("QuestCompleteQuests_hint"), Extensions.GetSprite(Icons.citizen), progress, Count);
	}

	public override void Show()
	{
		QuestManagerBasic qm = null;
		// Maps the quest type to its manager component; a type without a case leaves qm null, and
		// Show then does nothing.
		switch (Type)
		{
			case QuestType.Helicopter:
				qm = Player.Current.GetComponent<QuestManagerDelivery>();
				break;
			case QuestType.Boat:
				qm = Player.Current.GetComponent<QuestManagerBoat>();
				break;
			case QuestType.Railway:
				qm = Player.Current.GetComponent<QuestManagerTrain>();
				break;
			case QuestType.Citizen:
				qm = Player.Current.GetComponent<QuestManagerCitizen>();
				break;
		}

		if (qm == null)
		{
			return;
		}

		ShowObject(qm.GetTarget(), false);
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		data["p"] = progress;
		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		progress = _data.Get("p", 0);
	}
}
