/*
 * Keeps a bubble over the casino that shows the roulette price icon while the player owns at least
 * the price amount of the price item, and hides it otherwise. The check runs when the view is
 * enabled and again whenever the chips item changes; the change handler is removed when the view
 * is disabled.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

public class EntityCasino : Mimenia.SDK.Entities.EntityBase
{
    public EntityCasino()
    {

    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        RefershBubble();
        Player.Items.ItemUpdatedEventEnd += Items_ItemUpdatedEventEnd;
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        Player.Items.ItemUpdatedEventEnd -= Items_ItemUpdatedEventEnd;
    }

    void Items_ItemUpdatedEventEnd(int pId, int pCount, GameObject _object, DisplayType _type, bool _isFirstTime)
    {
        if (Player.Items.Chips.id == pId)
            RefershBubble();
    }

    void RefershBubble()
    {
        var path = GUIManager.Instance.GetWindow<UIRoulette>().Price;
        // Example: a price of 5 with 3 owned hides the bubble, while 5 owned shows it at 1.3 times
        // the object's map height.
        if( (int)path.Count > Player.Items.ItemCount((int)path.id))
            Bubbles.Hide(BubbleNode, "ind");
        else
            Bubbles.ShowCustom(BubbleNode, "ind", new Vector3(0, GetData<ComponentMapObjectData>().MapSize.y, 0) * 1.3f, 2, 
                                     Bubbles.BIcon(path.Data.icon));
    }
}
