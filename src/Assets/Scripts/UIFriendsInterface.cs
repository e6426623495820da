/*
 * Friends window that fills a GUIList with one FriendsIcon per entry of SocialManager.friends.
 * Element i is reused and re-initialised from the i-th friend. OnOpen subscribes to player
 * changes, which close the window, and to friends-loaded, which rebuilds the list. OnClose removes
 * both subscriptions and the close listener. The Facebook row hides once logged in, and the add
 * button sends an app request or first logs in and re-runs Init. Awake publishes the serialized
 * bot icon to a static texture read by FriendsIcon.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Mimenia.SDK.SocialPlatforms.SocialManager;

public class UIFriendsInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button facebookButton;
	[SerializeField]
	private Button addButton;

	[SerializeField]
	private GUIList friendsList;

	[SerializeField] private Texture2D JamesIcon;
	
	[SerializeField]
	private ScrollRect scrollRect;
	
	public static Texture2D JamesTexture;

	private void Init()
	{
		// Hidden when already logged in; after a login the callback re-runs Init, which hides it.
		facebookButton.transform.parent.gameObject.SetActive(!facebookLoggedIn);

		facebookButton.onClick.RemoveAllListeners();

		facebookButton.onClick.AddListener(()=> 
		{
			if (facebookLoggedIn)
				facebookButton.transform.parent.gameObject.SetActive(false);
			else
				FacebookLogin(Init);
		});
		addButton.onClick.RemoveAllListeners();
		addButton.onClick.AddListener(()=>
		{
			if (facebookLoggedIn)
				AppRequest();
			else
				FacebookLogin(Init);
		});
		var list = friends;

		var i = 0;
		foreach (var socialData in list)
		{
			var newFriend = (FriendsIcon)this.friendsList.getElement(i++, true);
			newFriend.Init(socialData);
		}
	}

	public FriendsIcon GetFriend(string _fbid)
	{
		// Relies on element order matching friend order, which Init keeps by filling element i
		// from the i-th friend.
		var i = friends.IndexOf(t => t.FaceBookID == _fbid);
		return (FriendsIcon) friendsList.entries.Get(i);
	}
	public void ScrollToBegin()
	{
		// A normalized horizontal position of 0 scrolls the list to its left edge.
		scrollRect.horizontalNormalizedPosition = 0f;
	}

	//Static
	public static void Show()
	{
		GUIManager.Instance.GetWindow<UIFriendsInterface>().Open();
	}

	public override void OnOpen()
	{
		Player.OnActiveChanged += PlayerOnOnActiveChanged;
		// Added on every open and removed in OnClose, so only one close listener is active.
		this.closeButton.onClick.AddListener(()=> Close());
		Init();
		OnFriendsLoaded += OnLoaded;
	}

	private void OnLoaded(List<SocialManager.SocialData> _socialDatas)
	{
		 Init();
	}

	private void PlayerOnOnActiveChanged(Player player)
    {
        this.Close();
    }

	public override void OnClose()
    {
        Player.OnActiveChanged -= PlayerOnOnActiveChanged;
        this.closeButton.onClick.RemoveAllListeners();
        OnFriendsLoaded -= OnLoaded;
    }

    protected override void Awake()
    {
        JamesTexture = JamesIcon;
        Player.OnAfterLoaded += Player_OnAfterLoaded;
    }

    private void Player_OnAfterLoaded(Player player, bool isFirst)
    {
	    
    }

    private void OnDestroy()
    {
	    Player.OnAfterLoaded -= Player_OnAfterLoaded;
    }
}
