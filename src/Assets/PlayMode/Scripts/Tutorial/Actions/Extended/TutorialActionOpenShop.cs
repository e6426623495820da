/*
 * Opens the shop window in one of three ways chosen by targetType, then completes at once without
 * waiting for the window to close.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionOpenShop : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Windows/OpenShop";

    [SerializeField] private Type targetType;
    [SerializeField] private int targetIndex;
    
	protected override void Begin()
    {
        switch (targetType)
        {
            case Type.Normal:
                ShopWindow.Show();
                break;
            case Type.Category:
                // targetIndex is narrowed to a byte before it becomes an EntityCategory, so only
                // its low eight bits count; for example, 257 becomes 1.
                ShopWindow.Show((EntityCategory)(byte)targetIndex);
                break;
            case Type.Entity:
                ShopWindow.Show(EntityDatabase.instance[targetIndex]);
                break;
        }

        Complete();
    }

    public enum Type
    {
        Normal,
        Entity,
        Category,
    }
}
