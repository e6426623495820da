/*
 * Starts the current player's festival through the quest manager, then completes at once without
 * waiting.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialActionFestivalStart : TutorialAction
{
    public const string Name = "CB/FestivalStart";

    protected override void Begin()
    {
        Player.Current.Quests.StartFestival();
        Complete();
    }
}
