/*
 * Post window where the player sends letters to friends. It opens only for an EntityPost. OnOpen
 * wires the buttons and subscribes to player, friend and item events, and OnClose undoes each of
 * these. ShowAll rebuilds the pooled list as rows of two friends, and does so again whenever
 * friends reload.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Player = Mimenia.SDK.Player;

public class UIPostInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button inviteButton;
	[SerializeField]
	private PooledScrollPanel friendsPool;
	[SerializeField]
	protected Text lettersCount;
	[SerializeField]
	public Texture2D JamesImage;

	private EntityPost entityPost;

	public override bool Open(EntityBase _entity)
	{
		// Any other entity makes Open return false without opening the window.
		entityPost = _entity as EntityPost;

		if (entityPost == null)
			return false;

		return base.Open(_entity);
	}

	public override void OnOpen()
	{
		base.OnOpen();

		friendsPool.Clear();

		closeButton.onClick.AddListener(() => Close(false));
		Player.OnActiveChanged += PlayerOnOnActiveChanged;

		inviteButton.onClick.AddListener(() =>
		                                {
		                                	// When not logged in, a login is started, and the list
		                                	// is rebuilt through the callback.
		                                	if (!SocialManager.facebookLoggedIn)
		                                		SocialManager.FacebookLogin(ShowAll);
		                                	else
		                                		SocialManager.AppRequest();
		                                });

		Player.Current.Items.ItemUpdatedEventEnd += UpdateLetters;

		entityPost.RefreshBonusLetters();

		ShowAll();

		SocialManager.OnFriendsLoaded += OnLoaded;
	}

	public override void OnClose()
	{
		base.OnClose();
		
		entityPost.RefershBubble();
		
		closeButton.onClick.RemoveAllListeners();
		inviteButton.onClick.RemoveAllListeners();

		Player.OnActiveChanged -= PlayerOnOnActiveChanged;
		SocialManager.OnFriendsLoaded -= OnLoaded;
		Mimenia.SDK.Player.Current.Items.ItemUpdatedEventEnd -= UpdateLetters;
	}

	void OnLoaded(List<SocialManager.SocialData> _socialDatas)
	{
		ShowAll();
	}

	private void PlayerOnOnActiveChanged(Player player)
	{
		Close(false);
	}

	private void ShowAll()
	{
		friendsPool.Clear();

		isLoading = true;
		StopAllCoroutines();
		StartCoroutine(LoadItemCoroutine());
	}

	IEnumerator LoadItemCoroutine()
	{
		List<SocialManager.SocialData[]> friendPairs = new List<SocialManager.SocialData[]>();

		// Friends are packed two per row. Five friends give three rows, and the last row is
		// [fifth, null]; its empty slot is hidden by the row item.
		for (int i = 0; i < SocialManager.friends.Count; ++i)
		{
			if (i % 2 == 0)
				friendPairs.Add(new SocialManager.SocialData[2]);

			friendPairs[i/2][i%2] = SocialManager.friends[i];
		}

		friendsPool.Set(friendPairs);


		// The letter count is refreshed together with the list and again on every item update
		// event.
		lettersCount.text = Player.Current.Items.Letters.Count.ToString();

		yield return null;
		StopAllCoroutines();
		isLoading = false;
	}

	void UpdateLetters(int pid, int pcount, GameObject _object, DisplayType _type, bool _isfirsttime)
	{
		lettersCount.text = Player.Current.Items.Letters.Count.ToString();
	}
}
