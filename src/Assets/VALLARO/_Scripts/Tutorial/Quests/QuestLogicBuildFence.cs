/*
 * Counts progress as the player's houses that have a fence of Data's id, reusing the build quest's
 * matching and completion logic.
 */
using UnityEngine;
using Mimenia.SDK.Fences;

public class QuestLogicBuildFence : QuestLogicBuild
{
	public new const string Name = "Quests/BuildFence";
	public new const string Description = "Построить указанное количество заборов.";


	public override int GetProgress()
	{
		int c = 0;
		foreach (var fence in Mimenia.SDK.Player.Current.Entities.GetEntities(Mimenia.SDK.Entities.EntityCategory.House))
		{
			if (HouseFenceBuilder.Instance.FenceExists(fence.ID, Data.id))
				c++;
		}
		return c;
	}
}
