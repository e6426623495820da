using UnityEngine;
using Mimenia.SDK.Items;

public class FeedItem : MonoBehaviour
{
	/// <summary>
	/// Must be assigned in the inspector; Init puts the item's icon here.
	/// </summary>
	[SerializeField]
	private SpriteRenderer feedItemSprite;

	//set item from shop here
	public void Init(Item item)
	{
		feedItemSprite.sprite = item.Data.icon;
	}
}
