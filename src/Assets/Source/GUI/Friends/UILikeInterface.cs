/*
 * Like panel for the friend whose farm is currently being visited. It closes on each player load
 * and reopens only when the loaded player is not the current one. Init matches the active player's
 * UserId against the friends list, fills in name, level and photo, and then shows either the like
 * button or the like count.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Player = Mimenia.SDK.Player;

public class UILikeInterface : WindowBase
{
	[SerializeField]
	protected Text name;
	[SerializeField]
	protected Text level;
	[SerializeField]
	protected RawImage image;
	[SerializeField]
	protected Text likeCount;
	[SerializeField]
	protected Button likeButton;


	SocialManager.SocialData currentFriend = null;

	protected override void Awake()
	{
		base.Awake();
		// Subscribed in Awake and released in OnDestroy, so it keeps reacting while the window is
		// closed.
		Player.OnAfterLoaded += Player_OnAfterLoaded;
	}

	void Player_OnAfterLoaded(Player player, bool isFirstLoad)
	{
		Close(false);
		if (!player.IsCurrent())
			Open();
	}

	void OnDestroy()
	{
		Player.OnAfterLoaded -= Player_OnAfterLoaded;
	}

	public override void OnOpen()
	{
		base.OnOpen();

		likeCount.transform.parent.gameObject.SetActive(false);
		Init();

		// Reloading the friends list calls Init again, which picks up fresh friend data.
		SocialManager.OnFriendsLoaded += OnLoaded;
	}

	public override void OnClose()
	{
		base.OnClose();
		likeButton.onClick.RemoveAllListeners();
		SocialManager.OnFriendsLoaded -= OnLoaded;
	}

	void OnLoaded(List<SocialManager.SocialData> _socialDatas)
	{
		Init();
	}

	private void Init()
	{
		currentFriend = null;
		// If several entries share the ID, the last one wins. With no match, the window closes.
		foreach (var item in SocialManager.friends)
		{
			if (item.FaceBookID == Player.Active.UserId)
				currentFriend = item;
		}

		if (currentFriend == null)
		{
			Close(false);
			return;
		}

		if (currentFriend.isBot)
			image.texture = UIFriendsInterface.JamesTexture;
		else
			SocialManager.instance.LoadIcon(currentFriend, photo =>
			{
				image.texture = photo;
			});

		likeButton.onClick.AddListener(LikeFarm);

		name.text = currentFriend.name;
		level.text = currentFriend.level.ToString();
		
		// Real friends report asynchronously whether the current user has already liked them.
		if (currentFriend.isBot)
			RefreshLikePanel(FireBaseSettings.Instance.BotIsLiked);
		else
			currentFriend.GetLike(Player.Current.UserId, RefreshLikePanel);
	}

	private void RefreshLikePanel(bool isLiked)
	{
		if (isLiked == false)
		{
			likeCount.transform.parent.gameObject.SetActive(false);
			likeButton.gameObject.SetActive(true);
		}
		else
		{
			likeButton.gameObject.SetActive(false);
			// Unlike the friend list entry, the bot count is shown unchanged here, because this
			// path runs only once the bot has been liked.
			RefreshLikeCount(currentFriend.isBot
				? FireBaseSettings.Instance.BotLikeCount
				: currentFriend.likes.Count);
		}
	}

	void RefreshLikeCount(long count)
	{
		likeCount.transform.parent.gameObject.SetActive(true);
		likeCount.text = count.ToString();
	}

	void LikeFarm()
	{
		if (currentFriend.isBot)
		{
			FireBaseSettings.Instance.BotIsLiked = true;
			RefreshLikePanel(FireBaseSettings.Instance.BotIsLiked);
		}
		else
		{
			if (!UsersMediator.PlayerCreated)
			{
				SoaringText.instance.Init("no_internet".Localize());
				return;
			}

			// After the like is set, the panel is refreshed by asking again rather than assuming
			// success.
			UsersMediator.SetLike();
			currentFriend.GetLike(Player.Current.UserId, RefreshLikePanel);
		}
	}
}
