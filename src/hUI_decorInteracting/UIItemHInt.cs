/*
 * A clickable item hint built on the decoration hint. Init does nothing for a null item or for
 * coins and hearts. For any other item it opens the window, fills the title, description and one
 * picture entry, and wires a button that shows the item and closes the hint. Clicking the hint
 * itself closes it, and closing hides the extra fields.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIItemHInt : UIDecorHint, IPointerClickHandler
{
    [SerializeField]
    protected Text descriptionText;
    [SerializeField]
    protected Button ShowButton;
    [SerializeField]
    protected Image bg;

    internal void Init(Item myItem)
    {
        if (myItem == null || myItem == Player.Current.Items.Coins || myItem == Mimenia.SDK.Player.Current.Items.Hearts)
            return;

        Open();

        titleText.enabled = true;
        titleText.text = myItem.Name.CapitalLocalize();

        string resultText;Sprite resultImage;
        myItem.Data.GetDecription(ItemDescription.Type.info, out resultText, out resultImage);
        descriptionText.text = resultText;
        descriptionText.enabled = true;
        bg.enabled = true;

        componentsItems.Clear();

        // The list is cleared just before, so the single picture entry at index 0 is filled anew
        // on every Init.
        ShopItemDescriptionPrefab bonusGUIItem = (ShopItemDescriptionPrefab)componentsItems.getElement(0, true);

        bonusGUIItem.Init(resultImage, string.Empty);
        ShowButton.gameObject.SetActive(true);
        // Old listeners are removed so the button shows only the item from the latest Init.
        ShowButton.onClick.RemoveAllListeners();
        ShowButton.onClick.AddListener(() => ShowItem(myItem));
    }

    public override void OnOpen()
    {
        transform.SetAsLastSibling();

        SetPosition();

        // Moves the window itself to the point that SetPosition computed, and brings it to the
        // front with SetAsLastSibling first.
        transform.position = hintTransform.localPosition;

        base.OnOpen();
    }

    void ShowItem(Item item)
    {
        if (item == null) return;
        item.Show();
        Close(false);
    }

    public override void OnClose()
    {
        descriptionText.enabled = false;
        ShowButton.gameObject.SetActive(false);
        bg.enabled = false;
        base.OnClose();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Close(false);
    }
}
