/*
 * When the root is a quest's action list, marks its orders complete and stops them, stops the
 * actions, then completes itself.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionAbandon : TutorialAction
{
	public const string Name = "Quests/Abandon";

	protected override void Begin ()
	{
		var action = Root as QuestActions;
		if (action != null)
		{
			if (action.Orders != null)
			{
				action.Orders.IsComplete = true;
				action.Orders.Stop();
			}
			action.Stop();
		}
		Complete();
	}
}
