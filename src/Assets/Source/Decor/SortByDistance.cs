/*
 * Reorders this object's children in the hierarchy by distance from Point, nearest first, each
 * time the component is validated in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SortByDistance : MonoBehaviour
{
    [VectorPositioner]
    public Vector3 Point;

    private void OnValidate()
    {
        List<Transform> _children = new List<Transform>(transform.childCount);
        foreach (Transform child in transform)
        {
            _children.Add(child);
        }

        // Squared distances sort in the same order as real distances. List.Sort is not stable, so
        // equally distant children may land in either order.
        _children.Sort((Transform l, Transform r) =>
        {
            float dl = (l.position - Point).sqrMagnitude;
            float dr = (r.position - Point).sqrMagnitude;

            if (dl > dr)
                return 1;
            if (dl < dr)
                return -1;

            return 0;
        });

        for (int i = _children.Count - 1; i >= 0; i--)
        {
            _children[i].SetSiblingIndex(i);
        }
    }
}
