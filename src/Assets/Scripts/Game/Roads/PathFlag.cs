/*
 * Lets the player extend the path by dragging a flag in edit mode, turning mouse movement into new
 * path cells. It also parks the flag over the path's current point when it is reset.
 */
using Mimenia.SDK.Road;
using UnityEngine;

public class PathFlag : RoadFlagBase
{

    protected override void Drag(ref Transform _draggedObject)
    {
        // The ref argument is shared across flags, so a drag that another object already owns is
        // left alone.
        if(!Path.Instance.EditMode || _draggedObject != null)
            return;
        _draggedObject = transform;
        Vector3 pos = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition, null);
        // Vector3.zero marks the start of a drag: the first sample, or one with no movement, is
        // only recorded.
        if(lastMousePosition == Vector3.zero || lastMousePosition == pos)
        {
            lastMousePosition = pos;
            return;
        }
        float dist = Vector3.Distance(lastMousePosition, pos);
        // Movement shorter than half a cell adds nothing. With CellWidth 1, a 0.4 step is ignored
        // and a 0.6 step adds a point.
        if (dist < Path.Instance.CellWidth / 2) return;
        lastMousePosition = pos;


        // RoadPoint snaps the mouse position to the nearest grid cell of the path.
        RoadPoint newPoint = new RoadPoint(lastMousePosition,Path.Instance);

        // The point is added without the automatic build coroutine, so it appears on the same
        // frame as the drag.
        Path.Instance.AddPoint(newPoint,false);
        
        _draggedObject = transform;
    }

    public override void MoveToDefault()
    {
        // The flag sits 0.6 above the current point, shifted by the flag's defaultPosition offset.
        transform.position = 
            new Vector3(Path.Instance.CurrentPoint.PointToWorld.x, 0.6f, Path.Instance.CurrentPoint.PointToWorld.y) + defaultPosition;
    }
}
