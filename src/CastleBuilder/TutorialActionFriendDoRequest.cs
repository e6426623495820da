/*
 * Adds every offline request to the helped-carriage ids and refreshes social gift data after each
 * one. It then has the player receive gifts from the james social entry when a player entry
 * exists, and completes.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Networking;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tutorial;

public class TutorialActionFriendDoRequest : TutorialAction
{
    public const string Name = "CB/FriendDoRequest";

    protected override void Begin()
    {
        // ForceRefreshGifts runs once per offline request, so an empty list triggers no refresh at
        // all.
        foreach (var request in FireBaseSettings.Instance.OfflineRequests)
        {
            FireBaseSettings.Instance.HelpedCarriageIDs.Add(request);
            SocialManager.SocialData.ForceRefreshGifts();
        }

        if (SocialManager.player != null)
            SocialManager.player.RecieveGifts(SocialManager.james.FaceBookID);

        Complete();
    }
}
