using System.Collections;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Ждет пока у первого таргета завершиться анимация
/// </summary>
public class TutorialActionWaitForAnim : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Visual/WaitForAnim";

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
	{
		// Only the first Animator found is awaited. Entity targets are checked before UI targets.
		foreach (EntityBase entity in Owner.Targets)
		{
			Animator animator = entity.GetViewComponentInChildren<Animator>();

			if (animator != null)
			{
				StartCoroutine(WaitForAnim(animator));
				return;
			}
		}

		foreach (GameObject go in Owner.UITargets)
		{
			Animator animator = go.GetComponentInChildren<Animator>();

			if (animator != null)
			{
				StartCoroutine(WaitForAnim(animator));
				return;
			}
		}

		// No Animator on any target: the action completes at once.
		Complete();
	}

	/// <summary>
	/// Ждет конца проигрывания анимации
	/// </summary>
	/// <param name="_anim">Аниматор</param>
    /// <returns>Ветка корутины</returns>
	private IEnumerator WaitForAnim(Animator _anim)
	{
	    yield return null;
		// The state is read one frame after Begin, and only from layer 0.
		AnimatorStateInfo state = _anim.GetCurrentAnimatorStateInfo(0);

	    // Waits out the rest of the current loop. Example: length 2 s, normalizedTime 1.25 → 2 ×
	    // (1 − 0.25) = 1.5 s.
	    yield return new WaitForSeconds(state.length*(1 - (state.normalizedTime%1)));

		Complete();
	}
}
