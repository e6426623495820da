/*
 * Temporary entity that moves around inside its Area and destroys itself when that area is
 * unlocked. On init it makes its map object undraggable, dynamic and unclickable, and it
 * subscribes to global area unlocks; Destroy removes that subscription.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityMower : EntityBase
{
    public Area Area { get; set; }

    protected override void Init()
    {
        base.Init();

        IsTemporary = true;

        var map = GetData<ComponentMapObjectData>();
        if (map != null)
        {
            map.IsDraggable = false;
            map.IsDynamic = true;
            // Votes at priority 0 under this entity; a higher-priority vote, or a later one at
            // equal priority, overrides it.
            map.IsClickableSet(this, false);
        }

        Area.OnGlobalUnlocked += OnAreaUnlocked;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        var unit = ViewObject.GetComponentInChildren<Unit>(true);
        if (unit != null && Area != null)
        {
            unit.MoveAroundGlobal(Area.Center, new Vector2(Area.Size.x, Area.Size.z));
        }
    }

    private void OnAreaUnlocked(Area _area, bool _unlocked)
    {
        if (_area == Area && _unlocked)
        {
            Destroy();
        }
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        Area.OnGlobalUnlocked -= OnAreaUnlocked;
        base.Destroy(_isClearing, _removeViewObject);
    }
}
