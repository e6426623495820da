/*
 * Blocks or re-allows game saving for the root tutorial stage that runs this action. A static list
 * holds the stages that are blocking saves. The first entry hooks BlockSave onto Player.CanSave,
 * which forces the flag to false, and removing the last entry unhooks it. Each locked stage also
 * unlocks itself through OnStopEvent, so a stage that stops no longer blocks saving.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialActionSaveAllow : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/SaveAllow";

    public bool IsAllowed;

    private static List<ITutorialStageController> users = new List<ITutorialStageController>(); 
    
	protected override void Begin()
    {
        if (!IsAllowed)
        {
            Lock(Root);
        }
        else
        {
            Unlock(Root);
        }
        
        Complete();
    }

    private static void OnRootComplete(ITutorialStageController _tutorialStageController)
    {
        Unlock(_tutorialStageController);
    }

    private static void Lock(ITutorialStageController _ctrl)
    {
        if (users.Contains(_ctrl)) return;

        if (users.Count == 0)
            Player.CanSave += BlockSave;

        users.Add(_ctrl);
        _ctrl.OnStopEvent += OnRootComplete;
    }

    private static void Unlock(ITutorialStageController _ctrl)
    {
        if (!users.Remove(_ctrl)) return;

        if (users.Count == 0)
            Player.CanSave -= BlockSave;

        _ctrl.OnStopEvent -= OnRootComplete;
    }

    private static void BlockSave(ref bool _canSave)
    {
        _canSave = false;
    }
}
