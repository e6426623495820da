/*
 * Exposes a map object's scene objects, its size and whether it is clickable or dynamic.
 */
using UnityEngine;

public interface IMapObject
{
    GameObject gameObject { get; }
    Transform transform { get; }
    Vector3 Size { get; }
    bool IsClickable { get; }
    bool IsDynamic { get; }
}
