/*
 * A shop row that compares the required count of an item with the player's stock and, when it
 * falls short, offers to buy the missing amount for hard currency. Init stores the item, callback
 * and tracking data and then calls CheckEnough, which colours the count and sets up the buy
 * button. After a successful purchase the parent's refresh callback runs so it can redraw the
 * rows.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Player;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuyItemPrefab : ItemPrefab
{
    [SerializeField] protected Text price;
    [SerializeField] protected Button buyItemButton;
    [SerializeField] protected Image okImage;

    protected Item myItem;
    protected int gemPrice;

    protected Action refreshParent;

    [SerializeField] protected Button ImageButton;

    protected StatisticTag myStatisticTag;
    protected GameObject myObject;

    /// <summary>
    /// The image button opens the item hint window for this row's item; without one the row only
    /// logs a warning.
    /// </summary>
    void Awake()
    {
        if (ImageButton == null)
        {
            Debug.LogWarning("нет кнопки " + gameObject.name);
            return;
        }
        ImageButton.onClick.AddListener(() =>
        {
            GUIManager.Instance.GetWindow<UIItemHInt>().Init(myItem);
        });
    }

    /// <summary>
    /// Buys only this row's item, passing the stored statistics tag and object, and refreshes the
    /// parent on success.
    /// </summary>
    protected void BuyItem()
    {
        Payment.PurchaseShortage(new List<Item> { myItem }, myStatisticTag, () =>
        {
            refreshParent.Execute();
        }, null, myObject);
    }

    /// <summary>
    /// With 5 needed and 2 owned, the count reads "2/5" in the bad colour, and the buy button
    /// appears unless the item is a currency and is priced for the 3 missing.
    /// </summary>
    protected virtual void CheckEnough()
    {
        int need = (int)myItem.Count;
        int has = Current.Items.ItemCount(myItem.id);
        bool enough = need <= has;

        countText.color = enough ? GoodColor : BadColor;
        countText.text = has + "/" + need;
        okImage.enabled = enough;
        buyItemButton.gameObject.SetActive(!enough && myItem.Category != ItemCategory.Currency);

        if (!enough)
        {
            // Clearing the listeners first keeps repeated checks from stacking several purchase
            // handlers.
            buyItemButton.onClick.RemoveAllListeners();
            buyItemButton.onClick.AddListener(BuyItem);
            gemPrice = Payment.GetHardPrice(new Item(myItem.id, need - has));
            price.text = gemPrice.ToString();
        }
    }

    /// <summary>
    /// The fields must be set before CheckEnough runs, because it reads myItem.
    /// </summary>
    public virtual void Init(Item item, Action refresh, StatisticTag pStatisticTag, GameObject pObject)
    {
        myObject = pObject;
        myStatisticTag = pStatisticTag;
        refreshParent = refresh;
        myItem = item;
        image.sprite = ItemDatabase.instance[item.id].icon;
        CheckEnough();
    }

    public virtual void Init(QuestInfo quest, Item item, Action<QuestInfo> refresh, StatisticTag pStatisticTag, GameObject pObject)
    {
    }
}
