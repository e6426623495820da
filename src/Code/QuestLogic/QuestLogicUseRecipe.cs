/*
 * Counts production jobs queued for the configured item and completes after Count of them, saving
 * progress under "p". OnQuestBegin looks up the entity that produces the item and subscribes to
 * the global enqueue event, which OnEnd removes. Show highlights that producer, or shows a
 * floating message when none was found.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class QuestLogicUseRecipe : QuestLogic
{
	public const string Name = "Quests/UseRecipe";
	public const string Description = "Запустить рецепт для указанного предмета указанное число раз.";

	[Tooltip("Запуск рецепта для указанного предмета")]
	public ItemData Item;

	/// <summary>
	/// Defaults to 0, so an unset Count makes OnStart complete the quest immediately.
	/// </summary>
	public int Count;

	EntityData producer;

	int progress;

	protected override string Autoname()
	{
		return "Use Recipe: " + (Item != null ? Item.name : "null");
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();

		producer = EntityDatabase.instance.GetProducer(Item.id);

		ComponentJobQueueData.OnGlobalProduceEnqueue += CheckBegin;
	}

	protected override void OnStart()
	{
		if (progress >= Count)
		{
			Complete();
		}
	}

	protected override void OnEnd() {
		ComponentJobQueueData.OnGlobalProduceEnqueue -= CheckBegin;
	}

	void CheckBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		// Counts when a job is enqueued, not when production finishes; queueing the item twice
		// adds 2.
		if (_entityJob.AsItem != Item) return;
		progress++;
		onProgressUpdate.Execute();
		if (progress >= Count)
		{
			Complete();
		}
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("QuestUseRecipe" ) + ": " + Item.name.CapitalLocalize() + " x " + Count,
			GetItemHint(Item), Item.icon, progress, Count);
	}

	public override void Show()
	{
		if (producer != null)
		{
			ShowObject(producer, true);
		}
		else
		{
			SoaringText.instance.Init(Language.Get("QuestProducerNotFound"));
		}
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
