/*
 * Completes when any citizen among the owner's targets that has a quest reports a sale through
 * OnSold. Begin collects the citizens from the targets and subscribes to them, and End
 * unsubscribes. With no targets, no citizens or no quests it completes at once so the tutorial
 * moves on.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionCitizenQuestDone : TutorialCondition
{
    #region Constants

    [SkipRename]
    public const string Name = "Conditions/QuestDoneCitizen";

    #endregion

    #region Fields/Properties

    List<EntityCitizen> citizens;

    #endregion

    #region Methods

    protected override void Begin()
    {
        if (Owner.Targets.Count == 0)
        {
            Debug.LogError("No targets selected. Can't select a quest");
            Complete();
            return;
        }
        citizens = new List<EntityCitizen>();
        // Non-citizen targets are skipped, and the list is filled in reverse target order.
        for (int i = Owner.Targets.Count - 1; i >= 0; i--)
        {
            var citizen = Owner.Targets[i] as EntityCitizen;
            if (citizen != null)
            {
                citizens.Add(citizen);
            }
        }
        if (citizens.Count == 0)
        {
            Debug.LogError("No customers selected! Aborting!");
            Complete();
        }
        else
        {
            bool hasAnyQuest = false;
            foreach (EntityCitizen citizen in citizens)
            {
                // Only citizens that have a quest are subscribed.
                if (citizen.Quest != null)
                {
                    citizen.OnSold += citizen_OnSold;
                    hasAnyQuest = true;
                }
            }
            if (!hasAnyQuest)
            {
                Complete();
            }
        }
    }

    void citizen_OnSold(EntityCitizen arg1, QuestInfo arg2)
    {
        Complete();
    }

    protected override void End()
    {
        // citizens is null when Begin returned early with no targets, or after a previous End.
        if (citizens == null)
        {
            return;
        }
        // Unsubscribing citizens that were never subscribed has no effect.
        foreach (EntityCitizen citizen in citizens)
        {
            citizen.OnSold -= citizen_OnSold;
        }
        citizens = null;
    }

    #endregion
}
