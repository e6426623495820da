/*
 * During initialization, turns off clicking on this entity through its map object data and queries
 * its map bounds.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

[HideEntitiesAttribute]
public class EntityZoneHider : EntityBase
{
    private Area Owner;

    protected override void Init()
    {
        var map = GetData<ComponentMapObjectData>();
        map.IsClickableSet(this, false);

        var bounds = ComponentMapObject.GetBounds(this, false);
        if (!bounds.HasValue)
        {
            return;
        }
    }

    private void Suicide(bool _b)
    {
        if (!_b) return;
        Owner.OnUnlocked -= Suicide;
        Destroy();
    }
}
