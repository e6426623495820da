/*
 * Completes on the friend-request event selected by Event, counting requests made by the player or
 * by friends according to DidByPlayer. Begin records a baseline count and checks the player's and
 * each friend's social data once. Only if nothing completed does it subscribe to global friend
 * updates and carriage gift application. CheckComplete makes every decision.
 */
using System.Linq;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Networking;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tutorial;

public class TutorialConditionFriendEvent : TutorialCondition
{
    public enum EventType
    {
        RequestSent,
        RequestComplete,
        RequestRemoved
    }

    public const string Name = "Conditions/Friend Event";
    public bool DidByPlayer = true;
    public EventType Event = EventType.RequestComplete;

    /// <summary>
    /// Request count taken at Begin; RequestComplete and RequestRemoved compare later counts
    /// against it.
    /// </summary>
    private int startRequests;

    protected override void Begin()
    {
        startRequests = GetRequestCount();
        CheckComplete(SocialManager.player, "gifts", ChangeState.None);
        foreach (var friend in SocialManager.friends)
        {
            CheckComplete(friend, "gifts", ChangeState.None);
            // Stops scanning friends as soon as one check completes the condition.
            if (IsComplete)
                return;
        }

        if (IsComplete)
            return;

        SocialManager.SocialData.OnGlobalFriendUpdated += CheckComplete;
        Carriage.OnApplyGift += OnGiftSent;
    }

    void OnGiftSent(Carriage _carriage)
    {
        // A gift applied to a carriage counts as a Change on the active friend's data, which
        // satisfies RequestComplete once that data passes the player filter.
        CheckComplete(SocialManager.ActiveFriend, "gifts", ChangeState.Change);
    }

    int GetRequestCount()
    {
        var count = 0;
        // For the player, this counts Sent gifts and falls back to offline requests only when
        // there are none. For friends, it sums Sent gifts over all friends and falls back to
        // completed non-null Firebase requests.
        if (DidByPlayer)
        {
            if (SocialManager.player != null)
                count = SocialManager.player.FindGifts(IfSent).Count;
            if (count == 0)
                count += FireBaseSettings.Instance.OfflineRequests.Count;
        }
        else
        {
            foreach (var socialData in SocialManager.friends)
                count += socialData.FindGifts(IfSent).Count;

            if (count == 0)
            {
                count += FireBaseSettings.Instance.Requests.ToList().FindAll(x => x != null && x.IsComplete).Count;
            }
        }
        return count;
    }

    bool IfSent(FriendGift _friendGift)
    {
        return _friendGift.State == RequestState.Sent;
    }

    void CheckComplete(SocialManager.SocialData _socialData, string _s, ChangeState _state)
    {
        // Only "gifts" updates are considered. Data whose CurrentPlayer differs from DidByPlayer
        // is ignored, while null data passes this filter.
        if (_s != "gifts" || (_socialData != null && _socialData.CurrentPlayer != DidByPlayer))
            return;

        switch (Event)
        {
            case EventType.RequestSent:
                // Because && binds tighter than ||, this completes on Add, on data with a positive
                // reqCount, or whenever any offline request exists.
                if (_state == ChangeState.Add ||
                    (_socialData != null && _socialData.reqCount > 0 || FireBaseSettings.Instance.OfflineRequests.Count > 0))
                    Complete();

                break;
            case EventType.RequestComplete:
                // Example: with startRequests 2 while viewing another profile, the condition
                // completes once GetRequestCount reaches 3.
                if (_state == ChangeState.Change ||
                    (
                        _socialData != null && _socialData.FindGift(t => t.State == RequestState.Sent) != null
                        ||
                        Player.Active.IsCurrent() && FireBaseSettings.Instance.HelpedCarriageIDs.Count > 0
                        ||
                        !Player.Active.IsCurrent() && GetRequestCount() > startRequests
                    ))
                    Complete();
                break;
            case EventType.RequestRemoved:
                // Completes on an explicit Remove, or once the count drops below the baseline, for
                // example from 2 to 1.
                if (_state == ChangeState.Remove || GetRequestCount() < startRequests)
                    Complete();
                break;
        }
    }

    protected override void End()
    {
        SocialManager.SocialData.OnGlobalFriendUpdated -= CheckComplete;
        Carriage.OnApplyGift -= OnGiftSent;
    }
}
