/*
 * Reorders both the entity targets and the UI targets with one order, using the shared SetTarget
 * sorting, then completes.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionSort : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Targets/Sort";

	public TutorialActionSetTarget.OrderType Order = TutorialActionSetTarget.OrderType.CameraDistance;

	protected override void Begin()
	{
		TutorialActionSetTarget.SortTargets( Owner.Targets, Order );
		TutorialActionSetTarget.SortTargets( Owner.UITargets, Order );
		Complete();
	}
}
