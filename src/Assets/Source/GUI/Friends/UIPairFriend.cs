/*
 * Pooled scroll row that shows up to two friends. Data holds the pair array, and OnShow enables
 * and fills one UIFriend per non-null slot, hiding the rest.
 */
using UnityEngine;
using Mimenia.SDK.SocialPlatforms;


public class UIPairFriend : GUIItem, IPooledScrollPanelItem
{
	[SerializeField]
	private UIFriend[] friendItems;

	SocialManager.SocialData[] friendPair;

	public object Data
	{
		get { return friendPair; }
		// A value that is not a SocialData array throws InvalidCastException.
		set { friendPair = (SocialManager.SocialData[])value; }
	}

	GameObject IPooledScrollPanelItem.gameObject
	{
		get { return gameObject; }
	}

	Transform IPooledScrollPanelItem.transform
	{
		get { return transform; }
	}

	public void OnShow()
	{
		if (friendPair == null)
			return;

		// friendPair is indexed by slot, so it needs at least as many entries as friendItems.
		for (int i = 0; i < friendItems.Length; i++)
		{
			if (friendPair[i] != null)
			{
				friendItems[i].gameObject.SetActive(true);
				friendItems[i].Init(friendPair[i]);
			}
			else friendItems[i].gameObject.SetActive(false);
		}
	}

	public void OnHide()
	{
	}
}
