/*
 * A scene singleton that passes item drops on to ResourceDropController when one exists. It also
 * converts a transform's position to HUD screen space, and to a point 100 units along the active
 * game camera's ray through that screen point.
 */
using Mimenia.SDK.GUI;
using UnityEngine;

public class DropContainer : MonoBehaviour
{
    public static DropContainer Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void Drop(int itemId, int count, GameObject from)
    {
        if (ResourceDropController.Instance != null)
            ResourceDropController.Instance.Drop(itemId, count, from, null);
    }

    public static Vector3 GetScreenPoint(Transform _target)
    {
        return RectTransformUtility.WorldToScreenPoint(HUD.Camera, _target.position);
    }

    public static Vector3 GetCameraPoint(Transform _target)
    {
        return GameCamera.CameraActive.ScreenPointToRay(GetScreenPoint(_target)).GetPoint(100);
    }
}
