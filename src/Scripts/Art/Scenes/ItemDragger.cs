/*
 * UI icon, parented under the UILoadGoods window, that follows the mouse while an item is dragged.
 * Init builds a one-unit item and hides the icon if the item has no data. Otherwise it shows the
 * item's icon at the cursor and starts a coroutine that moves it every frame. Releasing the left
 * mouse button, or a direct OnPointerUp call, ends the drag, hides the icon and raises OnDragEnd.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDragger : MonoBehaviour
{
    public Item Item { get; set; }
    public bool IsDrag { get; set; }
    protected Canvas myCanvas;

    protected void Awake()
    {
        transform.SetParent(GUIManager.Instance.GetWindow<UILoadGoods>().transform);
        myCanvas = UIMainInterface.MainInterface.myCanvas;
    }

    public void Init(int itemId, PointerEventData pointerEventData)
    {
        Item = new Item(itemId, 1);
        gameObject.SetActive(Item.Data != null);
        if (Item.Data == null)
        {
            return;
        }

        Vector3 pos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out pos);
        transform.position = pos;

        var img = gameObject.GetComponent<Image>();
        img.sprite = Item.Data.icon;
        img.transform.localScale = Vector3.one;

        IsDrag = true;
        StartCoroutine(OnDrag(pointerEventData));
    }

    public System.Action<PointerEventData> OnDragEnd;

    public virtual IEnumerator OnDrag(PointerEventData eventData)
    {
        // Yields first, so movement starts on the frame after Init. Moving to the last sibling
        // keeps the icon drawn above the window's other children.
        while (IsDrag)
        {
            yield return null;
            transform.SetAsLastSibling();

            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out pos);

            transform.position = myCanvas.transform.TransformPoint(pos);

            if (!Input.GetMouseButton(0)) OnPointerUp(eventData);
        }
    }

    /// <summary>
    /// The IsDrag check makes repeated calls harmless, so OnDragEnd fires once per drag.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (IsDrag)
        {
            IsDrag = false;
            gameObject.SetActive(false);
            if (OnDragEnd != null) OnDragEnd(eventData);
        }
    }
}
