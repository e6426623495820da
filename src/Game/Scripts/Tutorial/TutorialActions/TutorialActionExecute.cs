/*
 * Runs the configured Action's Execute and completes immediately after.
 */
using System;
using Mimenia.SDK.Tutorial;

public class TutorialActionExecute : TutorialAction
{
    public Action Action;
    protected override void Begin()
    {
        Action.Execute();
        Complete();
    }
}
