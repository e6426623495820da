/*
 * Counts finished delivery-car quests and completes once QuestCount of them are done. The static
 * EntityDelivery event stays subscribed from OnQuestBegin to OnQuestEnd, and OnStart completes at
 * once if the saved count already meets the target. The count is saved under the "count" key, so
 * progress survives a reload.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class QuestLogicDeliveryStart : QuestLogic
{
	public const string Name = "Quests/DeliveryQuests";
	public int QuestCount = 15;
	private int doneQuestsCount;

	protected override void OnQuestBegin()
	{
		EntityDelivery.OnCarQuestDone += OnCarQuestDone;
	}

	protected override void OnStart()
	{
		if(doneQuestsCount >= QuestCount)
			Complete();
	}

	protected override void OnQuestEnd()
	{
		EntityDelivery.OnCarQuestDone -= OnCarQuestDone;
	}

	private void OnCarQuestDone()
	{
		++doneQuestsCount;
		onProgressUpdate.Execute();

		if(doneQuestsCount >= QuestCount)
			Complete();
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this,
			Extensions.Localize("DeliverQuest"),
			doneQuestsCount,
			QuestCount);
	}

	public override void Show()
	{
		EntityDelivery delivery = Player.Current.Entities.GetEntity<EntityDelivery>();
		if(delivery != null)
			ShowObject(delivery.ViewGameObject);
	}

	public override JsonObject Serialize()
	{
		JsonObject obj = base.Serialize();
		obj["count"] = doneQuestsCount;
		return obj;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		_data.Get("count", ref doneQuestsCount);
	}
}
