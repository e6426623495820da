/*
 * Empties the tutorial's entity targets, its UI targets or both. It then calls
 * GameCamera.UpdateRestrictions, as the other target-editing actions do, and completes.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionClearTarget : TutorialAction
{
    public new const string Name = "Targets/Clear";
    public new const string Description = "Сбрасывает список целей.";

    public bool ClearEntities = true;
    public bool ClearUIs = true;

    protected override void Begin()
    {
        if (ClearEntities)
            Owner.Targets.Clear();
        if (ClearUIs)
            Owner.UITargets.Clear();
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
