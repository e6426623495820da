// Stand-in for UnityEngine (Unity UI): EventSystems, the pointer events, their handler interfaces and the raycast result.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public GraphicRaycaster module;
    }

    public class PointerEventData
    {
        internal GameObject aim;
        public Vector2 position, delta, pressPosition, scrollDelta;
        public GameObject pointerEnter, pointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast;
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick, dragging;
        /// <summary>
        /// Always null here; in Unity this is the camera of the press raycast, which is null only
        /// for screen-space overlay canvases.
        /// </summary>
        public Camera pressEventCamera { get { return null; } }
    }
}
