/*
 * Makes a gift from Sender the owner's UI target. If no gift exists yet, it spawns one and waits
 * for its creation event before completing.
 */
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tutorial;

public class TutorialActionSelectGift : TutorialAction
{
    public const string Name = "CB/SelectGift";

    public string Sender = string.Empty;

    protected override void Begin()
    {
        // Clearing first means only the found or newly created gift ends up targeted.
        Owner.UITargets.Clear();
        var gift = FriendReward.Instance.GetGift(Sender);
        if (gift != null)
        {
            Owner.UITargets.Add(gift);
            Complete();
        }
        else
        {
            FriendReward.OnGiftCreated += OnGiftCreated;
            // The spawned gift always carries the james entry's FaceBookID. OnGiftCreated
            // therefore completes for it only if Sender is empty or equals that id.
            var lGift = new FriendGift {Sender = SocialManager.james.FaceBookID};
            FriendReward.Instance.SpawnGifts(lGift);
        }
    }

    protected override void End()
    {
        FriendReward.OnGiftCreated -= OnGiftCreated;
    }

    void OnGiftCreated(FriendGift _friendGift, GameObject _gameObject)
    {
        if (string.IsNullOrEmpty(Sender) || _friendGift.Sender == Sender)
        {
            Owner.UITargets.Add(_gameObject);
            Complete();
        }
    }
}
