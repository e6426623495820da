/*
 * Sets the camera zoom level to the configured value and completes in the same call.
 */
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Entities;

public class TutorialActionCameraZoom : TutorialAction
{
    public new const string Name = "Camera/Zoom";

    public GameCamera.ZoomLevel Zoom = GameCamera.ZoomLevel.Normal;

    protected override void Begin()
    {
        GameCamera.instance.Zoom(Zoom);
        Complete();
    }
}
