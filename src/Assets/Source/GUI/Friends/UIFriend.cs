/*
 * One friend entry in the friends list: it shows name, level, photo and like count, and lets the
 * player send a letter gift. Init stores the friend and wires the button. RefreshStatus sets
 * greying, the sent icon and likes from the friend's save status and gift history. The bot friend
 * keeps its gift and like state in FireBaseSettings instead of the network data.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;
using Player = Mimenia.SDK.Player;

public class UIFriend : GUIItem
{
	[SerializeField]
	protected Text name;
	[SerializeField]
	protected Text level;
	[SerializeField]
	protected Text likeCount;
	[SerializeField]
	protected RawImage image;
	[SerializeField]
	protected Button sendButton;
	[SerializeField]
	protected GameObject leterSentIcon;
	SocialManager.SocialData myFriend;

	public void Init(SocialManager.SocialData friend)
	{
		myFriend = friend;

		// The bot uses a fixed texture, while real friends load their photo asynchronously into
		// the image.
		if (myFriend.isBot)
			image.texture = UIFriendsInterface.JamesTexture;
		else
			SocialManager.instance.LoadIcon(friend, (photo) =>
			{
				image.texture = photo;
			});

		// OnDisable removes this listener, which lets a pooled item be initialised again after it
		// is re-enabled.
		sendButton.onClick.AddListener(TrySendGift);

		name.text = friend.name;
		level.text = friend.level.ToString();

		RefreshStatus();
	}

	void TrySendGift()
	{
		if (SocialManager.facebookLoggedIn == false && !myFriend.isBot)
		{
			SoaringText.instance.Init("no_internet".Localize());
			return;
		}
		
		if (myFriend.Status == SocialManager.SocialData.SaveStatus.Unavailable)
			return;
		
		// Costs one Letters item. SendGift is handed to Payment.Pay.
		if (UsersMediator.PlayerCreated || myFriend.isBot)
		{
			Payment.Pay(new List<Mimenia.SDK.Items.Item>(){new Mimenia.SDK.Items.Item(Player.Current.Items.Letters.id, 1)}, Mimenia.SDK.Plugins.StatisticTag.PostLetter, SendGift, null, gameObject);
		}
	}

	void SendGift()
	{
		// RefreshStatus runs right away and again through the ApplyGift callback for real friends.
		if (!myFriend.isBot)
			UsersMediator.ApplyGift(myFriend.FaceBookID, UsersMediator.GetPostTag(), true, RefreshStatus);
		else
			FireBaseSettings.Instance.BotHasGift = true;
		RefreshStatus();
	}

	void OnDisable()
	{
		sendButton.onClick.RemoveAllListeners();
	}
	
	void RefreshStatus()
	{
		var stat = myFriend.Status;
		// While this friend's farm is still loading, the entry shows as WaitingForResponse.
		if(Players.ActiveOrLoading.UserId == myFriend.FaceBookID && !Players.ActiveOrLoading.Loaded)
			stat = SocialManager.SocialData.SaveStatus.WaitingForResponse;
		
		image.material = stat == SocialManager.SocialData.SaveStatus.Available ? null : Materials.Get(MaterialType.Grayscale);
		if (stat != SocialManager.SocialData.SaveStatus.Unavailable)
		{
			FriendGift gift = null;
			bool sended;
			if (myFriend.isBot) sended = FireBaseSettings.Instance.BotHasGift;
			else
			{
				gift = myFriend.FindGift(UsersMediator.GetPostTag(SocialManager.player.FaceBookID), false);
				// A gift counts as sent for 86400 seconds after its Date. For example, a gift
				// dated 1000 still blocks sending at 80000.
				sended = gift != null && gift.Date + 24 * 3600 > Mimenia.SDK.Tools.Clocks.UnixTime;
			}
			if (sended)
			{
				sendButton.gameObject.SetActive(false);
				leterSentIcon.SetActive(true);
			}
			else
			{
				sendButton.gameObject.SetActive(true);
				leterSentIcon.SetActive(false);
			}

			// The bot's stored count includes the player's own like, so one is subtracted until
			// the player has liked it.
			RefreshLikes(myFriend.isBot ? FireBaseSettings.Instance.BotIsLiked ? FireBaseSettings.Instance.BotLikeCount : FireBaseSettings.Instance.BotLikeCount - 1 : myFriend.likes.Count);
		}
		else
		{
			sendButton.gameObject.SetActive(false);
			leterSentIcon.SetActive(false);
			likeCount.transform.parent.gameObject.SetActive(false);
		}
	}

	void RefreshLikes(long count)
	{
		likeCount.transform.parent.gameObject.SetActive(true);
		likeCount.text = count.ToString();
	}
}
