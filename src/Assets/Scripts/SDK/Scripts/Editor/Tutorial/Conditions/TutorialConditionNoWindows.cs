/*
 * Hands Complete to the GUI manager's queue with the three Ignore flags unchanged; when it runs is
 * decided inside CallInQueue.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionNoWindows : TutorialCondition
{
	public const string Name = "Conditions/NoWindowsOpened";

	public bool IgnoreDrag = true;
	public bool IgnorePopup = true;
	public bool IgnoreRestrictions = true;

	protected override void Begin()
	{
		GUIManager.Instance.CallInQueue(Complete, IgnoreDrag, IgnorePopup, IgnoreRestrictions);
	}
}
