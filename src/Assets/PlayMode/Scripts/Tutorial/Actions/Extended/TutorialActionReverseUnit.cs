/*
 * Sets Reverted to IsReversed on the UnitAppearance of each scene and UI target that has one, then
 * completes.
 */
using UnityEngine;

public class TutorialActionReverseUnit : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Visual/ReverseUnit";

    public bool IsReversed = true;
    
	protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            UnitAppearance appear = target.GetViewComponent<UnitAppearance>();
            if (appear != null)
                appear.Reverted = IsReversed;
        }

        foreach (var target in Owner.UITargets)
        {
            // For UI targets, only the object itself is searched for the component.
            UnitAppearance appear = target.GetComponent<UnitAppearance>();
            if (appear != null)
                appear.Reverted = IsReversed;
        }

        Complete();
    }
}
