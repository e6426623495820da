/*
 * Shows an item's icon with a "have/needed" counter that is red and animated while the player is
 * short. While enabled it listens for global item updates and re-renders when the shown item
 * changes.
 */
using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class IconCountBubble : IconBubble
{
    [SerializeField]
    private Text textCount;

    private Item currentItem;

    void OnEnable()
    {
        PlayerItems.OnGlobalItemsUpdate += OnItemsChanged;
    }

    void OnDisable()
    {
        PlayerItems.OnGlobalItemsUpdate -= OnItemsChanged;
    }

    private void OnItemsChanged(int _id, int _count, GameObject _object, StatisticTag _tag)
    {
        if (currentItem == null)
        {
            return;
        }
        if (_id != currentItem.id)
        {
            return;
        }
        // Null keeps the click action given by the original Set.
        Set(currentItem, null);
    }

    public void Set(Item _item, Action _onConfirm)
    {
        // E.g. holding 2 of 5 shows "2/5" in BadColor with the animation playing; at 5 or more it
        // turns GoodColor and the animation stops.
        Set(_item.Data.icon, _onConfirm, Mimenia.SDK.Player.Current.Items.ItemCount(_item.id) < _item.Count);
        currentItem = _item;

        textCount.text = $"{Mimenia.SDK.Player.Current.Items.ItemCount(_item.id)}/{_item.Count}";
        textCount.color = Mimenia.SDK.Player.Current.Items.ItemCount(_item.id) < _item.Count
            ? ItemPrefab.BadColor
            : ItemPrefab.GoodColor;
    }
}
