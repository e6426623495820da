/*
 * Collects entities into one pending delivery. MakeDelivery reuses the player's undelivered
 * delivery or creates one, hides each target's view and queues the target. While undelivered, the
 * visibility hook keeps the targets' views from showing. Spawn, run once, recreates the target
 * views with a puff and empties the list, and Destroy removes the hook.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.Tools;

public class EntityBuilderDelivery : EntityBase
{

    static EntityData deliveryData;

    public static EntityData DeliveryData
    {
        get
        {
            // Cached after the first lookup of the entry with this behaviour.
            if (deliveryData == null)
            {
                deliveryData = (EntityData)EntityDatabase.instance.GetByBehaviour<EntityBuilderDelivery>().First();
            }
            return deliveryData;
        }
    }

    public bool IsDelivered { get; private set; }

    public List<EntityBase> Targets = new List<EntityBase>(3);

    public static EntityBase MakeDelivery(Player _player, EntityBase _entity, Vector3? _position = null)
    {
        EntityBuilderDelivery delivery = null;

        // The loop keeps the last undelivered delivery it finds.
        foreach (var deliveryEntities in _player.Entities.GetEntities<EntityBuilderDelivery>())
        {
            if (!deliveryEntities.IsDelivered)
            {
                delivery = deliveryEntities;
            }
        }

        if (delivery == null)
        {
            // The position defaults to the target's world position. A target with a parent gives
            // the delivery that parent and its local position.
            delivery = (EntityBuilderDelivery)Create(DeliveryData, _position.HasValue ? _position.Value : _entity.ViewObjectWorldPosition, null, _player.Entities);
            if (_entity.Parent != null)
            {
                delivery.Parent = _entity.Parent;
                delivery.ViewObjectPosition = _position.HasValue ? _position.Value : _entity.ViewObjectPosition;
            }
        }

        _entity.ViewObjectDestroy();
        delivery.Targets.Add(_entity);
        return delivery;
    }

    public void Spawn()
    {
        if (IsDelivered) return;

        // The flag is set before the views are recreated, so DisableViewObjects lets them appear.
        IsDelivered = true;
        OnVisibilityConfirm -= DisableViewObjects;
        foreach (EntityBase entityBase in Targets)
        {
            entityBase.ViewObjectCreate();
            ClickerObjectBase.PlayPuff(entityBase.ViewObjectWorldPosition, "Puff");
        }
        Targets.Clear();
    }

    protected override void Init()
    {
        base.Init();
        // Marked temporary, and the visibility hook is installed that Spawn and Destroy later
        // remove.
        IsTemporary = true;
        OnVisibilityConfirm += DisableViewObjects;
    }

    /// <summary>
    /// Returns false only for queued targets before delivery, which hides their views.
    /// </summary>
    private bool DisableViewObjects(EntityBase _entity)
    {
        if (IsDelivered)
            return true;
        return !Targets.Contains(_entity);
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        OnVisibilityConfirm -= DisableViewObjects;
        base.Destroy(_isClearing, _removeViewObject);
    }
}
