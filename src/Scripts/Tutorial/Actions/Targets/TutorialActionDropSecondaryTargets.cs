/*
 * Keeps only the first entity target, removing the rest from the back, then refreshes camera
 * restrictions and completes. An empty or single-entry list is left as it is.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionDropSecondaryTargets : TutorialAction
{
    public new const string Name = "Targets/DropSecondary";

    protected override void Begin()
    {
        for (var i = Owner.Targets.Count - 1; i > 0; i--)
        {
            Owner.Targets.RemoveAt(i);
        }
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
