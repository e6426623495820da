/*
 * Flies the camera along a smoothed curve through the configured path points. The routine sums the
 * per-point Time values into a total duration and prepares the points with iTween. Each frame it
 * shows the interpolated point and advances the curve fraction by deltaTime / total. An empty path
 * completes at once, and End stops the routine.
 */
using System;
using System.Collections;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionCameraPath : TutorialAction
{
    public new const string Name = "Camera/Path";

    [Serializable]
    class PathElement
    {
        [VectorPositioner]
        public Vector3 Position;
        public float Time = 1f;
    }

    [SerializeField]
    PathElement[] path = new PathElement[0];

    protected override void Begin()
    {
        if (path.Length == 0)
        {
            Complete();
            return;
        }

        StartCoroutine(PathRoutine());
    }
    protected override void End()
    {
        StopAllCoroutines();
    }

    private IEnumerator PathRoutine()
    {
        var totalTime = 0f;
        var tempPath = new Vector3[path.Length];
        for (var i = tempPath.Length - 1; i >= 0; i--)
        {
            tempPath[i] = path[i].Position;
            totalTime += path[i].Time;
        }
        tempPath = iTween.PreparePath(tempPath);

        // For example, three points of 1 s each give a totalTime of 3, so the fraction grows by a
        // third per second.
        var timestep = 1f / totalTime;
        var p = 0f;
        while (p < 1f)
        {
            GameCamera.instance.ShowInstant(iTween.Interp(tempPath, p));
            p += Time.deltaTime * timestep;
            yield return null;
        }
        Complete();
    }
}
