/*
 * Recipe-cost bubble that adds a second item icon and reuses ItemBubble's recipe mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReceiptBubble : ItemBubble
{
    public Image ItemIcon;

    internal void Set(int bonus, Sprite coinSprite, Sprite iconSprite)
    {
        ItemIcon.sprite = iconSprite;
        SetReciept(bonus, coinSprite);
    }
}
