/*
 * Moves the camera to a fixed position after stopping any follow. A target whose height is
 * non-zero (|y| > 0.1) is approached by a coroutine that lerps the camera there over Duration.
 * Other targets use the camera's Show, and completion waits Duration seconds when DoWait is set.
 * End stops the coroutine.
 */
using System;
using System.Collections;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionCameraMoveAt : TutorialAction
{
    public new const string Name = "Camera/MoveAt";

    [VectorPositioner]
    public Vector3 CameraTransformPosition;
    public float Duration;
    public bool DoWait = true;

    protected override void Begin()
    {
        GameCamera.instance.StopFollow();

        if (Math.Abs(CameraTransformPosition.y) > 0.1f)
        {
            if (!DoWait)
                Complete();
            StartCoroutine(Mover());
        }
        else
        {
            GameCamera.instance.Show(CameraTransformPosition, null, Duration);
            if (DoWait)
                this.CallTimeout(Complete, Duration);
            else
                Complete();
        }
    }
    protected override void End()
    {
        StopAllCoroutines();
    }
    private IEnumerator Mover()
    {
        var trans = GameCamera.instance.transform;
        var startPos = trans.position;
        var progress = 0f;

        Vector3 dist;
        do
        {
            // Progress grows by deltaTime / Duration each frame, clamped at 1. With Duration 2 at
            // 60 fps, it gains about 0.0083 per frame.
            progress = Mathf.Min(progress + Time.deltaTime / Duration, 1f);

            GameCamera.instance.MoveTo(Vector3.Lerp(startPos, CameraTransformPosition, progress), false);
            yield return null;
            dist = trans.position - CameraTransformPosition;
        }
        while (dist.sqrMagnitude > 0.25f);
        yield return null;
        // A final MoveTo puts the camera exactly on the target after the loop ends.
        GameCamera.instance.MoveTo(CameraTransformPosition, false);
        Complete();
    }
}
