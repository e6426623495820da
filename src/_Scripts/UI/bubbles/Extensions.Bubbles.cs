/*
 * Extension shortcuts that forward icon sprite and bubble-prefab lookups to Bubbles.
 */
using UnityEngine;

public static partial class Extensions
{
	public static Sprite GetSprite(this Icons _icon)
	{
		return Bubbles.GetSprite(_icon);
	}

	public static Bubble BPrefab(this GameObject _prefab)
	{
		return Bubbles.BPrefab(_prefab);
	}
}
