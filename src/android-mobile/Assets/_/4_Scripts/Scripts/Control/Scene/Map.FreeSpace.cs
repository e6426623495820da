/*
 * Exposes the map's ready flag and searches outward from a snapped position for a free spot for a
 * map object.
 */
using UnityEngine;

public partial class Map
{
    public static bool IsReady
    {
        get { return isInitialized; }
    }

    public static bool FindFreeSpace(MapObject _object, Vector3 _position, out Vector3 _result, int _radius = 10)
    {
        Vector3 center = SnapToNavGrid(_position, _object.MapSize);
        for (int r = 0; r <= _radius; r++)
        {
            for (int dx = -r; dx <= r; dx++)
            {
                for (int dz = -r; dz <= r; dz++)
                {
                    // Only cells on ring r are tested, in growing square rings, so the nearest
                    // ring wins; r=0 tests the centre alone.
                    if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) != r)
                        continue;

                    Vector3 candidate = center + new Vector3(dx, 0, dz);
                    if (CheckFreeSpace(_object, candidate))
                    {
                        _result = candidate;
                        return true;
                    }
                }
            }
        }

        // With no free cell in range, the input position is returned with false.
        _result = _position;
        return false;
    }
}
