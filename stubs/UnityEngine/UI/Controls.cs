// Stand-in for UnityEngine (Unity UI): Button, InputField, ScrollRect, GridLayoutGroup and GraphicRaycaster; the button and the scroll view answer pointer events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : UIBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) onClick.Invoke();
        }

        /// <summary>
        /// Does nothing here; in Unity the Selectable base marks the button pressed and selects it
        /// on a press.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
    }

    public class InputField : UIBehaviour
    {
        public string text = "";
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content, viewport;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        Vector2 Room { get { return content.rect.size - (viewport ? viewport : (RectTransform)transform).rect.size; } }

        public float horizontalNormalizedPosition
        {
            get { return Room.x > 0 ? -content.anchoredPosition.x / Room.x : 0f; }
            set { MoveContent(new Vector2(-value * Room.x, content.anchoredPosition.y)); }
        }

        float verticalNormalizedPosition { get { return Room.y > 0 ? 1f - content.anchoredPosition.y / Room.y : 1f; } }

        void MoveContent(Vector2 position)
        {
            var room = Room;
            content.anchoredPosition = new Vector2(Mathf.Clamp(position.x, -Mathf.Max(room.x, 0f), 0f), Mathf.Clamp(position.y, 0f, Mathf.Max(room.y, 0f)));
            onValueChanged.Invoke(new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition));
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        /// <summary>
        /// Moves the content by the raw pointer delta and clamps it at once; Unity's ScrollRect
        /// tracks the pointer in local space and, with its default elastic movement, lets the
        /// content overshoot and spring back.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { if (content) MoveContent(content.anchoredPosition + eventData.delta); }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public enum Axis { Horizontal, Vertical }
        public Axis startAxis;
    }

    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>
        /// Can hit only the object the pointer aims at, when one of its graphics is active and a
        /// raycast target or it has no graphic at all; Unity's raycaster tests the screen position
        /// against the canvas's graphics.
        /// </summary>
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (eventData.aim && Hits(eventData.aim)) resultAppendList.Add(new RaycastResult { gameObject = eventData.aim, module = this });
        }

        internal static bool Hits(GameObject go)
        {
            var graphics = go.GetComponents<Graphic>();
            foreach (var g in graphics) if (g.isActiveAndEnabled && g.raycastTarget) return true;
            return graphics.Length == 0;
        }
    }
}
