/*
 * IPet is a component that holds a pet's sprite and name. UITamePets shows a pet together with the
 * items needed to tame it. Init copies the item list, rebinds OK to close and pay, and rebinds
 * close to close and decline. It then draws the rows and sets the OK button's look.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class IPet : MonoBehaviour
{
    [SerializeField]
    public Sprite Image;
    [SerializeField]
    public string Name;
}

public class UITamePets : UINeedQuestItem
{

    [SerializeField] private Image petImage;
    [SerializeField] private Text petName;
    
    
    public void Init(Sprite _petAvatar, string _petName, List<Item> _items, Payment.EventHandler onPayAccepted, Payment.EventHandler onPayDeclined, StatisticTag pTag, GameObject pObject)
    {
        myTag = pTag;
        myObj = pObject;

        petImage.sprite = _petAvatar;

        petName.text = Language.Get(_petName);

        // All listeners are cleared before new ones are added, so repeated Init calls do not stack
        // handlers on either button.
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() =>
        {
            Close();
            Payment.Pay(items, myTag, onPayAccepted, onPayDeclined, myObj);
        });

        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            Close();
            if (onPayDeclined != null) onPayDeclined();
        });

        // Copies the list, so later changes to the caller's list do not change what gets paid for.
        items = new List<Item>();
        items.AddRange(_items);

        RefreshItems();

        CheckButtonActive(items);
    }

    /// <summary>
    /// Redraws the rows. Each row's callback calls this method again, which redraws the whole list.
    /// </summary>
    private void RefreshItems()
    {
        int k = 0;
        itemsList.Clear();

        foreach (Item item in items)
        {
            (itemsList.getElement(k++) as BuyItemPrefab).Init(item, () => { RefreshItems(); }, myTag,myObj);
        }
    }
    
    /// <summary>
    /// Pays with no callbacks, so neither the accept nor the decline handler given to Init runs on
    /// this path.
    /// </summary>
    public override void OkButtonClick()
    {
        Payment.Pay(items, myTag, null, null, myObj);
    }
    
}
