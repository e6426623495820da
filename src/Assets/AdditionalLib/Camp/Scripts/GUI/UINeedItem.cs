/*
 * Shows purchase windows that list the items the player needs and let them pay for whatever is
 * missing. UINeedBuyItem fills itemsList with BuyItemPrefab rows, and gives each row a callback
 * that redraws the whole list. It makes the OK button look active only when the player already
 * holds every required count. UIDefaultNeedItem adds localized title and body text, plus an OK
 * action that closes the window and passes the item list to Payment.Pay. UINeedBuyItemWithPicture
 * adds serialized picture and text fields, and subclasses supply their locale keys through two
 * virtual methods.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class UIDefaultNeedItem : UINeedBuyItem
{
    public Text title;
    public Text text;

    /// <summary>
    /// Starts as an empty list so that SetItems can run before Set assigns one. Set replaces it
    /// with the caller's list, and both SetItems and the OK action read that list.
    /// </summary>
    private IList<Item> _items = new List<Item>();
    /// <summary>
    /// Keeps the previous OK handler so it can be removed before a new one is added. Without this,
    /// each repeated Set would add another handler, and one click would call Payment.Pay once per
    /// handler.
    /// </summary>
    private UnityEngine.Events.UnityAction _okAction;
    /// <summary>
    /// Opens the window first, then stores the statistic tag and object that the rows and the
    /// payment call reuse.
    /// </summary>
    public void Set(IList<Item> items, Payment.EventHandler onPayAccepted, Payment.EventHandler onPayDeclined, string titleTag, string textTag, StatisticTag pStatisticTag, GameObject pObj)
    {
        Open();

        myTag = pStatisticTag;
        myObj = pObj;

        title.text = Language.Get(titleTag);
        text.text = Language.Get(textTag);

        if (_okAction != null) okButton.onClick.RemoveListener(_okAction);
        // The closure reads _items when the button is clicked, not when it is created. It
        // therefore pays for the list assigned below, or for whatever list has replaced it by
        // then.
        _okAction = () =>
        {
            Close();
            Payment.Pay(_items, myTag, onPayAccepted, onPayDeclined, myObj);
        };
        okButton.onClick.AddListener(_okAction);

        closeButton.onClick.AddListener(() =>
        {
            if (onPayDeclined != null) onPayDeclined();
        });

        _items = items;

        SetItems();
        CheckButtonActive(items);
    }

    /// <summary>
    /// Rebuilds the rows from _items. Each row's callback calls this method again, so any row that
    /// invokes its callback redraws the whole list.
    /// </summary>
    public void SetItems()
    {
        // k fills list slots in order. Each slot is cast with as to BuyItemPrefab, so a slot of
        // any other type becomes null and the Init call throws.
        int k = 0;
        itemsList.Clear();

        foreach (Item item in _items)
        {
            (itemsList.getElement(k++) as BuyItemPrefab).Init(item, () => { SetItems(); }, myTag, myObj);
        }
    }
}

public class UINeedBuyItem : UINeedItem
{
    /// <summary>
    /// Stores the tag and object before drawing, because every row and its redraw callback reuse
    /// them. The window opens only if it is closed, so a redraw started by a row does not reopen
    /// it.
    /// </summary>
    public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj, IFriendHelpTarget helpTarget = null)
    {
        myObj = pObj;
        myTag = pTag;

        if (!IsOpened)
            Open();

        int k = 0;
        itemsList.Clear();

        foreach (Item item in items)
        {
            (itemsList.getElement(k++) as BuyItemPrefab).Init(item, () => { SetItems(items, myTag, myObj); }, myTag, myObj);
        }

        CheckButtonActive(items);
    }

    /// <summary>
    /// The OK look is active only if every item's required Count is at most what the player holds.
    /// For example, needing 3 wood and 2 stone while holding 5 and 1 gives true, then false, so the
    /// result is inactive. An empty list leaves it active.
    /// </summary>
    protected void CheckButtonActive(IList<Item> items)
    {
        bool isActive = true;
        foreach (Item item in items)
        {
            // Count is cast to int before the comparison, which drops any fractional part.
            int needCount = (int)item.Count;
            int playerHave = Player.Current.Items.ItemCount(item.id);
            isActive &= (needCount <= playerHave);
        }

        // Every ImageToggle on the OK button gets the same state. The Button's own interactable
        // flag is not changed here.
        foreach (ImageToggle imageToggle in okButton.GetComponents<ImageToggle>())
        {
            imageToggle.Active = isActive;
        }
    }
}

/// <summary>
/// Adds an optional picture and a localized title and description. The keys come from
/// LocaleKeyTitle and LocaleKeyDescription, which return empty strings unless a subclass overrides
/// them.
/// </summary>
public class UINeedBuyItemWithPicture : UINeedBuyItem
{
    [SerializeField]
    protected Image image;
    [SerializeField]
    protected Sprite sprite;
    [SerializeField]
    protected Text titleText;
    [SerializeField]
    protected Text descriptionText;

    public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj, IFriendHelpTarget helpTarget = null)
    {
        base.SetItems(items, pTag, pObj);
    }

    protected virtual string LocaleKeyTitle()
    {
        return string.Empty;
    }

    protected virtual string LocaleKeyDescription()
    {
        return string.Empty;
    }

    private void SetCurrentTitleAndImage()
    {
        if (sprite != null)
        {
            image.sprite = sprite;
        }
        else
        {
            // When there is no sprite, the image's grandparent object is hidden, so the whole
            // enclosing frame disappears, not just the image.
            image.transform.parent.parent.gameObject.SetActive(false);
        }

        if (titleText != null)
        {
            titleText.text = Language.Get(LocaleKeyTitle());
        }

        if (descriptionText != null)
        {
            descriptionText.text = Language.Get(LocaleKeyDescription());
        }
    }
}
