/*
 * One entry of the friends list, bound to a friend's social data by Init. It shows the name and
 * photo, using the shared static texture for bots, and maps the friend's save status to a
 * mode-switcher mode and a grayscale material. The invite button loads an available friend or
 * requests the profile; the one-shot server-response handler refreshes the icon and loads the
 * friend. A global update on the "gifts" key for this friend refreshes the request badge.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class FriendsIcon : GUIItem
{
	[SerializeField] protected Text name;

	[SerializeField] protected RawImage image;

	[SerializeField] protected Button inviteButton;

	[SerializeField] protected EntityModeSwitcher modeSwitcher;
	
	[SerializeField] private GameObject countPanel;

	[SerializeField] private Text countText;
	
	private SocialManager.SocialData myFriend;

	private static FriendReward _rewards;

	/// <summary>
	/// Инициализация моделей
	/// </summary>
	public void Init(SocialManager.SocialData friend)
	{
		myFriend = friend;
		myFriend.OnServerResponse += CheckResponse;
		if (myFriend.isBot)
		{
			image.texture = UIFriendsInterface.JamesTexture;
		}
		else
		{
			SocialManager.instance.LoadIcon(friend, photo => { image.texture = photo; });
		}
		
		name.text = friend.name;
		RefreshStatus();
		
		// Clearing first keeps a re-initialised list element from stacking click handlers.
		inviteButton.onClick.RemoveAllListeners();
		inviteButton.onClick.AddListener(() =>
		{
			if (myFriend.Status == SocialManager.SocialData.SaveStatus.Available)
			{
				Players.LoadFriend(myFriend);
			}
			else
			{
				// Removing before adding keeps repeated clicks from attaching the response handler
				// more than once.
				myFriend.OnServerResponse -= CheckResponse;
				myFriend.OnServerResponse += CheckResponse;
				if (myFriend.Status == SocialManager.SocialData.SaveStatus.Unknown ||
				    myFriend.Status == SocialManager.SocialData.SaveStatus.Unavailable)
				{
					SocialManager.DownLoadProfile(myFriend);
				}
				else if (myFriend.Status == SocialManager.SocialData.SaveStatus.WaitingForResponse)
				{
					SoaringText.instance.Init("friendLoading");
				}
			}
			RefreshStatus();
		});
	}

	void Awake()
	{
		SocialManager.SocialData.OnGlobalFriendUpdated += OnFriendUpdated;
	}

	void OnDestroy()
	{
		SocialManager.SocialData.OnGlobalFriendUpdated -= OnFriendUpdated;
		if (myFriend != null)
		{
			myFriend.OnServerResponse -= CheckResponse;
		}
	}
	
	private static FriendReward rewards
	{
		get
		{
			// Cached in a static field on first use, so every icon shares one FriendReward
			// instance.
			if (_rewards != null)
			{
				return _rewards;
			}
			_rewards = FriendReward.Instance;
			return _rewards;
		}
	}

	private void RefreshStatus()
	{
		var myStatus = myFriend.Status;
		
		// While the active or loading player is this friend and not yet loaded, the icon is shown
		// as waiting even if the stored status says otherwise.
		if (Players.ActiveOrLoading.UserId == myFriend.FaceBookID && !Players.ActiveOrLoading.Loaded)
		{
			myStatus = SocialManager.SocialData.SaveStatus.WaitingForResponse;
		}
		
		image.material = myStatus == SocialManager.SocialData.SaveStatus.Available ? null : Materials.Get(MaterialType.Grayscale);
		
		if (myStatus == SocialManager.SocialData.SaveStatus.WaitingForResponse)
		{
			modeSwitcher.Mode = 2;
		}
		else
		{
			// Mode mapping: waiting gives 2, available with a collectible reward gives 1,
			// available without one gives 0, any other status gives 3.
			modeSwitcher.Mode = myStatus == SocialManager.SocialData.SaveStatus.Available
				? rewards.CanCollectReward(myFriend.FaceBookID) ? 1 : 0
				: 3;
		}

		if (countPanel != null)
		{
			countPanel.gameObject.SetActive(myFriend != null && myFriend.reqCount > 0);
			if (myFriend != null)
			{
				countText.text = myFriend.reqCount.ToString();
			}
		}
	}
	
	private void CheckResponse(SocialManager.SocialData _socialData, SocialManager.SocialData.SaveStatus _saveStatus)
	{
		// The handler unsubscribes itself, so each request gets one refresh; the friend is loaded
		// only if Player.Current.IsCurrent() holds.
		_socialData.OnServerResponse -= CheckResponse;
		RefreshStatus();
		if (Player.Current.IsCurrent())
		{
			Players.LoadFriend(myFriend);
		}
	}
	
	private void OnFriendUpdated(SocialManager.SocialData _socialData, string pKey,Mimenia.SDK.Networking.ChangeState _state)
	{
		if ("gifts".Equals(pKey) && _socialData != null && _socialData.Equals(myFriend))
		{
			RefreshStatus();
		}
	}
}
