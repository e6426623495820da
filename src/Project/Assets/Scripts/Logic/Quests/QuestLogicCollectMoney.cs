/*
 * Tracks a quest that finishes once enough of the configured ItemType has been gained, counting
 * positive changes reported by the player's item-update event. OnGenerate lets the objective set
 * its targets. OnStart either completes at once or subscribes CheckChanged, and OnEnd unsubscribes
 * it again. Each accepted change raises Obj.Progress, notifies listeners and rechecks completion.
 * Cost and bonus reward both scale with Obj.ClickCount, and Show points at producers that can make
 * the item, or at the shop when none exist.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class QuestLogicCollectMoney : QuestLogic<ObjectiveMoney>
{
	public const string Name = "Quests/CollectByRecipe";

	public const string Description =
		"Игрок должен иметь на счету определенное количество предметов чтобы завершить данный квест.";

	public ItemData ItemType;

	/// <summary>
	/// Per-click reward rates; GetBonusReward multiplies each entry by Obj.ClickCount and rounds
	/// it.
	/// </summary>
	[SerializeField] protected ItemFloat[] RewardPerClick = new ItemFloat[0];

	protected override void OnGenerate()
	{
		Obj.Generate(ItemType);
	}

	public override bool ShouldAbandon()
	{
		return Obj.ClickCount <= 0;
	}

	protected override void OnStart()
	{
		// If progress already meets the requirement, the quest completes here and the item handler
		// is never subscribed.
		if(CheckComplete())
			return;

		Player.Current.Items.ItemsUpdatedEvent += CheckChanged;
	}

	protected override void OnEnd()
	{
		Player.Current.Items.ItemsUpdatedEvent -= CheckChanged;
	}

	private void CheckChanged(int _pId, int _pCount, StatisticTag pStatisticTag)
	{
		// Only changes to the tracked item count; negative counts such as spending are ignored, so
		// progress never goes down.
		if(_pId != ItemType.id || _pCount < 0)
			return;

		// Progress adds the delta, e.g. Progress 300 plus 250 gained gives 550, which then meets a
		// Required of 500.
		Obj.Progress += _pCount;
		onProgressUpdate.Execute();
		CheckComplete();
	}

	private bool CheckComplete()
	{
		if(Obj.Progress < Obj.Required)
			return false;

		Complete();
		return true;
	}

	public override int GetCost()
	{
		// Outside play mode, or before an objective exists, the cost is reported as -100.
		return Obj == null || !Application.isPlaying ? -100 : Obj.ClickCount;
	}

	public override Item[] GetBonusReward()
	{
		if(Obj == null)
			return null;

		Item[] res = new Item[RewardPerClick.Length];

		for(int i = RewardPerClick.Length - 1; i >= 0; --i)
			res[i] = (RewardPerClick[i] * Obj.ClickCount).Round();

		return res;
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this,
			Language.Get("QuestMoneyCollect", ItemType.name.CapitalLocalize(), (Obj != null ? Obj.Required : 500).ToString()),
			Language.Get(ItemType.name + "_info"),
			ItemType.icon,
			Obj != null ? Obj.Progress : 0,
			Obj != null ? Obj.Required : 500);
	}

	public override void Show()
	{
		if(OwnerActions == null)
			return;

		List<EntityBase> entities = Player.Current.Entities.GetEntities(typeof(EntityProducer));
		List<EntityBase> producers = new List<EntityBase>(entities.Count);

		// Iterates backwards so that RemoveAt leaves the unvisited indices intact; after the loop,
		// entities holds only producers with a recipe for ItemType.
		for(int i = entities.Count - 1; i >= 0; i--)
		{
			EntityProducer producer = (EntityProducer)entities[i];

			if(producer == null || !producer.jobs.Settings.GotRecipe(ItemType)) //скипаем не нужные типы
			{
				entities.RemoveAt(i);
				continue;
			}

			// Among those producers, only the ones whose jobs report a drop are collected for
			// highlighting.
			if(producer.jobs.GotDrop())
				producers.Add(producer);
		}

		if(producers.Count == 0)
		{
			if(entities.Count > 0)
			{
				//Есть только здания, которые не могут ничего дать.
				ShowObject(entities, false);
				SoaringText.instance.Init(Language.Get("QuestMoneyNoTargets"));
			}
			else
			{
				// No owned building has a recipe for the item, so the decorator category of the
				// shop is opened.
				ShopWindow.Show(EntityCategory.Decorator);
			}

			return;
		}

		ShowObject(producers, false);
	}
}
