/*
 * Opens the gift window through the GUI manager, then keeps the list of gift items it was given.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;

public class UIGiftInterface : WindowBase
{

    [SerializeField] Animator giftAnim;
    [SerializeField] GUIList items;

    protected IList<Item> gifts;

    void Set(IList<Item> gifts)
    {
        Open();

        this.gifts = gifts;
    }

    public static void Show(IList<Item> gifts)
    {
        GUIManager.Instance.GetWindow<UIGiftInterface>().Set(gifts);
    }
}
