/*
 * A road piece that draws itself as a single cell at its own origin, using the shared path
 * settings. It takes no part in editing: every override is empty, deleting does nothing and its
 * price is 0.
 */
using System.Collections;
using Mimenia.SDK.Road;
using UnityEngine;

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer)), ExecuteInEditMode]
public class PathFragment : RoadBase
{
    /// <summary>
    /// ExecuteInEditMode makes this run in the editor too. Path.Instance must already be set at
    /// this point.
    /// </summary>
    private void Awake()
    {
        base.Init(new[] { Vector2.zero });
        var types = Path.Instance.Settings;
        ReBuild(true, types);
    }

    protected override void CheckCross(RoadPoint roadPoint)
    {
    }

    protected override void RefreshFlags()
    {
    }

    protected override void EditModeOn()
    {
    }

    protected override void EditModeOff()
    {
    }

    public override void SetTags(RoadPoint roadPoint)
    {

    }

    public override IEnumerator Delete()
    {
        yield break;
    }

    protected override int GetPrice()
    {
        return 0;
    }
}
