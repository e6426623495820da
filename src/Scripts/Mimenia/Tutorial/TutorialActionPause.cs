/// <summary>
/// Приостанавливает действие обучения
/// </summary>
public class TutorialActionPause : Mimenia.SDK.Tutorial.TutorialAction
{
	/// <summary>
	/// Only a name constant is declared here; Begin and End come from the base action unchanged.
	/// </summary>
	public const string Name = "Misc/Pause";
}
