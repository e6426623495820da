/*
 * Points the tutorial at scene objects registered as dynamic targets under a name, waiting for
 * them to appear if needed. Begin clears the owner's targets and subscribes to the DynamicTarget
 * enable and disable events, and each event reruns the scan. A scan that finds matches puts
 * entities into Owner.Targets and plain objects into Owner.UITargets, then completes. With
 * AutoUpdate, End leaves those subscriptions in place so targets keep refreshing until Root stops;
 * TrueEnd then detaches them and hides the floating arrow.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionSetTargetDynamic : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Targets/SetTargetDynamic";

	public StringHashed TargetName = "testTarget";
	public bool WaitToAppear = true;
	public bool ApplyArrow = false;

	[ConditionVisible( "ApplyArrow", "true" )]
	public float ArrowRotation = 0;

	[ConditionVisible( "ApplyArrow", "true" )]
	public Vector3 Side = Vector3.zero;

	public bool AutoUpdate;

	protected override void Begin()
	{
		// Drops a TrueEnd subscription left by an earlier run, so one stop does not run it twice.
		Root.OnStopEvent -= TrueEnd;
		Owner.Targets.Clear();
		Owner.UITargets.Clear();

		GameCamera.UpdateRestrictions();

		DynamicTarget.OnEnabled += CheckTargets;
		DynamicTarget.OnDisabled += ReCheckTargets;

		// Completes at once when no name is set, when matching targets already exist, or when
		// WaitToAppear is off; otherwise the enable event completes the action later.
		if( TargetName.Value == string.Empty || CheckTargets() || WaitToAppear == false )
			Complete();
	}

	protected override void End()
	{
		if( AutoUpdate )
		{
			// The event subscriptions stay alive after completion; TrueEnd removes them when Root
			// stops.
			Root.OnStopEvent += TrueEnd;
			return;
		}

		DynamicTarget.OnEnabled -= CheckTargets;
		DynamicTarget.OnDisabled -= ReCheckTargets;
	}

	private void TrueEnd( ITutorialStageController _tutorialStageController )
	{
		_tutorialStageController.OnStopEvent -= TrueEnd;
		DynamicTarget.OnEnabled -= CheckTargets;
		DynamicTarget.OnDisabled -= ReCheckTargets;

		FloatingGUI.Hide( _tutorialStageController );
	}

	private void CheckTargets( DynamicTarget _dynamicTarget )
	{
		CheckTargets();
	}

	/// <summary>
	/// A disabled target triggers a rescan only if it was in the last found set.
	/// </summary>
	private void ReCheckTargets( DynamicTarget _dynamicTarget )
	{
		if( found != null && found.Contains( _dynamicTarget ) )
			CheckTargets();
	}

	private System.Collections.Generic.List<DynamicTarget> found;

	private bool CheckTargets()
	{
		found = DynamicTarget.Find( TargetName );

		// Hides any arrow from an earlier scan before deciding whether to show a new one.
		FloatingGUI.Hide( Root );

		if( found != null && found.Count > 0 )
		{
			if( ApplyArrow )
			{
				DynamicTarget dt = found.First();
				FloatingGUI.ArrowShow( Root, dt.transform, Side, ArrowRotation );
			}

			Owner.Targets.Clear();
			Owner.UITargets.Clear();

			// Objects with an EntityView become entity targets; all others go to the UI target
			// list.
			foreach( DynamicTarget target in found )
			{
				EntityView view = target.GetComponent<EntityView>();
				if( view != null )
					Owner.Targets.Add( view.Entity );
				else
					Owner.UITargets.Add( target.gameObject );
			}

			GameCamera.UpdateRestrictions();

			Complete();

			return true;
		}

		return false;
	}
}
