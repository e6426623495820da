/*
 * Completes when one of the owner's target entities is collected, listening to the global
 * EntityCollectable.OnCollected event between Begin and End.
 */
#region Imports

using Beebyte.Obfuscator;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

#endregion

public class TutorialConditionEntityCollected : TutorialCondition
{
    #region Constants

    [SkipRename]
    public const string Name = "Conditions/OnEntityCollected";

    #endregion

    #region Methods

    protected override void Begin()
    {
        EntityCollectable.OnCollected += Collected;
    }

    protected override void End()
    {
        EntityCollectable.OnCollected -= Collected;
    }

    void Collected(EntityCollectable _entityCollectable)
    {
        // Collections of entities outside Owner.Targets are ignored, and the loop stops at the
        // first match.
        foreach (EntityBase entity in Owner.Targets)
        {
            if (entity != _entityCollectable)
            {
                continue;
            }
            Complete();
            break;
        }
    }

    #endregion
}
