/*
 * A tutorial step that switches user updates: when enable is true it unsubscribes, and when false
 * it subscribes. It then clears the gift lists of the player and every friend, forces a gift
 * refresh and completes at once.
 */
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tutorial;

public class ChangeHelpTutorialFlag : TutorialAction 
{
    public const string Name = "CB/EnableFirebaseUpdates";

    [SerializeField]
    private bool enable = false;

    protected override void Begin()
    {
        if(enable)
        {
            UsersMediator.UnsuscribeUpdates();
        } else
        {
            UsersMediator.SubscribeUpdates();
        }

        if (SocialManager.player != null)
        {
            SocialManager.player.ClearGiftList();
        }
        foreach (SocialManager.SocialData item in SocialManager.friends)
        {
            item.ClearGiftList();
        }
        SocialManager.SocialData.ForceRefreshGifts();
        Complete();
    }
}
