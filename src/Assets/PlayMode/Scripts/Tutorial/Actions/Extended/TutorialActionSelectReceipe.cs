/*
 * Replaces the owner's UI targets with the recipe object for Data, or leaves the list empty and
 * logs a warning when UIFeedBase finds no recipe.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSelectReceipe : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Targets/UISelectReceipe";
    public const string Description = "Указывает рецепт интерфейса в качетсве цели. Окно производства уже должно быть открыто на этот момент";

    public ItemData Data;

    protected override void Begin()
    {
        Owner.UITargets.Clear();

        GameObject receipeObject = UIFeedBase.GetItemObject(Data);
        if (receipeObject == null)
        {
            Debug.LogWarning("No recepie for item found! Abort!");
        }
        else
        {
            Owner.UITargets.Add(receipeObject);
        }

        // Camera restrictions are refreshed in both cases, after the target list has changed.
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
