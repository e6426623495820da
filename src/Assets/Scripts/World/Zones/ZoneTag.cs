/*
 * Ties a marker to an owning Area and runs Apply at start, on Set, and whenever any Area unlocks
 * while an owner is set; it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ZoneTag : MonoBehaviour
{
	[SerializeField] private Area owner;
	public Vector2 Position = new Vector2(0.5f, 0.5f);

	private void Start()
	{
		Apply();
	}

	private void OnEnable()
	{
		Area.OnGlobalUnlocked += OnUnlocked;
	}

	private void OnDisable()
	{
		Area.OnGlobalUnlocked -= OnUnlocked;
	}

	private void OnUnlocked(Area _area, bool _b)
	{
		if (owner != null)
			Apply();
	}

	public void Set(Area _area)
	{
		owner = _area;
		Apply();
	}

	private void Apply()
	{
	}
}
