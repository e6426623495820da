using Mimenia.SDK.GUI;

/// <summary>
/// Закрывает окно UI
/// </summary>
public class TutorialActionUIClose : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/CloseWindow";

	/// <summary>
	/// Выбирает цель для закрытия. может быть null
	/// </summary>
	public WindowBase Target;

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
	{
		// Что возможно закрыть текущее окно
		if (Target == null) {
			// A null Target closes every window. A set Target is closed only if it is open.
			GUIManager.Instance.CloseAllWindows(true);
		} else if (Target.IsOpened) {
			Target.Close(false);
		}

		Complete();
	}
}
