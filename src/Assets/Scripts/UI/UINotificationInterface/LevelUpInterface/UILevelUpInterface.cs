/*
 * Level-up window. On open it records the player's level, lists that level's basic rewards and
 * fills a panel with everything the level brings. On close it takes the reward, may post to
 * Facebook and clears both pools. TryClose blocks closing while canClose is false; OnOpen sets it
 * false, and only the close button, the take-reward button or SetClose set it back. When Facebook
 * is available, the login state decides which buttons show: a login button until the player
 * connects, then the share checkbox and the take-reward button.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.GUI;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

using System.Linq;
public class UILevelUpInterface : WindowBase
{
    [SerializeField]
    Button takeRewardButton;
    [SerializeField]
    Button fbButton;
    [SerializeField]
    CheckBoxButton checkBoxButton;
    [SerializeField]
    GroupLayoutPool newItemPanel;
    [SerializeField]
    Text levelText;
    [SerializeField]
    GroupLayoutPool rewardItems;
    [SerializeField]
    GameObject sharePanel;
    [SerializeField]
    Animator topAnimator;
    [SerializeField]
    Button closeButton;
    /// <summary>
    /// Static, so it keeps the last shown level across instances; ShareWithFriend posts this value.
    /// </summary>
    static int _currentLevel = 0;


    bool canClose = true;
    public void SetClose()
    {
        canClose = true;
        topAnimator.Play("start_levelup");
    }

    protected override bool TryClose()
    {
        return canClose;
    }


    protected override void Awake()
    {
        base.Awake();

        // The login callback calls AdjustFacebookButton, which refreshes the buttons from the new
        // login state.
        fbButton.onClick.AddListener(delegate { SocialManager.FacebookLogin(AdjustFacebookButton); });
        closeButton.onClick.AddListener(delegate () { canClose = true; Close(); });

        takeRewardButton.onClick.AddListener(delegate () { canClose = true; Close(); });


    }

    void AdjustFacebookButton()
    {
        bool isConnected = SocialManager.facebookLoggedIn;
        fbButton.gameObject.SetActive(!isConnected);
        checkBoxButton.transform.parent.gameObject.SetActive(isConnected);
        // The checkbox starts ticked once connected, so closing shares by default unless the
        // player unticks it.
        checkBoxButton.Active = isConnected;
        takeRewardButton.gameObject.SetActive(isConnected);
    }

    void OnEnable()
    {
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, gameObject);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameCamera.Disallow(this);
    }

    void Init()
    {
        _currentLevel = Player.Current.level;
        var data = PlayerExperience.BasicReward(Player.Current.level);
        int i = 0;
        foreach (var item in data)
        {
            var p = rewardItems.getElement(i, true, true).GetComponent<ItemPrefab>();
            p.Init(item.id, item.Count.ToString());
            i++;
        }
        checkBoxButton.transform.parent.gameObject.SetActive(false);
        if (Player.FBAvailible) AdjustFacebookButton();
        else {
            fbButton.gameObject.SetActive(false);
            checkBoxButton.transform.parent.gameObject.SetActive(false);
            takeRewardButton.gameObject.SetActive(true);
        }
        // The close button follows the login button: without Facebook, or once logged in, only
        // take-reward is left to close the window.
        closeButton.gameObject.SetActive(fbButton.gameObject.activeSelf);

        var news = EntityDatabase.GetNews(_currentLevel);

        List<EntityData> newEntities = news.NewEntities;
        List<ItemData> newItems = news.NewReceipes;
        List<EntityDatabase.NewsReport.EntityCapacity> incCapacity = news.IncreasedCapacity;

        // k is shared by all four loops, so new entities, unlocked entities, recipes and capacity
        // tiles fill consecutive pool slots.
        int k = 0;
        foreach (EntityData entity in newEntities)
        {
            var p = newItemPanel.getElement(k, true, true).GetComponent<NewItemsPrefab>();
            p.InitEntity(entity.id);
            k++;
        }
        foreach (var entity in news.Unlocked)
        {
            var p = newItemPanel.getElement(k, true, true).GetComponent<NewItemsPrefab>();
            p.InitEntity(entity.EntityData.id);
            k++;
        }


        foreach (var item in newItems)
        {
            // Currency and uncategorised recipes get no tile and do not advance k.
            if (item.Category == ItemCategory.Currency || item.Category == ItemCategory.None) continue;

            var p = newItemPanel.getElement(k, true, true).GetComponent<NewItemsPrefab>();
            p.InitItem(item.id);
            k++;
        }

        foreach (var entity in incCapacity)
        {
            var p = newItemPanel.getElement(k, true, true).GetComponent<NewItemsPrefab>();
            p.Init(entity.Entity.id, entity.Count);
            k++;
        }

        levelText.text = _currentLevel.ToString();
    }

    public void ShareWithFriend()
    {
        if (!Player.FBAvailible)
            return;
        if (checkBoxButton.Active)
        {
            SocialManager.FacebookPostLevelUp(_currentLevel);
        }

    }

    public override void OnOpen()
    {
        canClose = false;
        Init();
    }

    public override void OnClose()
    {      
        // The reward is taken before the share and before the pools are cleared for the next
        // opening.
        PlayerExperience.TakeReward();
        ShareWithFriend();
        newItemPanel.Clear();
        rewardItems.Clear();
    }

}
