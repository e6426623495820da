/*
 * Base for sprite pieces on a zone border: each subclass sets itself up in Init for a given side
 * and returns a float.
 */
using UnityEngine;

public abstract class ZoneBorderElement : MonoBehaviour
{
	[SerializeField, HideInInspector]
	protected Transform Trans;
	[SerializeField, HideInInspector]
	public SpriteRenderer Renderer;

	public Arrange ArrangeType;

	public abstract float Init(Side _side);

	/// <summary>
	/// Editor Reset caches the transform and finds a child SpriteRenderer, adding one when none
	/// exists.
	/// </summary>
	protected virtual void Reset()
	{
		Trans = transform;
		Renderer = GetComponentInChildren<SpriteRenderer>();
		if (Renderer == null) Renderer = gameObject.AddComponent<SpriteRenderer>();
	}

	protected T Choose<T>(params T[] _values)
	{
		return _values.GetRandom();
	}

	public enum Side
	{
		BackLeft,
		BackRight,
		FrontRight,
		FrontLeft
	}

	public enum Arrange
	{
		NotChanged,
		Stretch,
		Fit
	}
}
