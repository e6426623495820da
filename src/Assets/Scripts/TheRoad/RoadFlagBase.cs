/*
 * Base for road flags: links Drag to the camera's drag events while enabled and unlinks them on
 * disable, so a disabled flag gets no drag calls; without a camera instance nothing is linked.
 */
using UnityEngine;

namespace Mimenia.SDK.Road
{
 public abstract class RoadFlagBase : MonoBehaviour
 {
  protected Vector3 lastMousePosition;
  public Vector3 defaultPosition;
  protected abstract void Drag(ref Transform _draggedObject);
  public abstract void MoveToDefault();

  public void OnEnable()
  {
   if (GameCamera.instance != null)
   {
    GameCamera.instance.onTryObjectDrag += Drag;
    GameCamera.instance.onDragEnd += EndDrag;
   }
  }
  public void OnDisable()
  {
   if (GameCamera.instance != null)
   {
    GameCamera.instance.onTryObjectDrag -= Drag;
    GameCamera.instance.onDragEnd -= EndDrag;
   }
  }

  void EndDrag()
  {
   
  }

 }
}
