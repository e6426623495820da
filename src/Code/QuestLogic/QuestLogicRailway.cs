/*
 * Uses the same counting scheme as the generic quest-count logic, but is fixed to railway quests
 * and driven by OnCompleteQuestType, which passes only the type. Progress persists under "p".
 * OnStart completes at once when restored progress already reaches Count, and OnEnd detaches the
 * handler.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

public class QuestLogicRailway : QuestLogic
{
	public const string Name = "Quests/RailwayQuests";
	public const string Description = "Выполнить определенное количество жд квестов";

	protected int progress;
	/// <summary>
	/// Private and without SerializeField, so Unity never overrides it and it stays Railway; both
	/// Autoname and the objective text print it.
	/// </summary>
	QuestType Type = QuestType.Railway;
	public int Count = 5;

	protected override string Autoname()
	{
		return "CompleteQuests: " + Type + " x " + Count;
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();

		QuestManagerBasic.OnCompleteQuestType += CompleteCheck;
	}

	protected override void OnStart()
	{
		if (progress >= Count)
		{
			Complete();
		}
	}

	protected override void OnEnd() {
		QuestManagerBasic.OnCompleteQuestType -= CompleteCheck;
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("QuestCompleteQuests") + ": " + Type.ToString().CapitalLocalize() + " x " + Count,
			Language.Get("QuestCompleteQuests_hint"), Extensions.GetSprite(Icons.citizen), progress, Count);
	}

	void CompleteCheck(QuestType questType)
	{
		if (questType != Type) return;
		if (++progress >= Count)
		{
			Complete();
		}

		onProgressUpdate.Execute();
	}

	public override void Show()
	{
		// Highlights the railway entity, whatever the value of Type.
		ShowObject(Player.Current.Entities.GetEntity<EntityRailway>(), false);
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
