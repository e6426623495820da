/*
 * Full-screen fade used as a screen transition: the canvas alpha is tweened up, the swap callback
 * runs while the screen is fully covered, then the alpha tweens back down and the object hides
 * itself.
 */
using System.Collections;
using UnityEngine;

public class BlackoutScreenTransition: ScreenTransition
{
	public static BlackoutScreenTransition instance;
	CanvasGroup canvasGroup;
	FloatLinearTweener alphaTweener;

	protected override void Awake()
	{
		base.Awake();

		instance = this;
		canvasGroup = GetComponent<CanvasGroup>();

		alphaTweener = gameObject.AddComponent<FloatLinearTweener>();
		alphaTweener.Set(0, 0, 1, 2.5f, 1.5f, value =>
		{
			canvasGroup.alpha = value;
		});
		alphaTweener.ResetToBeginning();

		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		instance = null;
	}

	protected override IEnumerator TransitionRoutine(EventHandler onSwap)
	{
		done = false;

		alphaTweener.PlayForward();
		while(alphaTweener.value < 1)
			yield return null;

		yield return null;

		if(onSwap != null)
			onSwap();

		yield return null;

		// Set before the fade-out, so a caller waiting on done resumes while the screen is still
		// covered.
		done = true;

		alphaTweener.PlayReverse();
		while(alphaTweener.value > 0)
			yield return null;

		gameObject.SetActive(false);
	}
}
