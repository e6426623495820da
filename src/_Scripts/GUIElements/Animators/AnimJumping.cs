/*
 * Plays a cartoon hop on a transform: a quick squash, a sine-shaped rise and fall along the jump
 * offset, then a wobbling settle. When looped, it repeats after a random pause. OnEnable restores
 * the scale captured in Awake before starting, so a hop cut short by disabling does not leave a
 * distorted base scale.
 */
using System.Collections;
using UnityEngine;

using Random = UnityEngine.Random;

public class AnimJumping : PopOnEnable
{
	public float JumpHeight = 0.8f;
	public bool JumpInLocalSpace = true;
	protected Vector3 baseScale;

	protected virtual void Awake()
	{
		baseScale = TransformTarget.localScale;
	}

	protected override void OnEnable()
	{
		TransformTarget.localScale = baseScale;
		base.OnEnable();
		StartCoroutine(JumpAnimation (TransformTarget, (JumpInLocalSpace?TransformTarget.up:Vector3.up) * JumpHeight, true, baseScale));
	}

	public static IEnumerator JumpAnimation (Transform _obj, float _height, bool _isLooped = true, Vector3? _baseScale = null)
	{
		return JumpAnimation(_obj, Vector3.up * _height, _isLooped, _baseScale);
	}
	public static IEnumerator JumpAnimation (Transform _obj, Vector3 _jumpOffset, bool _isLooped = true, Vector3? _baseScale = null)
	{
		// A random start delay keeps many jumpers from hopping in sync.
		yield return new WaitForSeconds (Random.Range (0.1f, 2f));
		Vector3 baseScale = _baseScale.HasValue ? _baseScale.Value : _obj.localScale;
		do {
			TweenScaleMulti twn = TweenScaleMulti.Begin(_obj.gameObject, 0.15f, baseScale,
				Vector3.one, 
				new Vector3 (1.05f, .95f, 1.05f)
				);
			// Polls the tween's enabled flag to wait until the squash has finished.
			while (twn.enabled)
				yield return null;
			TweenScaleMulti.Begin(_obj.gameObject, 0.3f, baseScale,
				new Vector3(1.05f, .95f, 1.05f), 
				new Vector3 (.9f, 1.15f, .9f),
				new Vector3 (.95f, 1.1f, .95f)
				);

			float time = 0;
			Vector3 pos = _obj.localPosition;
			// Time advances by 1.5 per second, so the arc lasts about 0.67 s. Sin over 0..π goes
			// from 0 up to 1 and back, which gives a full jump height at the midpoint.
			while (time <= 1)
			{
				_obj.localPosition = pos + _jumpOffset * Mathf.Sin (time * Mathf.PI);
				time += Time.deltaTime * 1.5f;
				yield return null;
			}
			// Snaps back to the exact start position, because the last frame can leave the object
			// slightly off the ground line.
			_obj.localPosition = pos;

			twn = TweenScaleMulti.Begin(_obj.gameObject, 0.6f, baseScale,
				new Vector3(1.05f, .95f, 1.05f), 
				new Vector3 (1.09f, .88f,  1.09f), 
				new Vector3 (0.98f, 1.05f, 0.98f),
				Vector3.one
				);
			while (twn.enabled)
				yield return null;

			if (_isLooped)
				yield return new WaitForSeconds (Random.Range (1f, 4f));
		} while (_isLooped);
	}
}
