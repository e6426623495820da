/*
 * A road flag that, while road editing is on, takes any free drag and lays road cells along the
 * cursor, one each time it moves half a cell width; it can also be placed at the current point's
 * position.
 */
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Road;
using UnityEngine;

public class RoadFlag : RoadFlagBase
{
     protected override void Drag(ref Transform _draggedObject)
     {
      if(!TheRoad.Instance.EditMode || _draggedObject != null)
       return;
      _draggedObject = transform;
      if (lastMousePosition == Vector3.zero || lastMousePosition == Input.mousePosition)
      {
       lastMousePosition = GameCamera.instance.ScreenPointToNavCoord();
       return;
      }
      var dist = Vector3.Distance(lastMousePosition, GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition));
      if (dist < TheRoad.Instance.CellWidth / 2)
       return;
      lastMousePosition = GameCamera.instance.ScreenPointToNavCoord();
      var point = new RoadPoint(lastMousePosition, TheRoad.Instance);
      // The position is refreshed before the cell is made, so each new cell sits at the latest
      // cursor position.
      TheRoad.Instance.AddPoint(point, false);
      _draggedObject = transform;
     }

     public void MoveToCenter()
     {
      transform.position = new Vector3(TheRoad.Instance.CurrentPoint.PointToWorld.x, 0.6f,
       TheRoad.Instance.CurrentPoint.PointToWorld.y);
     }

     public override void MoveToDefault()
     {
      // Same spot as MoveToCenter with the flag's own defaultPosition added; PointToWorld's y
      // becomes world z.
      transform.position = new Vector3(TheRoad.Instance.CurrentPoint.PointToWorld.x, 0.6f,
       TheRoad.Instance.CurrentPoint.PointToWorld.y)+defaultPosition;
     }
}
