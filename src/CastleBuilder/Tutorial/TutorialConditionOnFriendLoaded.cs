/*
 * Completes once a loaded player profile matches FBID. It checks Player.Active first, then checks
 * each profile reported through Player.OnAfterLoaded until one matches.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialConditionOnFriendLoaded : TutorialCondition
{
    public const string Name = "Conditions/Profile Loaded";
    [Tooltip("FBID загружаемого профиля. Пустой если не важно, Player для игрока, Friend для любого друга")]
    public string FBID = string.Empty;

    protected override void Begin()
    {
        if (CheckProfile(Player.Active))
            Complete();
        else
        {
            Player.OnAfterLoaded += WaitForLoad;
        }
    }

    protected override void End()
    {
        Player.OnAfterLoaded -= WaitForLoad;
    }

    void WaitForLoad(Player _player, bool _b)
    {
        if (CheckProfile(_player))
            Complete();
    }

    bool CheckProfile(Player _player)
    {
        // An unloaded profile never matches, whatever FBID holds.
        if (!_player.Loaded)
            return false;

        // "Player" matches only the current player, "Friend" matches any other loaded profile, an
        // empty string matches any loaded profile, and any other value must equal the profile's
        // UserId.
        switch (FBID)
        {
            case "Player":
                return _player.IsCurrent();
            case "Friend":
                return !_player.IsCurrent();
            case "":
                return true;
            default:
                return _player.UserId == FBID;
        }
    }
}
