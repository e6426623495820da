/*
 * Completes once the player's items change by a positive count of any item other than the one with
 * expId, using the global end-of-update event between Begin and End.
 */
using Beebyte.Obfuscator;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionAnyCollected : TutorialCondition
{
    #region Constants

    [SkipRename]
    public const string Name = "Conditions/AnyItemCollected";

    #endregion

    #region Methods

    protected override void Begin()
    {
        PlayerItems.ItemUpdatedEventEndGlobal += PlayerItems_ItemUpdatedEventEndGlobal;
    }

    void PlayerItems_ItemUpdatedEventEndGlobal(Player _player, int pId, int pCount, GameObject _object, DisplayType _type, bool _isFirstTime)
    {
        // Zero or negative counts and the expId item are ignored.
        if (pCount > 0 && pId != ItemDatabase.instance.expId)
        {
            Complete();
        }
    }

    protected override void End()
    {
        PlayerItems.ItemUpdatedEventEndGlobal -= PlayerItems_ItemUpdatedEventEndGlobal;
    }

    #endregion
}
