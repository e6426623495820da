/*
 * Sets whether the owning tutorial is weak, which by the description lets the game save while it
 * runs, then completes at once.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionSetWeak : TutorialAction
{
	public const string Name = "Misc/SetWeak";
	public const string Description = "Слабые туториалы не препятствуют сохранению игры.";

	public bool IsWeak = true;

	protected override void Begin()
	{
		Owner.IsWeak = IsWeak;
		Complete();
	}
}
