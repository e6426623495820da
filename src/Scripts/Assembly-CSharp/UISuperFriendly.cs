/*
 * Window for a three-step social quest. The stage, from 0 to 3, is kept in the static questStage
 * and saved per player under "fbquest". Each UISuperFriendlyButton reports its FBType, and
 * FBButtonPressed acts only on the step one past the current stage. Step 1 needs a Facebook login,
 * step 2 opens the group app or the forum link, and step 3 needs at least four friends or else
 * sends an app request. After a stage change, Load reinitializes the buttons so finished steps
 * show their done flag.
 */
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISuperFriendly : BannerRouterWindow
{
    public static UISuperFriendly instance = null;

    public UISuperFriendlyButton[] buttons;
    public Button CloseButton;

    private Action<int> onClick;

    private static int questStage;
    public static int QuestStage => questStage;
    public static bool QuestDone => questStage >= 3;



    protected override void Awake()
    {
        instance = this;
        // Unsubscribing first keeps a recreated window from registering "fbquest" twice.
        PlayerData.SerializationUnsubscribe("fbquest");
        PlayerData.SerializationSubscribe("fbquest", OnSerialize, OnDeserialize);
    }

    private void OnDeserialize(Player player, JsonObject jsonObject)
    {
        // A missing key gives stage 0.
        questStage = JSONHelper.Get(jsonObject, "questStage", 0);
    }

    private JsonObject OnSerialize(Player player)
    {
        JsonObject jsonObject = new JsonObject();
        jsonObject["questStage"] = questStage;
        return jsonObject;
    }


    public void FBButtonPressed(int FBType)
    {
        // Presses for finished steps are ignored; the branches below also require the step to come
        // directly after the current stage.
        if (FBType <= questStage) return;

        if (FBType == 1 && questStage == 0)
        {
            bool facebookLoggedIn = SocialManager.facebookLoggedIn;
            if (facebookLoggedIn)
            {
                questStage = 1;
                Load();
                Close(false);
                return;
            }

            // Without a login, it starts one with Load as the callback. The stage is not advanced
            // here, so the step completes on a later press once logged in.
            SocialManager.FacebookLogin(Load);
        }
        else if (FBType == 2 && questStage == 1)
        {
            // The stage advances whether or not the group app could be opened.
            if (!SocialManager.TryOpenGroupFBApp()) NativeTools.OpenURL(BundleManager.forumLink);
            questStage = 2;
            Load();
            Close(false);
        }
        else if (FBType == 3 && questStage == 2)
        {
            List<SocialManager.SocialData> friends = SocialManager.friends;

            // With four or more friends the quest completes. Otherwise an app request is sent and
            // the stage stays at 2.
            if (friends.Count >= 4)
            {
                questStage = 3;
                Load();
                Close(false);
                return;
            }

            SocialManager.AppRequest();
            Close(false);
        }
    }

    public void Load()
    {
        onClick = FBButtonPressed;
        foreach (var button in buttons) button.Init(onClick);
    }


    [SerializeField]
    private Button infoButton;
    [SerializeField]
    private GameObject infoHint;
    private void SetHintVisible(bool _visible)
    {
        infoHint.SetActive(_visible);
    }

    public override void OnOpen()
    {
        CloseButton.onClick.AddListener(() => Close(false));
        // Toggles the info hint on each press.
        infoButton.onClick.AddListener(() => SetHintVisible(!infoHint.activeSelf));
        Load();
        UpdateBanners(true);
        if (banners == null || myFile == null)
        {
            bannerButton.gameObject.SetActive(false);
        }
        base.OnOpen();
    }

    public override void OnClose()
    {
        CloseButton.onClick.RemoveAllListeners();
        infoButton.onClick.RemoveAllListeners();
        // The hint is hidden on close so the window always reopens without it.
        infoHint.SetActive(false);
        base.OnClose();
    }
}
