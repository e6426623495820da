/*
 * Plays OffAnim on every target animator when the component is enabled, then OnAnim on all of them
 * when shown.
 */
using UnityEngine;

public class AnimSwitcher : BatchAnimatorBase
{
	public Animator[] Targets;
	public string OffAnim, OnAnim;

	void OnEnable()
	{
		foreach(var _t in Targets)
			_t.Play(OffAnim);
	}

	public override Coroutine Show()
	{
		foreach(var _t in Targets)
			_t.Play(OnAnim);
		return null;
	}
}
