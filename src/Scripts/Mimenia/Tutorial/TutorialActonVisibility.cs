using Mimenia.SDK.Entities;

/// <summary>
/// Делает или скрывает выбранные сущности
/// </summary>
public class TutorialActonVisibility : Mimenia.SDK.Tutorial.TutorialAction
{
	/// <summary>
	/// Выбранное имя действия
	/// </summary>
	public const string Name = "Entities/SetVisible";

	/// <summary>
	/// Действие тумблер - по умолчанию скрыть
	/// </summary>
	public bool IsVisible;

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
	{
		// Only entity targets are affected. UI targets are left as they are.
		foreach (EntityBase entity in Owner.Targets)
		{
			if (IsVisible)
			{
				entity.ViewObjectCreate();
			}
			else
			{
				entity.ViewObjectDestroy();
			}
		}

		Complete();
	}
}
