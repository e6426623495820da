/*
 * One box in the festival sell panel. It shows nothing, an item with its sell price, or a coin
 * reward. Clicking a coin box collects the reward through FestivalManager and empties the box.
 * Clicking any other box, including an empty one, opens the goods-loading window for this box's
 * index, switches an open shop window to storage and closes the festival interface.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FestivalBoxItem : GUIItem, IPointerClickHandler, IEventSystemHandler
{
	[SerializeField]
	private Text priceText;

	[SerializeField]
	private Text emptyText;

	[SerializeField]
	private Text itemCountText;

	[SerializeField]
	private Image itemIcon;

	[SerializeField]
	private Image boxIcon;

	[SerializeField]
	private GameObject boxCap;

	private Item _myItem;

	public void ShowEmpty()
	{
		priceText.transform.parent.gameObject.SetActive(false);
		emptyText.enabled = true;
		boxCap.SetActive(value: false);
		itemIcon.enabled = false;
		itemCountText.enabled = false;
		_myItem = null;
	}

	public void ShowItem(Item item)
	{
		priceText.transform.parent.gameObject.SetActive(true);
		priceText.text = FestivalManager.Instance.GetSellPrice(item).Count.ToString();
		emptyText.enabled = false;
		boxCap.SetActive(value: true);
		itemIcon.enabled = true;
		itemIcon.sprite = item.Data.icon;
		itemCountText.enabled = true;
		itemCountText.text = "x" + item.Count;
		_myItem = item;
	}

	public void ShowCoin(Item item)
	{
		priceText.transform.parent.gameObject.SetActive(true);
		// The price is 90% of base price times count, rounded, but never below 1 or below the
		// count. Base 2 with count 5 gives 9. Base 1 with count 3 gives 2.7, rounded to 3, so the
		// result is 3.
		priceText.text = Mathf.Max(1, Mathf.RoundToInt(item.Data.BasicPrice * 0.9f * (int)item.Count), (int)item.Count).ToString();
		boxCap.SetActive(value: true);
		emptyText.enabled = false;
		itemIcon.enabled = true;
		itemIcon.sprite = item.Data.icon;
		itemCountText.enabled = false;
		_myItem = item;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_myItem != null && _myItem.id == Player.Current.Items.Coins.id)
		{
			FestivalManager.Instance.GetReward(_myItem);
			ShowEmpty();
			return;
		}
		UILoadGoods.Show(_myItem, index);
		if (ShopWindow.instance != null)
		{
			ShopWindow.instance.ForceShowStorage();
		}
		UINewFestivalInterface.Instance.Close(false);
	}
}
