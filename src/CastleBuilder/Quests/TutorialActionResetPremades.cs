/*
 * Clears the completion flag of every premade quest listed in Data for the current player, then
 * completes at once.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialActionResetPremades : TutorialAction
{
    public const string Name = "Misc/ResetPremades";
    public TaskData Data;

    protected override void Begin()
    {
        foreach (var quest in Data.PremadeQuests)
            Player.Current.CitizenQuests.ResetCompletionFlag(quest.ComplexID);

        Complete();
    }
}
