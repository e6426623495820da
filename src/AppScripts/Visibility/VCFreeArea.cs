/*
 * Clears an area on the map, marked by a box collider, when the player's version changes. Clickers
 * and garbage inside are destroyed, entities of any other category go to storage, and path and
 * road points inside are deleted unless they are near a listed ignore position. A chosen tutorial
 * starts if anything was moved to storage for the current player.
 */
using System.Linq;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using Mimenia.SDK.Tutorial;
using UnityEngine;

[ExecuteInEditMode]
public class VCFreeArea : VCReactor
{
    public BoxCollider Collider;
    public ushort[] EntitiesToIgnore;
    [Tooltip("Запускать сценку если какая-то сущность была перенесена на склад")]
    public Tutorial LaunchOnTrigger;
    public List<Vector3> RoadsToIgnore = new List<Vector3>();
    public List<Vector3> PathToIgnore = new List<Vector3>();
    protected override void OnVersionChanged(Player _player)
    {
        var res = false;
        // Iterates a copy because the loop destroys entities or moves them to storage.
        foreach (var entity in _player.Entities.GetEntities().ToList())
        {
            if (EntitiesToIgnore.Contains(entity.ID) || !IsInside(entity.ViewObjectPosition)) continue;
            switch (entity.EntityData.Category)
            {
                case EntityCategory.Clicker:
                case EntityCategory.Garbage:
                    entity.Destroy();
                    break;
                default:
                    _player.Entities.AddEntityInStorage(entity);
                    res = true;
                    break;
            }
        }

        var rd = new List<RoadPoint>();
        foreach (var rp in Path.Instance.Points.Values)
        {
            if (IsInside(rp, PathToIgnore))
            {
                rd.Add(rp);
            }
        }
        Path.Instance.Delete(rd);
        rd.Clear();
        foreach (var rp in TheRoad.Instance.Points.Values)
        {
            if (IsInside(rp, RoadsToIgnore))
            {
                rd.Add(rp);
            }
        }
        TheRoad.Instance.Delete(rd);

        if (res && LaunchOnTrigger != null && _player.IsCurrent())
            LaunchOnTrigger.Begin();
    }

    bool IsInside(Vector3 _position)
    {
        // The box sits at this object's position plus the collider center, with the collider size
        // and no rotation or scale.
        return Collider != null && _position.IsInside(new Bounds(transform.position + Collider.center, Collider.size));
    }

    bool IsInside(RoadPoint _point, List<Vector3> _ignoreList)
    {
        var point = _point.PointToWorld3D;
        foreach (var v in _ignoreList)
        {
            // A point within about 0.45 units (squared distance 0.2) of an ignore position is
            // kept.
            if ((point - v).sqrMagnitude <= 0.2f)
            {
                return false;
            }
        }
        return IsInside(point);
    }


    /// <summary>
    /// Unity editor reset: finds or adds a box collider and makes it a trigger.
    /// </summary>
    void Reset()
    {
        Collider = GetComponentInChildren<BoxCollider>();
        if (Collider == null) Collider = gameObject.AddComponent<BoxCollider>();
        Collider.isTrigger = true;
    }
}
