/*
 * Festival trading window with four export slots and a list of importable items. TryOpen checks
 * player level, then whether the festival is repaired, which otherwise opens a repair dialog. It
 * then checks availability, which otherwise opens a progress window, and calls Refresh before
 * allowing the open. UILoadGoods fills slots through AddItem and reads ItemInListCount. SendOrder
 * sells the slot contents, and the reroll pays gems to regenerate the import items. While open, a
 * coroutine counts down to the next restock hour, and an item-change handler takes removed items
 * out of the slots.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System;
using Mimenia.SDK.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UINewFestivalInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;
	
	[SerializeField]
	private GUIList itemsExport;
	
	[SerializeField]
	private Text timeExport;

	[SerializeField]
	private GameObject textExport;
	
	[SerializeField]
	private GUIList itemsImport;
	
	[SerializeField]
	private Text timeImport;
	
	[SerializeField]
	private Button sendOrder;
	
	[SerializeField]
	private Button ResetItemsButton;
	
	[SerializeField]
	private Text SpeedPrice;

	/// <summary>
	/// Set in Awake and read by UILoadGoods to place items and count boxed stock.
	/// </summary>
	public static UINewFestivalInterface Instance;
	
	private Item[] exportItemArray = new Item[4];
	
	/// <summary>
	/// A new list of the non-null slots is built on every read.
	/// </summary>
	private List<Item> exportItemList => 
		this.exportItemArray.Where(item => item != null).ToList();
	

	private void SendOrder()
	{
		var exportingItems = exportItemList;
		if (FestivalManager.Instance.Sell(exportingItems, false))
		{
			this.Close(false);
			// Slots are cleared only when Sell reports success; otherwise the window stays open
			// with its items.
			exportItemArray = new Item[4];
		}
	}

	private void TryReRoll()
	{
		// The reroll costs SpeedPrice gems through Payment.Pay, which is handed DoReRoll to
		// regenerate and redraw the import items.
		Payment.Pay(new Item(Player.Current.Items.Gems.id, FestivalManager.Instance.SpeedPrice),
			StatisticTag.BUY_ITEM_FROM_FESTIVAL, DoReRoll, null, Festival.Instance.gameObject);
	}

	private void DoReRoll()
	{
		FestivalManager.Instance.GenerateItems();
		Refresh();
	}

	public void AddItem(Item item, int index)
	{
		// The index must be 0 to 3 to fit the four-slot array; a null item empties that slot.
		this.exportItemArray[index] = item;
		Open();
	}

	public int ItemInListCount(Item pItem)
	{
		// Sums the counts of every slot holding that id, so two slots of 3 and 2 give 5.
		var result = this.exportItemArray.Where(item =>item != null && pItem.id == item.id).Sum(item => 
			(int)item.Count);
		return result;
	}
	
	protected override bool TryOpen()
	{
		if (Player.Current.level < FestivalManager.Instance.Level)
		{
			SoaringText.instance.Init(FestivalManager.Instance.Level, 1f);
			return false;
		}
		
		if (!Player.Current.Quests.FestivalIsRepaired)
		{
			UIRepairFestival.Show(Player.Current.Quests.FestivalRepairItems, ()=> Player.Current.Quests.TryRepairFestival(false), StatisticTag.REFRESH, Festival.Instance.gameObject);
			return false;
		}
		
		if (FestivalManager.Instance.IsAvailable)
		{
			Refresh();
			return true;
		}

		Open<UIProgressInterface>(Festival.Instance.FestivalEntityBase);
		return false;
	}

	public IEnumerator RefreshImport(int closestHour)
	{
		var sec = new WaitForSeconds(1);
		while (true)
		{
			var nextHour = Clocks.GetClosestHour(FestivalManager.Instance.RestockHours);
			// This is today's date at the restock hour; if that hour is now or already past, it
			// moves to tomorrow, so at 14:30 a restock hour of 12 counts down to tomorrow's 12:00.
			var nextTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, nextHour, 0, 0);
			if (nextHour <= DateTime.Now.Hour) nextTime += new TimeSpan(1, 0, 0, 0);

			timeImport.text = Clocks.SecToTime((float)(nextTime - DateTime.Now).TotalSeconds);
			// The hour checked here is the one captured when the window opened; a wait of one
			// second comes before the refresh.
			if (Player.Current.IsTimeReachedNow(closestHour))
			{
				yield return sec;
				Refresh();
			}
			yield return sec;
		}
	}
	
	private void Refresh()
	{
		const int i = 0;
		Item item;
		for (int index = i; index < exportItemArray.Length; index++)
		{
			item = this.exportItemArray[index];
			var id = item == null ? -1 : item.id;
			// Ids of zero or below are treated as empty.
			var count = id > 0 ? Player.Current.Items.ItemCount(id) : 0;
			var exportItemEntityBase = (FestivalBoxItem)this.itemsExport.getElement(index, true);
			if (exportItemArray[index] == null || count <= 0)
			{
				exportItemEntityBase.ShowEmpty();
				exportItemArray[index] = null;
				continue;
			}
			// A slot larger than current stock is trimmed, for example from 5 to 3 when only 3 are
			// owned.
			if ((int)exportItemArray[index].Count > count)
				exportItemArray[index] = new Item(id, (int)count);
			exportItemEntityBase.ShowItem(exportItemArray[index]);
		}
		
		
		this.itemsImport.Clear();
		int i1 = 0;
		foreach (var item1 in FestivalManager.Instance.Items)
		{
			var importItemEntityBase = (FestivalSellBoxItem)this.itemsImport.getElement(i1, true);
			importItemEntityBase.ShowItem(item1);
			i1++;
		}

		var exportTime = FestivalManager.Instance.GetWaitTime(exportItemList);
		timeExport.text = Clocks.SecToTime(exportTime);
		textExport.SetActive(exportItemList.Count > 0);
		timeExport.enabled = exportItemList.Count > 0;
		SpeedPrice.text = FestivalManager.Instance.SpeedPrice.ToString();
	}
	
	public override void OnOpen()
	{
		this.closeButton.onClick.AddListener(()=> Close(false));
		this.sendOrder.onClick.AddListener(SendOrder);
		this.ResetItemsButton.onClick.AddListener(this.TryReRoll);
		// Removing before adding keeps repeated opens from attaching the handler twice.
		Player.Current.Items.ItemsUpdatedEvent -= ItemUpdate;
		Player.Current.Items.ItemsUpdatedEvent += ItemUpdate;
		var closestHour = Clocks.GetClosestHour(FestivalManager.Instance.RestockHours);
		if (FestivalManager.Instance.IsAvailable)
		{
			StartCoroutine(RefreshImport(closestHour));
		}
	}

	private void ItemUpdate(int pId, int removedCount, StatisticTag pStatisticTag)
	{
		// Only a negative change is handled. Its size is taken from matching slots in order:
		// removing 5 with slots of 4 and 3 empties the first (value 1), then trims the second to
		// 2.
		if (removedCount < 0)
		{
			int value = removedCount * -1;
			for (var i = 0; i < exportItemArray.Length; i++)
			{
				var item = exportItemArray[i];
				if (item != null && item.id == pId && value > 0)
				{
					if ((int) item.Count > value)
					{
						var itemCount = (int) item.Count;
						Item tempItem = new Item(item.id, itemCount - value);
						exportItemArray[i] = tempItem;
						value -= itemCount;
						continue;
					}
					value -= (int) item.Count;
					exportItemArray[i] = null;
				}
			}
		}
	}

	public override void OnClose()
	{
		// This stops the restock countdown coroutine started in OnOpen.
		StopAllCoroutines();
		this.sendOrder.onClick.RemoveAllListeners();
		this.closeButton.onClick.RemoveAllListeners();
		this.ResetItemsButton.onClick.RemoveAllListeners();
	}

	protected override void Awake()
	{
		Instance = this;
		base.Awake();
	}
}
