/*
 * Completes when any entity in the owner's targets is destroyed, using the global
 * EntityBase.OnEntityDestroy event subscribed in Begin and removed in End.
 */
#region Imports

using Beebyte.Obfuscator;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

#endregion

public class TutorialConditionEntityDestroyed : TutorialCondition
{
    #region Constants

    [SkipRename]
    public const string Name = "Conditions/EntityDestroyed";

    #endregion

    #region Methods

    protected override void Begin()
    {
        EntityBase.OnEntityDestroy += Destroyed;
    }

    [SkipRename]
    void Destroyed(EntityBase _entityBase, bool _b)
    {
        // The bool argument is not consulted, so every destroy of a target counts.
        if (Owner.Targets.Contains(_entityBase))
        {
            Complete();
        }
    }

    protected override void End()
    {
        EntityBase.OnEntityDestroy -= Destroyed;
    }

    #endregion
}
