/*
 * Keeps a badge on the friends button showing the sum of reqCount over all friends. The sum is
 * recomputed after a player load and whenever any friend's "gifts" key changes; the Awake
 * subscriptions are removed in OnDestroy. A click opens the friends window when Player.FBAvailible
 * is set, otherwise it shows a soaring-text message built from Player.FBLevel.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class FriendsButton : MonoBehaviour
{
	private Button _button;
	
	[SerializeField]
	private GameObject countPanel;
	[SerializeField]
	private Text countText;
	
	private void Awake()
	{
		if (_button == null)
		{
			_button = GetComponent<Button>();
		}
		
		_button.onClick.AddListener(OpenFriends);
		Player.OnAfterLoaded += Player_OnAfterLoaded;
		SocialManager.SocialData.OnGlobalFriendUpdated += OnGlobalGiftsChanged;

	}

	private void Player_OnAfterLoaded(Player arg1, bool arg2)
	{
		RefreshGiftCount();
	}

	private void OnDestroy()
	{
		Player.OnAfterLoaded -= Player_OnAfterLoaded;
		_button.onClick.RemoveAllListeners();
		SocialManager.SocialData.OnGlobalFriendUpdated -= OnGlobalGiftsChanged;
	}

	private void OpenFriends()
	{
		if (Player.FBAvailible)
		{
			UIFriendsInterface.Show();
		}
		else
		{
			SoaringText.instance.Init(Player.FBLevel, 0f);
		}
	}
	
	private void OnGlobalGiftsChanged(SocialManager.SocialData pFriend, string pKey,Mimenia.SDK.Networking.ChangeState _state)
	{
		if ("gifts".Equals(pKey))
		{
			RefreshGiftCount();
		}
	}

	private void RefreshGiftCount()
	{
		int count = 0;
		foreach (SocialManager.SocialData friend in SocialManager.friends)
		{
			count += friend.reqCount;
		}
		// The badge hides at zero but the text is still written, so it is current when the badge
		// reappears.
		countPanel.gameObject.SetActive(count > 0);
		countText.text = count.ToString();
	}
}
