/*
 * Base for screen transitions: subclasses supply the coroutine, and StartTransition activates the
 * hidden object before starting it, because Unity cannot start a coroutine on an inactive object.
 */
using System.Collections;
using UnityEngine;

public abstract class ScreenTransition: MonoBehaviour
{
	public delegate void EventHandler();

	protected new GameObject gameObject;

	public bool done { get; protected set; }

	protected abstract IEnumerator TransitionRoutine(EventHandler onSwap);

	protected virtual void Awake()
	{
		gameObject = base.gameObject;
		gameObject.SetActive(false);
	}

	public void StartTransition(EventHandler onSwap)
	{
		if(!gameObject.activeSelf)
			gameObject.SetActive(true);

		StopCoroutine(TransitionRoutine(onSwap));
		StartCoroutine(TransitionRoutine(onSwap));
	}
}
