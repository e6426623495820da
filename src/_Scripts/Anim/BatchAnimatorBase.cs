/*
 * Base class for group animators. Show starts the animation and returns a coroutine to wait on, or
 * null.
 */
using UnityEngine;

public abstract class BatchAnimatorBase : MonoBehaviour
{
	public abstract Coroutine Show();
	public virtual GameObject[] GetTargets() { return null; }
}
