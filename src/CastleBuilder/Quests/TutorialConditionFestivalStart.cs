/*
 * Waits for the quest manager's festival-start event and completes when it fires. When
 * ExecuteIfAlreadyStarted is set and a festival is already active, it completes immediately and
 * subscribes to nothing.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialConditionFestivalStart : TutorialCondition
{
    public const string Name = "Conditions/FestivalStart";
    public bool ExecuteIfAlreadyStarted;

    protected override void Begin()
    {
        if (ExecuteIfAlreadyStarted && Player.Current.Quests.IsFestivalActive())
        {
            Complete();
            return;
        }
        CBQuestManager.OnFestivalStart += OnFest;
    }

    protected override void End()
    {
        // On the early-complete path no handler was added, and removing an absent handler from a
        // C# event does nothing.
        CBQuestManager.OnFestivalStart -= OnFest;
    }

    void OnFest()
    {
        Complete();
    }
}
