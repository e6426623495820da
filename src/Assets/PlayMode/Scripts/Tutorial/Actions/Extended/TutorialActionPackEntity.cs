/*
 * Turns each target entity into a finished static builder that carries the entity's serialized
 * JSON, then completes.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionPackEntity : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Entities/Pack";

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            PackEntity(target);
        }

        Complete();
    }

    private void PackEntity(EntityBase _entity)
    {
        // Position and serialized state are read before Destroy, so they reflect the entity as it
        // stood; the builder is then created at that position from the same EntityData.
        Vector3 position = _entity.ViewObjectWorldPosition;
        JsonObject objData = _entity.Serialize();
        _entity.Destroy(false, true);

        EntityBuilder builder = EntityBuilder.CreateStatic(_entity.EntityData, position, false);
        builder.BuildTimerComplete();
        builder.JSONData = objData;
    }
}
