/*
 * Draggable icon in the feed panel. One Init overload sets it up from a recipe, showing the item
 * icon, the stock count and a level lock. The other sets it up as the basket, with myId set to -1.
 * Enabling it delays its animation according to its index. Drag events play and stop that
 * animation and refresh the count, and a pointer release with no drag opens a hint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Item prefab to drag and drop in DropZone
/// </summary>
public class SowItemPrefab : DragItemPrefab
{    
    [SerializeField]
    protected Transform itemCountTransform;

    [SerializeField]
    protected Animator sowItemAnim;

    [System.NonSerialized]
    public ItemCraftData receipeCraftData;
    /// <summary>
    /// Id of the recipe's first component, or -1 when the recipe has none.
    /// </summary>
    private int resId;

    [SerializeField]
    private Image lockImage;

    #region Messages
    protected void OnEnable()
    {
        SetStartPosition();
        StartCoroutine(AnimDelay());
    }

    IEnumerator AnimDelay()
    {
        if (sowItemAnim != null)
            sowItemAnim.speed = 0;
        yield return null;
        // Stagger delay that grows more slowly for later icons. Index 0 gives 0 s, index 2 gives
        // 0.24 − 0.04 = 0.2 s, and index 4 gives 0.48 − 0.16 = 0.32 s.
        float t = 0.12f * index - 0.02f * index*index/2;
        yield return new WaitForSeconds(t);
        if (sowItemAnim != null)
            sowItemAnim.speed = 1;
    }

    protected override void ShowHint()
    {
        if (receipeCraftData == null)
            return;
        if (showHint)
        {
            // Factory and farm icons show a recipe hint. Other categories show an item hint for
            // the component.
            if (category == EntityCategory.Factory || category == EntityCategory.Farm)
                GUIManager.Instance.GetWindow<UIReceipeHint>().Init(receipeCraftData);
            else
                GUIManager.Instance.GetWindow<UIItemHInt>().Init(new Item(ItemDatabase.instance[resId], 0));
        }
    }

    protected void HideHint()
    {
        GUIManager.Instance.GetWindow<UIReceipeHint>().Close(false);
    }

    private void OnDisable()
    {
        if (lockImage != null)
            lockImage.enabled = false;
    }

    #endregion

    #region Logic
    
    public void Init(ItemCraftData receipe, EntityCategory category, bool _active = true)
    {
        receipeCraftData = receipe;

        sowItemAnim.CrossFade("Stop", 0);

        image.transform.localPosition = Vector3.zero;
        this.category = category;

        myId = receipe.Item.id;
        // resId must be set before comId. Animals and yards display the component they consume,
        // while other categories display the recipe's product.
        resId = receipe.Components.Count > 0 ? receipe.Components.First().id : -1;
        int comId = (category == EntityCategory.Animal || category == EntityCategory.Yard) ? resId : myId;
        var lItemData = ItemDatabase.instance[comId];
        image.sprite  = ItemDatabase.instance[comId].icon;
        SetStartPosition();

        // Locked above the player's level: the icon shows the required level in place of a count,
        // is disabled and is shown discolored.
        if (lItemData.Recipe.Level > Player.Current.level)
        {
            Active = false;
            needLevelText.text = lItemData.Recipe.Level.ToString();
            needLevelText.gameObject.SetActive(true);
            itemCountTransform.gameObject.SetActive(false);
            if (lockImage != null)
                lockImage.enabled = true;
            Discolor(false);
        }
        else
        {
            countText.text = Player.Current.Items.ItemCount(comId).ToString();
            countText.transform.parent.gameObject.SetActive(true); //Item count
            if (lockImage != null)
                lockImage.enabled = false;
            needLevelText.gameObject.SetActive(false);
            itemCountTransform.gameObject.SetActive(true);
            Active = _active;
            Discolor(_active);
        }
    }

    public void Init(Sprite basket, EntityCategory category, bool _active = true)
    {
        receipeCraftData = null;
        SetStartPosition();
        itemCountTransform.gameObject.SetActive(false);
        Discolor(_active);
        image.transform.localPosition = Vector3.zero;
        image.sprite = basket;
        this.category = category;
        // myId -1 marks the basket. OnBeginDrag's myId > 0 check keeps the basket from playing the
        // drag animation.
        myId = -1;
        needLevelText.gameObject.SetActive(false);
        Active = _active;
    }
    #endregion

    #region Event Triggers
    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (Active && myId > 0)
            sowItemAnim.CrossFade("Play", 0);
        HideHint();
        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        sowItemAnim.CrossFade("Stop", 0);
        base.OnEndDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        int comId = myId;
        // Farm items refresh their stock count on every drag frame, so the count stays current
        // while sowing consumes items.
        if (Active && category == EntityCategory.Farm)
        {
            comId = (category == EntityCategory.Animal || category == EntityCategory.Yard) ? resId : myId;
            countText.text = Player.Current.Items.ItemCount(comId).ToString();
        }

        base.OnDrag(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        // The hint opens only when the press ended without a drag (isDrug false).
        if (!isDrug)
            ShowHint();
        base.OnPointerUp(eventData);
    }
    #endregion
}
