/*
 * Pans the camera to the fixed CameraTarget on each first-selection event from the map, and
 * returns false so it does not claim the selection.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityCameraMover : EntityStatic
{
    [VectorPositioner]
    public Vector3 CameraTarget;


    protected override void Init()
    {
        base.Init();
        Map.OnSelectFirst += MoveCamera;
    }

    private bool MoveCamera(bool _b)
    {
        GameCamera.instance.Show(CameraTarget);
        return false;
    }
}
