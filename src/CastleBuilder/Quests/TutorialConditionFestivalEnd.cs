/*
 * Waits for the quest manager's festival-end event and completes when it fires. When
 * ExecuteIfAlreadyEnded is set and no festival is active, it completes immediately and subscribes
 * to nothing.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialConditionFestivalEnd : TutorialCondition
{
    public const string Name = "Conditions/FestivalEnd";
    public bool ExecuteIfAlreadyEnded;

    protected override void Begin()
    {
        if (ExecuteIfAlreadyEnded && !Player.Current.Quests.IsFestivalActive())
        {
            Complete();
            return;
        }
        CBQuestManager.OnFestivalEnd += OnFest;
    }

    protected override void End()
    {
        // On the early-complete path no handler was added, and removing an absent handler from a
        // C# event does nothing.
        CBQuestManager.OnFestivalEnd -= OnFest;
    }

    void OnFest()
    {
        Complete();
    }
}
