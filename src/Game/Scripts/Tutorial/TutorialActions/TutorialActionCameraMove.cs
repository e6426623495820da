/*
 * Points the game camera at the tutorial's current targets, then applies the configured zoom and
 * completes at once. Entity targets take precedence over plain scene objects, and RectTransform UI
 * targets are ignored. With entities, the camera either follows the first one or centres on a
 * position: the first target's, or with ShowAll the average of all targets. A negative Time means
 * a jump instead of an animated move. With no usable target, the action only completes.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Двигает камеру к цели.
/// </summary>
public class TutorialActionCameraMove : TutorialAction
{
    public const string Name = "Camera/Move";
    public const string Description = "Двигает камеру к цели.";

    public GameCamera.ZoomLevel Zoom = GameCamera.ZoomLevel.Normal;
    public bool Follow;
    public bool ShowAll;
    public float Time;

    protected override void Begin()
    {
        if (Owner.Targets.Count > 0)
        {
            if (!Follow)
            {
                var targetPosition = Vector3.zero;
                // ShowAll averages the positions. For example, targets at x=0 and x=10 centre the
                // camera at x=5.
                var count = ShowAll ? Owner.Targets.Count : 1;
                for (var i = 0; i < count; i++)
                {
                    var entity = Owner.Targets[i];
                    var mapObjectData = entity.GetData<ComponentMapObjectData>();
                    var mapObject = mapObjectData != null ? mapObjectData.mapObject : null;
                    // Map objects are shifted by the camera's centre offset for that object, so
                    // the centre of the object is shown rather than the entity's view position
                    // alone.
                    targetPosition += entity.ViewObjectWorldPosition + (mapObject != null ? GameCamera.instance.GetCenterOffset(mapObject) : Vector3.zero);
                }
                targetPosition /= count;
                // A Time of 0 or more animates the move over Time seconds. A negative Time snaps
                // instantly.
                if (Time >= 0)
                {
                    GameCamera.instance.Show(targetPosition, null, Time);
                }
                else
                {
                    GameCamera.instance.ShowInstant(targetPosition);
                }
            }
            else
            {
                GameCamera.instance.Follow(Owner.Targets[0].ViewObjectTransform);
            }
            GameCamera.instance.Zoom(Zoom);
            Complete();
        }
        else if (Owner.UITargets.Count > 0 && !(Owner.UITargets[0].transform is RectTransform))
        {
            if (!Follow)
            {
                if (Time >= 0)
                {
                    GameCamera.instance.Show(Owner.UITargets[0].transform.position, null, Time);
                }
                else
                {
                    GameCamera.instance.ShowInstant(Owner.UITargets[0].transform.position);
                }
            }
            else
            {
                // With Follow set and a negative Time, the camera first snaps to the object and
                // then follows it.
                if (Time < 0)
                {
                    GameCamera.instance.ShowInstant(Owner.UITargets[0].transform.position);
                }
                GameCamera.instance.Follow(Owner.UITargets[0].transform);
            }
            GameCamera.instance.Zoom(Zoom);
            Complete();
        }
        else
        {
            Complete();
        }
    }
}
