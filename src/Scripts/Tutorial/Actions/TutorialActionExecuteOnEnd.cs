/*
 * Registers a tutorial to run when the root tutorial stops. A static map keeps one pending
 * tutorial per root controller, and a later registration for the same root replaces the earlier
 * one. The static stop handler unsubscribes itself, removes the entry and starts the stored
 * tutorial.
 */
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionExecuteOnEnd : TutorialAction
{
    public new const string Name = "Misc/ExecuteOnEnd";
    public new const string Description = "Выполняет указанный туториал по завершении данного. Особенность в том, что выполнение происходит даже если туториал прерывается на полпути, позволяя очистить какие-то временные изменения";

    public Tutorial Actions;

    private static readonly Dictionary<ITutorialStageController, Tutorial> Registered = new Dictionary<ITutorialStageController, Tutorial>();

    protected override void Begin()
    {
        // Unsubscribing before subscribing keeps a single handler even if the action runs more
        // than once for the same root.
        Root.OnStopEvent -= ExecuteOnStop;
        Root.OnStopEvent += ExecuteOnStop;

        Registered[Root] = Actions;
        Complete();
    }

    private static void ExecuteOnStop(ITutorialStageController _tutorialStageController)
    {
        _tutorialStageController.OnStopEvent -= ExecuteOnStop;
        Tutorial tutorial;
        if (Registered.TryGetValue(_tutorialStageController, out tutorial))
        {
            Registered.Remove(_tutorialStageController);
            // The entry is removed before Begin runs, so the stored tutorial is started once per
            // registration.
            tutorial.Begin();//note: не убирать!
        }
        else
            Registered.Remove(_tutorialStageController);
    }
}
