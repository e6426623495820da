/*
 * Base MonoBehaviour for tweens driven by a coroutine. PlayForward and PlayReverse choose the step
 * function and start the routine only when none is running. The routine waits for the end of the
 * frame, then calls the step once per frame until the step reports completion, and then raises
 * onFinished with the direction. Stop, reset and disabling all mark the tween done, and subclasses
 * supply the two steps and ApplyValue.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class Tweener : MonoBehaviour
{
    public delegate void EventHandler(bool direction);

    public EventHandler onFinished;

    public delegate bool TweenEventHandler();

    protected TweenEventHandler tweenFunc;

    public bool done { get; protected set; }
    public bool direction { get; protected set; }


    #region Initialisation

    protected virtual void Awake()
    {
        done = true;
        direction = false;
    }

    #endregion


    protected virtual void OnDisable()
    {
        done = true;
    }

    public virtual void ResetToBeginning()
    {
        direction = false;
        this.Stop();
    }

    public virtual void SetToFinished()
    {
        direction = true;
        this.Stop();
    }

    public virtual void PlayForward()
    {
        direction = true;
        tweenFunc = TweenForward;

        // When a tween is already running, only the direction and step function change, so the
        // running loop turns around without a restart.
        if (done && gameObject.activeInHierarchy)
        {
            StartCoroutine(TweenRoutine());
        }
    }

	public virtual void PlayReverse()
	{
		direction = false;
		tweenFunc = TweenReverse;
		
		if (done && gameObject.activeInHierarchy)
		{
			StartCoroutine(TweenRoutine());
		}
	}
	
	protected abstract bool TweenForward();

    protected abstract bool TweenReverse();

	
	protected virtual IEnumerator TweenRoutine()
	{
		done = false;

		yield return new WaitForEndOfFrame();

		// Stop and OnDisable set done, which ends this loop on its next check.
		while (!done)
		{
			if (tweenFunc())
			{
				done = true;

				if (onFinished != null)
				{
					onFinished(direction);
				}
				yield break;
			}

			yield return null;
		}
	}	

    public virtual void Stop()
    {
        done = true;

        StopAllCoroutines();
    }

    public abstract void ApplyValue();
}
