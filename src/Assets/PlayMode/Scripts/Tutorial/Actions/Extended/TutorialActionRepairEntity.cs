/*
 * Looks up the current player's entity for the configured EntityData and, if it is an
 * EntityRepairable, calls TryRepair(true) on it.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionRepairEntity : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Entities/Repair";

    [DatabaseEntryFilter] public EntityData Entity;
    
	protected override void Begin()
    {
        EntityBase entity = Mimenia.SDK.Player.Current.Entities.GetEntity(Entity);

        // A null entity also fails the type test; both cases log an error but still complete.
        if (entity == null || !(entity is EntityRepairable))
        {
            Debug.LogError("Repairable entity is not found");
            Complete();
            return;
        }

        var repairable = entity as EntityRepairable;
        repairable.TryRepair(true);
        Complete();
    }
}
