/*
 * Window for selling part of one stored item stack or some copies of one entity. Init picks the
 * target and a starting amount. Up and Down change the amount within 1..owned, and SaleItem
 * removes the goods and pays coins. Only one of selectedItem and selectedEntity is non-null at a
 * time, and every method branches on that. Button listeners are added in OnOpen and removed in
 * OnClose. Closing the window reopens UINewStorage.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISaleItem : WindowBase
{

    [SerializeField]
    private Button saleButton;
    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private Text itemForLoadText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Button upButton;
    [SerializeField]
    private Button downButton;
    [SerializeField]
    private Button closeButton;

    /// <summary>
    /// Set in Awake to the latest instance that woke up.
    /// </summary>
    public static UISaleItem Instance;

    private Item selectedItem;
    private EntityData selectedEntity;

    /// <summary>
    /// Number of entity copies chosen for sale. Item sales keep their amount in selectedItem.Count.
    /// </summary>
    private int entityCount;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public override void OnOpen()
    {
        saleButton.onClick.AddListener(SaleItem);
        upButton.onClick.AddListener(Up);
        downButton.onClick.AddListener(Down);
        // Listeners are added on every open. OnClose removes all of them, so repeated opens do not
        // stack handlers.
        closeButton.onClick.AddListener(() => { this.Close(); });
    }

    public override void OnClose()
    {
        saleButton.onClick.RemoveAllListeners();
        upButton.onClick.RemoveAllListeners();
        downButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        GUIManager.Instance.GetWindow<UINewStorage>().Open();
    }

    public void Init(Item item)
    {
        itemImage.sprite = item.Data.icon;

        double maxCount = Player.Current.Items.ItemCount(item.id);
        // Starts at half the stack, rounded down, or 1 for a single item. Owning 7 starts at 3,
        // and owning 0 gives 0.
        double sellCount = (maxCount == 1) ? 1 : Math.Truncate(maxCount / 2);

        itemForLoadText.text = string.Format("{0}/{1}", sellCount, maxCount);
        priceText.text = (sellCount * item.Data.BasicPrice).ToString();

        selectedEntity = null;
        selectedItem = item;
        // Writes the chosen amount into the Count of the Item passed in. Up, Down and SaleItem
        // read it from there.
        selectedItem.Count = (int)sellCount;
    }

    public void Init(EntityData entity)
    {
        selectedEntity = entity;
        selectedItem = null;

        itemImage.sprite = entity.icon;

        double maxCount = Player.Current.Entities.GetEntitiesInStorage(entity.id).Count;
        double sellCount = 1;

        itemForLoadText.text = string.Format("{0}/{1}", sellCount, maxCount);
        priceText.text = GetEntityPriceCoin().ToString();

        selectedItem = null;
        selectedEntity = entity;
        entityCount = 1;
    }

    private void Up()
    {
        if (selectedItem != null)
        {
            // Raises the amount only while it is below the owned count. The owned count is read
            // again on each click.
            if ((int)selectedItem.Count < Player.Current.Items.ItemCount(selectedItem.id))
            {
                selectedItem.Count++;
                itemForLoadText.text = string.Format("{0}/{1}", selectedItem.Count, Player.Current.Items.ItemCount(selectedItem.id));
                priceText.text = ((int)selectedItem.Count * selectedItem.Data.BasicPrice).ToString();
            }
        }
        else if (selectedEntity != null)
        {
            int maxCount = Player.Current.Entities.GetEntitiesInStorage(selectedEntity.id).Count;
            if (entityCount < maxCount)
            {
                entityCount++;
                itemForLoadText.text = string.Format("{0}/{1}", entityCount, maxCount);
                priceText.text = (entityCount * GetEntityPriceCoin()).ToString();
            }
        }
    }

    private void Down()
    {
        if (selectedItem != null)
        {
            // The item amount never drops below 1 through this button.
            if ((int)selectedItem.Count > 1)
            {
                selectedItem.Count--;
                itemForLoadText.text = string.Format("{0}/{1}", selectedItem.Count, Player.Current.Items.ItemCount(selectedItem.id));
                priceText.text = ((int)selectedItem.Count * selectedItem.Data.BasicPrice).ToString();
            }
        }
        else if (selectedEntity != null)
        {
            int maxCount = Player.Current.Entities.GetEntitiesInStorage(selectedEntity.id).Count;
            if (entityCount > 1)
            {
                entityCount--;
                itemForLoadText.text = string.Format("{0}/{1}", entityCount, maxCount);
                priceText.text = (entityCount * GetEntityPriceCoin()).ToString();
            }
        }
    }

    private int GetEntityPriceCoin()
    {
        if (selectedEntity == null)
        {
            return 0;
        }

        // SellPrice returns an Item that gives a currency and an amount. Either way, 75% of its
        // value is paid out in coins.
        Item item = selectedEntity.SellPrice(Player.Active);

        if (item.id == Player.Current.Items.Coins.id)
        {
            // Coin prices are scaled directly. 10 coins becomes Math.Round(7.5), which is 8, and 5
            // coins becomes 4.
            return (int)Math.Round((int)(item.Count) * 0.75);
        }

        // Other currencies are converted through their BasicPrice before the 75% factor.
        // BasicPrice 3 times count 4 gives 12, and 12 * 0.75 is 9.
        return (int)Math.Round(item.Data.BasicPrice * (int)(item.Count) * 0.75);
    }

    private void SaleItem()
    {
        if (selectedItem != null)
        {
            // Removes the chosen amount of the item, then adds coins equal to the amount times
            // BasicPrice, with no 75% reduction.
            Player.Current.Items.RemoveItem(selectedItem, this.gameObject, StatisticTag.STORAGE_SALE);
            Player.Current.Items.AddItem(Player.Current.Items.Coins.id, (int)selectedItem.Count * selectedItem.Data.BasicPrice, this.gameObject, StatisticTag.STORAGE_SALE);
        }
        else if (selectedEntity != null)
        {
            // Entities are removed one call per copy. The coin payout uses the 75% unit price
            // times entityCount.
            for (int i = 0; i < entityCount; i++)
            {
                Player.Current.Entities.RemoveEntityFromStorage(selectedEntity);
            }
            Player.Current.Items.AddItem(Player.Current.Items.Coins.id, entityCount * GetEntityPriceCoin(), this.gameObject, StatisticTag.STORAGE_SALE);
        }
        this.Close();
    }

}
