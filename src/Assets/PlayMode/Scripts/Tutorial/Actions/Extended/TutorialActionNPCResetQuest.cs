/*
 * Clears the quest of each target that is an EntityCitizen by passing null to GiveQuest, skips all
 * other targets, then completes at once.
 */
using UnityEngine;

public class TutorialActionNPCResetQuest : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/NPCResetQuest";

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            EntityCitizen entityCitizen = target as EntityCitizen;

            if (entityCitizen == null)
                continue;

            entityCitizen.GiveQuest(null);
        }

        Complete();
    }
}
