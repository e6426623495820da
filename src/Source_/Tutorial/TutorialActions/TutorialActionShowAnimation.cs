/*
 * Opens the training animation window with the chosen animation and completes when that window
 * closes.
 */
using Mimenia.SDK.GUI;
using UnityEngine;

public class TutorialActionShowAnimation : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/ShowAnimation";
	public const string Description = "Открывает окно с анимацией.";

	protected override string Autoname()
	{
		return string.Format("Show Animation: {0}", typeAnim );
	}

	[Tooltip("Тип анимации")]
	public TraningAnimationEnum typeAnim = TraningAnimationEnum.SowFields;
	public bool CanSkip = false;

	protected override void Begin()
	{
		UITraningAnimation window = GUIManager.Instance.GetWindow<UITraningAnimation>();
		window.PlayAnim( typeAnim, CanSkip );
		// Completion waits for the close event instead of happening in Begin.
		window.OnThisClosed += Complete;
	}

	protected override void End()
	{
		UITraningAnimation window = GUIManager.Instance.GetWindow<UITraningAnimation>();
		// Unsubscribing stops a later close of the same window from completing this action again.
		window.OnThisClosed -= Complete;
	}
}
