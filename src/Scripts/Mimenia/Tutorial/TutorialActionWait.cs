using UnityEngine;

/// <summary>
/// Ставит обучение на паузу
/// </summary>
public class TutorialActionWait : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/Wait";

	/// <summary>
	/// Задержка в секундах
	/// </summary>
	public float Seconds = 1f;

	/// <summary>
	/// Автоматическое имя
	/// </summary>
	/// <returns>Текст заголовка в списках</returns>
	protected override string Autoname()
	{
		// Example: with Seconds = 1 the title ends in " for 1 seconds".
		return base.Autoname() + " for " + Seconds + " seconds";
	}

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
	{
		// Begin returns at once. Completion is left to CompleteDelayed after Seconds.
		CompleteDelayed(Seconds);
	}
}
