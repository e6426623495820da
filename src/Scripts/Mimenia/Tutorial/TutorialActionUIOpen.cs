using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;

/// <summary>
/// Открывает окно UI
/// </summary>
public class TutorialActionUIOpen : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Windows/OpenWindow";

	/// <summary>
	/// Задержка открытия окна
	/// </summary>
	[SerializeField, Tooltip("Задержка открытия окна")]
	private float delay;

	/// <summary>
	/// Выбирает тип UI окна
	/// </summary>
	[TypeSerialisedFilter(typeof(WindowBase), false)]
	public TypeSerialized Target;

	/// <summary>
	/// Если задано - для сущности первой цели обучения
	/// </summary>
	public bool OpenForTarget;

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
	{
		// Если передали что-то валидное
		if (Target != null)
		{
			// Получаем окно
			WindowBase wnd = GUIManager.Instance.GetWindow(Target);

			// Если требуется задержка
			if (delay > 0)
			{
                // Если открывает окно для интегрированного в сиквенс контента
                if (OpenForTarget)
                {
                    // With a delay, the open is scheduled through CallTimeout and then queued in
                    // GUIManager.
                    UIMainInterface.MainInterface.CallTimeout(() =>
                    {
                        // Owner.Targets.First() is read when the queued call runs, so it sees the
                        // targets as they are then.
                        GUIManager.Instance.CallInQueue(() => { wnd.Open(Owner.Targets.First()); });
                    }, delay);

                }
                else
                    UIMainInterface.MainInterface.CallTimeout(() =>
                    {
                        GUIManager.Instance.CallInQueue(() => { wnd.Open(); });
                    }, delay);
			}
			else
			{
                // Если открывает окно для интегрированного в сиквенс контента
                if (OpenForTarget)
                    wnd.Open(Owner.Targets.First());
                else
                    wnd.Open();
			}
		}

		// Completion never waits for a delayed open. A null Target just completes.
		Complete();
	}
}
