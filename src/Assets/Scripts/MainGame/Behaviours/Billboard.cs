/*
 * In each LateUpdate, turns the object to match Camera.main's rotation. The helper can also set a
 * fixed rotation. It makes the x and y scale positive unless flipped, and resets the scale to one
 * first when _keepScale is false.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    void LateUpdate()
    {
        ApplyBillboardRotation(transform, Camera.main, false, false, true);
    }

    public static void ApplyBillboardRotation(Transform _target, Quaternion _rotation)
    {
        _target.rotation = _rotation;
    }

    public static void ApplyBillboardRotation(Transform _target, Camera _camera, bool _flipX, bool _flipY, bool _keepScale)
    {
        if (_camera == null)
            return;
        _target.rotation = _camera.transform.rotation;
        Vector3 scale = _target.localScale;
        if (!_keepScale)
            scale = Vector3.one;
        scale.x = Mathf.Abs(scale.x) * (_flipX ? -1 : 1);
        scale.y = Mathf.Abs(scale.y) * (_flipY ? -1 : 1);
        _target.localScale = scale;
    }
}
