/*
 * Runs a quest where each producer collection has a DropChance chance of granting one ItemToGet
 * while the quest is active, until the player holds ItemToGet.Count of it. Progress is read
 * straight from the inventory rather than stored, so this class saves no state of its own and
 * items gained by other means count too. The collect handler is subscribed between OnQuestBegin
 * and OnQuestEnd. Show moves the camera to the nearest ready producer, or to the nearest producer
 * of any state.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Random = UnityEngine.Random;

public class QuestLogicGetRandomDrop : QuestLogic
{
	public const string Name = "Quests/GetRandomDrop";

	public const string Description =
		"Требуется собрать определенное количество предметов, которые становятся случайным дропом со зданий пока квест активен.";

	public Item ItemToGet;

	[Range(0, 1)]
	public float DropChance = 0.01f;

	protected override void OnStart()
	{
		if(GetProgress() >= (int)ItemToGet.Count)
			Complete();
	}

	protected override void OnQuestBegin()
	{
		EntityProducer.OnCollect += OnCollect;
	}

	protected override void OnQuestEnd()
	{
		EntityProducer.OnCollect -= OnCollect;
	}

	private void OnCollect(EntityProducer _entityProducer)
	{
		int prog = GetProgress();

		// Random.value lies in [0,1], so a DropChance of 0.01 grants roughly one item per hundred
		// collections; nothing more drops once the target is held.
		if(prog >= (int)ItemToGet.Count || Random.value > DropChance)
			return;

		Player.Current.Items.AddItem(ItemToGet.id, 1, null, StatisticTag.QUEST);

		// Increments the local count instead of rereading the inventory before the completion
		// check.
		++prog;

		if(prog >= (int)ItemToGet.Count)
			Complete();
	}

	private int GetProgress()
	{
		return Player.Current.Items.ItemCount(ItemToGet.id);
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this,
			Language.Get("QuestGetRandomDrop") + ": " + ItemToGet.Data.name.Localize(),
			Language.Get("QuestGetRandomDrop_hint"),
			ItemToGet.Data.icon,
			GetProgress(),
			(int)ItemToGet.Count);
	}

	public override void Show()
	{
		List<EntityProducer> list = Player.Current.Entities.GetEntities<EntityProducer>();

		if(list.Count == 0)
			return;

		List<EntityProducer> ready = list.FindAll(t => t.IsReady());

		GameCamera.instance.ShowObject(
			GameCamera.instance.FindNearest(ready.Count > 0 ? ready : list).ViewObjectTransform, null, true, Vector3.zero, true);
	}
}
