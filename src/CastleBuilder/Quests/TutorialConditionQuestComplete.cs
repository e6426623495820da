/*
 * Completes once a given quest is finished. If the quest is already complete, it finishes at once;
 * otherwise it finishes when the quest manager reports completion of an actions order whose owner
 * is that quest.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialConditionQuestComplete : TutorialCondition
{
    public const string Name = "Conditions/OnQuestComplete";
    public QuestData Quest;
    public bool ExecuteIfAlreadyComplete = true;
    public bool ExecuteAfterComplete = true;

    protected override string Autoname()
    {
        return base.Autoname() + ((Quest != null) ? ": " + Quest.name : string.Empty);
    }

    protected override void Begin()
    {
        // With no quest assigned, the condition passes immediately instead of waiting.
        if (Quest == null)
        {
            Complete();
            return;
        }

        if (ExecuteIfAlreadyComplete && Player.Current.Quests.IsComplete(Quest))
        {
            Complete();
        }
        else if (ExecuteAfterComplete)
        {
            // If the quest is not yet complete and ExecuteAfterComplete is false, nothing is
            // subscribed and this condition never completes by itself.
            CBQuestManager.OnQuestComplete += CheckComplete;
        }
    }

    protected override void End()
    {
        CBQuestManager.OnQuestComplete -= CheckComplete;
    }

    void CheckComplete(QuestActionsOrder _questActionsOrder)
    {
        if (_questActionsOrder.OwnerQuest == Quest)
            Complete();
    }
}
