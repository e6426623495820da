/*
 * Completes when a friend gift from Sender has been taken. If FriendReward currently holds no such
 * gift, it completes at once; otherwise it listens to OnGiftTaken.
 */
using UnityEngine;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tutorial;

public class TutorialConditionGiftTaken : TutorialCondition
{
    public const string Name = "CB/Gift Taken";
    public string Sender = string.Empty;

    protected override void Begin()
    {
        if (FriendReward.Instance.GetGift(Sender) == null)
        {
            Complete();
        }
        else
        {
            FriendReward.OnGiftTaken += CheckTaken;
        }
    }

    protected override void End()
    {
        FriendReward.OnGiftTaken -= CheckTaken;
    }

    void CheckTaken(FriendGift _friendGift, GameObject _gameObject)
    {
        // An empty Sender accepts a taken gift from anyone; otherwise the gift's sender must equal
        // Sender exactly.
        if (string.IsNullOrEmpty(Sender) ||  _friendGift.Sender == Sender)
            Complete();
    }
}
