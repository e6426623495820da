/*
 * Callbacks for an object moving along a path of transforms: at the start, at the end and on each
 * step.
 */
using UnityEngine;

public interface IVehicleMoveReactor
{
    void PathBegin(Transform[] _path);
    void PathDone(Transform[] _path);
    void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation);
}
