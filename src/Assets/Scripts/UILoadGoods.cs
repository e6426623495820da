/*
 * Lets the player choose how many of one item to put into a festival export box. Show stores the
 * box index and calls SetItem, which opens the window and sets the item. SetItem caps the amount
 * by the festival buy limit and by stock not already placed in other boxes. The up and down
 * buttons, or dropping the dragged item on the load zone, change the count, and SetProgress
 * redraws the bar and sell price. SendOrder writes the result into the festival window's box, or
 * null for zero, and closes.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UILoadGoods : WindowBase
{
	[SerializeField] private Button sendOrder;
	
	[SerializeField] private Button closeButton;
	
	[SerializeField] private Image itemImage;

	[SerializeField] private Text itemForLoadText;
	
	[SerializeField] private Text priceText;
	
	[SerializeField] private Button upButton;
	
	[SerializeField] private Button downButton;
	
	[SerializeField] private StorageProgressBar progressBar;
	
	[SerializeField] private RectTransform loadZone;
	
	public ItemDragger DraggableItem;
	
	private Item currentItem;
	private int _currentCount;
	private int _currentMax;
	/// <summary>
	/// Static box index set by Show; it stays -1 until then.
	/// </summary>
	private static int festivalBox = -1;
	
	public Item StartItem { get; set; }
	
	private void SendOrder()
	{
		if (this.currentItem != null)
		{
			// A zero count sends null so the box is emptied.
			var item = this._currentCount > 0 ? new Item(this.currentItem.id, this._currentCount) : null;
			UINewFestivalInterface.Instance.AddItem(item, festivalBox);
		}
		
		this.Close(false);
	}

	private void Up()
	{
		if (_currentCount < _currentMax)
		{
			_currentCount++;
			SetProgress();
		}
	}

	private void Down()
	{
		if (_currentCount > 0)
		{
			_currentCount--;
			SetProgress();
		}
	}

	private void SetProgress()
	{
		if (this.currentItem != null)
		{
			// Stopping earlier coroutines lets only one bar animation run, so rapid clicks animate
			// toward the latest count.
			StopAllCoroutines();
			StartCoroutine(this.progressBar.CalcCorotuineProgress(_currentCount, this._currentMax));
			this.priceText.text = _currentCount > 0
				? FestivalManager.Instance.GetSellPrice(new Item(this.currentItem.id, this._currentCount)).Count
					.ToString()
				: "0";
		}
		else
		{
			this.progressBar.calcProgress(0, 0);
		}
	}
	
	public void SetItem(Item myItem, bool initSet = false)
	{
		if (!IsOpened)
		{
			this.Open();
		}
		
		this.currentItem = myItem;
		// StartItem changes only on the initial set from Show; later drag-driven SetItem calls
		// keep it for the stock calculation.
		if (initSet) StartItem = myItem;
		
		if (myItem == null)
		{
			SetProgress();
			itemImage.gameObject.SetActive(false);
			return;
		}
		itemImage.gameObject.SetActive(true);
		itemImage.sprite = myItem.Data.icon;
		_currentMax = FestivalManager.Instance.GetMaxBuyCount(myItem.Data);
		var itemInList = UINewFestivalInterface.Instance.ItemInListCount(myItem);
		// The count starts from the item's own Count.
		_currentCount = (int)myItem.Count;
		// The amount already in this box is excluded from stock in use: owning 10, with 7 across
		// boxes of which 3 is this box's StartItem, gives itemInList 4 and a cap of 10 - 4 = 6.
		itemInList = itemInList == 0 ? 0 : itemInList - 
		                                   (StartItem != null && StartItem.id == myItem.id ? StartItem.Count.count : 0);
		if (_currentMax > Player.Current.Items.ItemCount(myItem.id) - itemInList)
			_currentMax = Player.Current.Items.ItemCount(myItem.id) - itemInList;
		progressBar.progress = 0;
		SetProgress();
	}

	private void onDragEnd(PointerEventData eventData)
	{
		if (RectTransformUtility.RectangleContainsScreenPoint(this.loadZone, eventData.position, eventData.pressEventCamera))
		{
			// Free stock is owned minus all boxed plus this box's starting amount; a drop with
			// nothing free is ignored. The same item adds one through Up, and another item
			// replaces the current one.
			var count = Player.Current.Items.ItemCount(DraggableItem.Item.id) -
			            UINewFestivalInterface.Instance.ItemInListCount(DraggableItem.Item) + 
			            (StartItem != null && StartItem.id == DraggableItem.Item.id ? 
				            StartItem.Count.count : 0);
			if (count == 0) return;
			if (DraggableItem.Item == currentItem)
			{
				Up();
			}
			else 
				SetItem(DraggableItem.Item);
		}
	}

	public override void OnOpen()
	{
		DraggableItem.OnDragEnd += this.onDragEnd;
		this.closeButton.onClick.AddListener(()=> Close(false));
		this.sendOrder.onClick.AddListener(SendOrder);
		this.upButton.onClick.AddListener(Up);
		this.downButton.onClick.AddListener(Down);
	}

	public override void OnClose()
	{
		DraggableItem.OnDragEnd -= this.onDragEnd;
		// Closing this window also closes the shop window.
		ShopWindow.instance.Close(false);
		this.sendOrder.onClick.RemoveAllListeners();
		this.closeButton.onClick.RemoveAllListeners();
		this.upButton.onClick.RemoveAllListeners();
		this.downButton.onClick.RemoveAllListeners();
	}

	public static void Show(Item myItem, int box)
	{
		festivalBox = box;
		GUIManager.Instance.GetWindow<UILoadGoods>().SetItem(myItem, true);
	}
}
