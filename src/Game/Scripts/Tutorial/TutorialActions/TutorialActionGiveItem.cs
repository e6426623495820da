/*
 * Adds or removes the configured items for the player, tagging the change as quest-related, and
 * completes. The view object of the first live entity target is passed as the source object.
 * Failing that, the first non-null UI target is passed, and the source stays null when neither
 * exists.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionGiveItem : TutorialAction
{
    public new const string Name = "Player/Items";

    [SerializeField, Tooltip("Отображение предметов при начислении")]
    private DisplayType Display;

    [Tooltip("Если истина - предметы добавятся игроку. Ложь - отнимутся")]
    public bool AddMode = true;
    [Tooltip("Предметы. Игнорируются любые ограничения или нехватка")]
    public Item[] Items = new Item[1];

    protected override void Begin()
    {
        GameObject obj = null;
        foreach (var t in Owner.Targets)
        {
            if (t != null && t.ViewObject != null)
            {
                obj = t.ViewGameObject;
                break;
            }
        }
        if (obj == null)
        {
            foreach (var t in Owner.UITargets)
            {
                if (t != null)
                {
                    obj = t;
                    break;
                }
            }
        }
        if (AddMode)
        {
            // Adding uses ProcessMethod.NoCheck and the chosen Display mode for the item popup.
            Player.Current.Items.AddItems(Items, obj, StatisticTag.QUEST, ProcessMethod.NoCheck, Display);
        }
        else
        {
            var removeItems = new Item[Items.Length];

            // Removal is capped at the amount owned. Asking to remove 10 of an item the player
            // holds 3 of removes 3, so the request never exceeds the stock.
            for (var i = removeItems.Length - 1; i >= 0; i--)
            {
                removeItems[i] = new Item(Items[i].id, Mathf.Min((int) Items[i].Count, Player.Current.Items.ItemCount(Items[i].id)));
            }

            Player.Current.Items.RemoveItems(removeItems, obj, StatisticTag.QUEST);
        }
        Complete();
    }
}
