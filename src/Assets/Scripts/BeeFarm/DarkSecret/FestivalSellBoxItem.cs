/*
 * One box in the festival purchase panel. ShowItem shows an unbought item with its buy price and
 * count, and passes a bought item to ShowEmpty, which shows a grayscale icon with a check mark. A
 * click tries to buy the held item through FestivalManager and, on success, switches the box to
 * the bought look. Empty boxes hold no item, so clicks on them do nothing.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FestivalSellBoxItem : GUIItem, IPointerClickHandler, IEventSystemHandler
{
	[SerializeField]
	private Text priceText;

	[SerializeField]
	private Text itemCountText;

	[SerializeField]
	private Image itemIcon;

	[SerializeField]
	private Image okIcon;

	[SerializeField]
	private Image boxIcon;

	[SerializeField]
	private GameObject boxCap;

	private FestivalManager.ItemFlagged _myItem;

	public void ShowEmpty(Sprite itemSprite)
	{
		priceText.transform.parent.gameObject.SetActive(false);
		itemIcon.sprite = itemSprite;
		itemIcon.material = Materials.Get(MaterialType.Grayscale);
		boxCap.SetActive(value: false);
		okIcon.enabled = true;
		itemCountText.enabled = false;
		_myItem = null;
	}

	public void ShowItem(FestivalManager.ItemFlagged item)
	{
		if (item.IsBought)
		{
			ShowEmpty(item.Data.icon);
			return;
		}
		priceText.transform.parent.gameObject.SetActive(true);
		priceText.text = FestivalManager.Instance.GetBuyPrice(item).Count.ToString();
		// Clears the grayscale material that a previous ShowEmpty may have left.
		itemIcon.material = null;
		itemIcon.sprite = item.Data.icon;
		boxCap.SetActive(value: true);
		okIcon.enabled = false;
		_myItem = item;
		itemCountText.enabled = true;
		itemCountText.text = "x" + item.Count;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_myItem == null)
		{
			return;
		}
		if (FestivalManager.Instance.Buy(_myItem, false))
		{
			ShowEmpty(_myItem.Data.icon);
		}
	}
}
