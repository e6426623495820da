/*
 * Completes when any selected customer is waiting for a quest that is ready. Begin keeps only the
 * EntityCustomer targets, checks each once, and otherwise re-checks on every item update of the
 * current player and on each customer's arrival. End removes both kinds of handlers.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using System.Collections.Generic;
using UnityEngine;

public class TutorialConditionQuestDone : TutorialCondition
{
	public const string Name = "Conditions/QuestDoneCustomer";

	private List<EntityCustomer> customers;
	

	protected override void Begin()
	{
		// With no targets, or no customers among them, it logs an error and completes rather than
		// waiting on nothing.
		if (Owner.Targets.Count == 0)
		{
			Debug.LogError("No targets selected. Can't select a quest");
			Complete();
			return;
		}

		customers = new List<EntityCustomer>();
		///Добавляем выбранных покупателей
		for (int i = Owner.Targets.Count - 1; i >= 0; i--)
		{
			EntityCustomer customer = Owner.Targets[i] as EntityCustomer;
			if (customer != null)
			{
				customers.Add(customer);
			}
		}
		if (customers.Count == 0)
		{
			Debug.LogError("No customers selected! Aborting!");
			Complete();
		}
		else
		{
			//Подписываемся, чтобы проверить получение предмета.
			Player.Current.Items.ItemsUpdatedEvent += ItemsCheck;

			//Проверяем каждый раз, когда покупатель прибывает.
			foreach (EntityCustomer cus in customers)
			{
				// If a customer is already ready it returns before subscribing the remaining
				// customers; the item handler stays until End removes it.
				if (cus.IsWaitingForQuest && cus.Quest.ready)
				{
					Complete();
					return;
				}
				cus.OnArrived += CustomerCheck;
			}
		}
		
	}

	private void ItemsCheck(int _pId, int _pCount, Mimenia.SDK.Plugins.StatisticTag pStatisticTag)
	{
		Check();
	}

	private void CustomerCheck(EntityCustomer _entityCustomer)
	{
		Check();
	}

	private void Check()
	{
		foreach (EntityCustomer cus in customers)
		{
			if (cus.IsWaitingForQuest && cus.Quest.ready)
			{
				Complete();
				return;
			}
		}
	}

	protected override void End()
	{
		Player.Current.Items.ItemsUpdatedEvent -= ItemsCheck;
		// customers is still null when Begin stopped at the empty-target check.
		if (customers != null)
		{
			foreach (EntityCustomer cus in customers)
			{
				cus.OnArrived -= CustomerCheck;
			}
		}
		customers = null;
	}
}
