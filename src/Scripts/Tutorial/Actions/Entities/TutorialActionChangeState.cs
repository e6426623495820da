/*
 * Sets every non-null entity target to NewState and completes. Null entries in the target list are
 * skipped.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionChangeState : TutorialAction
{
    public new const string Name = "Entities/ChangeState";

    public EntityState NewState;

    protected override void Begin()
    {
        foreach (var t in Owner.Targets)
        {
            if (t == null)
                continue;
            t.CurrentEntityState = NewState;
        }
        Complete();
    }
}
