/*
 * Scrolls the friends window to its start. If the friend with FBID is found, that entry's game
 * object becomes the owner's only UI target; the action completes either way.
 */
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialActionSelectFriend : TutorialAction
{
    public const string Name = "CB/SelectFriend";
    public string FBID = "James";

    protected override void Begin()
    {
        var lFriendInterface = GUIManager.Instance.GetWindow<UIFriendsInterface>();

        var friend = lFriendInterface.GetFriend(FBID);

        lFriendInterface.ScrollToBegin();

        // When no friend matches, the previous UI targets are left untouched.
        if (friend != null)
        {
            Owner.UITargets.Clear();
            Owner.UITargets.Add(friend.gameObject);
        }

        Complete();
    }
}
