using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Закрывает окна диалогов
/// </summary>
public class TutorialStageDialogClose : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/DialogClose";
	public const string Description = "Скрывает окно диалогов.";

	/// <summary>
	/// Закрывает окна в плавном режиме
	/// </summary>
	[NonSerialized]
	public bool Weak;

	/// <summary>
	/// На старте
	/// </summary>
	protected override void Begin()
	{
		// Both the bubble for this Root and the interface panel are closed.
		BubbleDialog.Hide(this.Root);
		// Weak is not serialized, so it is false unless set from code. It selects the smooth
		// closing mode.
		UITutorialInterface.Hide(Weak);

		Complete();
	}
}
