/*
 * Creates an item object from Item at Position and completes at once; the editor label adds the
 * item's name and count when both are set.
 */
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Items;
using UnityEngine;

public class TutorialActionSpawnItem : TutorialAction
{
	public const string Name = "Misc/SpawnItem";

	public Item Item;

	[VectorPositioner]
	public Vector3 Position;

	protected override string Autoname()
	{
		return base.Autoname() + ( Item != null && Item.Data != null ? " " + Item.Data.name + " x " + Item.Count : string.Empty );
	}

	protected override void Begin()
	{
		ItemObject.Create( Item, Position );
		Complete();
	}
}
