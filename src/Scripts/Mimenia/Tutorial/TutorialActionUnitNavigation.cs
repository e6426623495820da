/// <summary>
/// Отключает- или включает навигацию для целе
/// </summary>
public class TutorialActionUnitNavigation : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/UnitNavigationMode";

	/// <summary>
	/// Включить - или выключить
	/// </summary>
	public bool UseNavigator = true;

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
	{
		foreach (Mimenia.SDK.Entities.EntityBase e in Owner.Targets)
		{
			// Entities without a view object are skipped. Only objects carrying a TownUnit are
			// changed.
			if (e.ViewObject == null)
			{
				continue;
			}

			TownUnit unit = e.ViewObject.GetComponent<TownUnit>();

			if (unit != null)
			{
				unit.MoveAroundWithNavigator = UseNavigator;
			}
		}

		// UI targets are scanned too, since they can also carry a TownUnit.
		foreach (UnityEngine.GameObject e in Owner.UITargets)
		{
			TownUnit unit = e.GetComponent<TownUnit>();

			if (unit != null)
			{
				unit.MoveAroundWithNavigator = UseNavigator;
			}
		}

		Complete();
	}
}
