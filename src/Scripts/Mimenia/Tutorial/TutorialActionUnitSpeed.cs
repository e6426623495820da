/*
 * Sets Speed on the TownUnit of every tutorial target, covering entity views and UI objects alike,
 * then completes immediately.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Устанавливает юнитам скорость
/// </summary>
public class TutorialActionUnitSpeed : TutorialAction {
	public const string Name = "Misc/UnitSetSpeed";

	public float Speed = 1f;

	protected override void Begin() {
		foreach (EntityBase e in Owner.Targets) {
			Apply(e.ViewGameObject);
		}

		foreach (GameObject e in Owner.UITargets) {
			Apply(e);
		}

		Complete();
	}

	private void Apply(GameObject _object) {
		// A null object or one without TownUnit is skipped silently.
		TownUnit unit = _object != null ? _object.GetComponent<TownUnit>() : null;

		if (unit == null) {
			return;
		}

		unit.Speed = Speed;
	}
}
