/*
 * Quest task slot whose item can be loaded from stock or bought with hard currency. CheckEnough
 * decides the view. A task that is no longer active shows the full count, with the loaded look if
 * it is done. An active task with enough items is marked loaded through SetTaskLoad and checked
 * again. Otherwise the buy button shows the gem price of the shortfall. Init wires both buttons to
 * payment calls whose success callbacks update the quest task and run the refresh action.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class LoadItemPrefab : BuyItemPrefab
{
	[SerializeField]
	protected Button loadItemButton;

	private OtherQuestTask myQuest;

	public virtual bool LoadedItem
	{
		set
		{
			loadItemButton.gameObject.SetActive(!value);
			okImage.enabled = value;
			buyItemButton.transform.parent.gameObject.SetActive(false);
		}
	}

	protected override void CheckEnough()
	{
		if (myQuest.State != OtherQuestState.active)
		{
			countText.color = ItemPrefab.GoodColor;
			countText.text = myItem.Count + "/" + myItem.Count;
			LoadedItem = myQuest.State == OtherQuestState.done;
			return;
		}
		int num = (int)myItem.Count;
		int num2 = Player.Current.Items.ItemCount(myItem.id);
		if (num <= num2)
		{
			myQuest.Quest.SetTaskLoad(myQuest);
			CheckEnough();
			return;
		}
		buyItemButton.transform.parent.gameObject.SetActive(true);
		loadItemButton.gameObject.SetActive(false);
		okImage.enabled = false;
		countText.color = ItemPrefab.BadColor;
		countText.text = num2 + "/" + num;
		// Only the missing amount is priced: needing 10 while holding 7 prices an item of 3.
		gemPrice = Payment.GetHardPrice(new Item(myItem.id, num - num2));
		price.text = gemPrice.ToString();
	}

	protected virtual void LoadItemClick()
	{
		myQuest.Quest.SetTaskDone(myQuest);
	}

	protected virtual void BuyItemClick()
	{
		myQuest.Quest.SetTaskLoad(myQuest);
	}

	public virtual void Init(OtherQuestTask quest, Action refresh)
	{
		myQuest = quest;
		myItem = quest.Item;
		image.sprite = quest.Item.Data.icon;
		CheckEnough();
		// Earlier listeners are removed first, so repeated Init calls do not stack handlers.
		buyItemButton.onClick.RemoveAllListeners();
		loadItemButton.onClick.RemoveAllListeners();
		buyItemButton.onClick.AddListener(delegate
		{
			Payment.PurchaseShortage(new List<Item>	{	myItem }, StatisticTag.QUEST, delegate
			{
				BuyItemClick();
				refresh.Execute();
			}, null, gameObject);
		});
		loadItemButton.onClick.AddListener(delegate
		{
			Payment.Pay(myItem, StatisticTag.QUEST, delegate
			{
				LoadItemClick();
				refresh.Execute();
			}, null, gameObject);
		});
	}
}
