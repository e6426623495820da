/*
 * Holds a route of rectangular ground zones that link to each other by list index. A starting zone
 * comes from GetFirst, GetRandom, GetOverlapping or GetNearest. GetNext then hops along the links
 * at random, avoiding the current and previous zones whenever another choice exists. Links that
 * fall outside the list are skipped wherever they are read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UnitPathPosition
{
    public Vector3 Center;
    public Vector3 Size = Vector3.one;
    public FloatPair Wait = new FloatPair(1f, 3f);
    public UnitAppearance.AnimationState[] States = new UnitAppearance.AnimationState[0];
    public int StateChance;
    public int[] Links = new int[0];

    public Vector3 GetRandomPoint(bool local = false, Transform parent = null)
    {
        // The offsets span the zone's full x and z extent, and y stays at the centre's height.
        var point = Center + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f) * Size.x, 0f, UnityEngine.Random.Range(-0.5f, 0.5f) * Size.z);
        // The point is made local only when the flag is set and a parent is given.
        return local && parent != null ? parent.InverseTransformPoint(point) : point;
    }

    public bool Contains(Vector3 _point)
    {
        // Only x and z are tested, edges included, so a point's height never excludes it.
        return Mathf.Abs(_point.x - Center.x) <= Size.x * 0.5f && Mathf.Abs(_point.z - Center.z) <= Size.z * 0.5f;
    }
}

[Serializable]
public class UnitPath
{
    public List<UnitPathPosition> Positions = new List<UnitPathPosition>();

    public bool IsEmtpy()
    {
        return Positions.Count == 0;
    }

    public UnitPathPosition GetFirst()
    {
        return Positions.Count > 0 ? Positions[0] : null;
    }

    public UnitPathPosition GetRandom()
    {
        return Positions.Count > 0 ? Positions[UnityEngine.Random.Range(0, Positions.Count)] : null;
    }

    public UnitPathPosition GetOverlapping(Vector3 _point)
    {
        return Positions.Find(t => t.Contains(_point));
    }

    public UnitPathPosition GetNearest(Vector3 _point)
    {
        UnitPathPosition result = null;
        float distance = float.MaxValue;
        foreach (var position in Positions)
        {
            // Distance is measured in 3D to each centre, and ties keep the earlier zone. An empty
            // list gives null.
            float d = (position.Center - _point).sqrMagnitude;
            if (d < distance)
            {
                distance = d;
                result = position;
            }
        }
        return result;
    }

    public UnitPathPosition GetNext(UnitPathPosition _current, UnitPathPosition _previous)
    {
        var candidates = new List<UnitPathPosition>();
        if (_current != null)
        {
            foreach (int link in _current.Links)
            {
                if (link >= 0 && link < Positions.Count)
                    candidates.Add(Positions[link]);
            }
        }
        // When there are no valid links, every zone becomes a candidate.
        if (candidates.Count == 0)
            candidates.AddRange(Positions);
        // The current and previous zones are dropped only while another candidate would remain.
        // For example, a zone linked only to the previous zone still returns it.
        if (candidates.Count > 1)
            candidates.Remove(_current);
        if (candidates.Count > 1)
            candidates.Remove(_previous);
        // There are zero candidates only when the list is empty, and then current is returned.
        return candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : _current;
    }

    public void DrawGizmos()
    {
        Gizmos.color = Color.yellow;
        foreach (var position in Positions)
        {
            Gizmos.DrawWireCube(position.Center, position.Size);
            foreach (int link in position.Links)
            {
                if (link >= 0 && link < Positions.Count)
                    Gizmos.DrawLine(position.Center, Positions[link].Center);
            }
        }
    }
}
