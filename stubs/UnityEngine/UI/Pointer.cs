// Stand-in for UnityEngine (Unity UI): the input module's part of the EventSystem. Delivers a touch or a scroll to a GameObject: raycast, enter, down, drag, up, click, exit, and the mouse state that Input reports.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class Pointer
    {
        static PointerEventData held;

        public static PointerEventData Click(GameObject target)
        {
            var data = Press(target);
            Release();
            return data;
        }

        public static PointerEventData Press(GameObject target) { return Press(target, target ? (Vector2)target.transform.position : Vector2.zero); }
        public static PointerEventData Press(GameObject target, Vector2 position)
        {
            if (held != null) Release();
            var data = held = new PointerEventData { position = position, pressPosition = position, eligibleForClick = true };
            Input.mousePosition = position;
            Input.SetMouseButton(0, true);
            data.pointerCurrentRaycast = Raycast(target, data);
            var over = data.pointerCurrentRaycast.gameObject;
            Hover(data, over);
            data.pointerPress = ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data)) ?? GetHandler<IPointerClickHandler>(over);
            data.pointerDrag = GetHandler<IDragHandler>(over);
            return data;
        }

        public static void Move(Vector2 position, GameObject over = null)
        {
            var data = held;
            if (data == null) throw new InvalidOperationException("Move needs a pressed pointer");
            data.delta = position - data.position;
            data.position = position;
            Input.mousePosition = position;
            data.pointerCurrentRaycast = Raycast(over, data);
            Hover(data, data.pointerCurrentRaycast.gameObject);
            if (data.pointerDrag == null) return;
            // Begins the drag on the first move, however short; Unity's input module waits until
            // the pointer has moved past the event system's drag threshold.
            if (!data.dragging)
            {
                Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
                data.dragging = true;
            }
            if (data.pointerPress != data.pointerDrag)
            {
                Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                data.eligibleForClick = false;
                data.pointerPress = null;
            }
            Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
        }

        public static void Release()
        {
            var data = held;
            if (data == null) return;
            held = null;
            Input.SetMouseButton(0, false);
            Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
            var click = GetHandler<IPointerClickHandler>(data.pointerCurrentRaycast.gameObject);
            if (data.eligibleForClick && click != null && click == data.pointerPress)
                Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            if (data.dragging) Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
            data.eligibleForClick = data.dragging = false;
            data.pointerPress = data.pointerDrag = null;
            Hover(data, null);
        }

        public static void Drag(GameObject target, Vector2 from, Vector2 to, GameObject over = null)
        {
            Press(target, from);
            Move(to, over);
            Release();
        }

        public static void Scroll(GameObject target, Vector2 delta)
        {
            var data = new PointerEventData { position = Input.mousePosition, scrollDelta = delta };
            ExecuteHierarchy<IScrollHandler>(Raycast(target, data).gameObject, h => h.OnScroll(data));
        }

        /// <summary>
        /// Only the given target can be hit, and only through the nearest GraphicRaycaster above
        /// it; Unity's event system raycasts the screen position through every active raycaster and
        /// sorts the hits.
        /// </summary>
        static RaycastResult Raycast(GameObject target, PointerEventData data)
        {
            var results = new List<RaycastResult>();
            if (target && target.activeInHierarchy)
            {
                var raycasters = target.GetComponentsInParent<GraphicRaycaster>(true);
                data.aim = target;
                if (raycasters.Length == 0) { if (GraphicRaycaster.Hits(target)) results.Add(new RaycastResult { gameObject = target }); }
                else if (raycasters[0].isActiveAndEnabled) raycasters[0].Raycast(data, results);
                data.aim = null;
            }
            return results.Count > 0 ? results[0] : new RaycastResult();
        }

        static void Hover(PointerEventData data, GameObject over)
        {
            if (data.pointerEnter == over) return;
            var chain = new List<GameObject>();
            for (var t = over ? over.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (var go in data.hovered.ToArray())
                if (!chain.Contains(go)) { data.hovered.Remove(go); Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data)); }
            data.pointerEnter = over;
            foreach (var go in chain)
                if (!data.hovered.Contains(go)) { data.hovered.Add(go); Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data)); }
        }

        static bool Handles<T>(Component c) { return c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled); }

        static GameObject GetHandler<T>(GameObject go)
        {
            for (var t = go ? go.transform : null; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Component>()) if (Handles<T>(c)) return t.gameObject;
            return null;
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call)
        {
            var handler = GetHandler<T>(go);
            Execute(handler, call);
            return handler;
        }

        static void Execute<T>(GameObject go, Action<T> call)
        {
            if (!go) return;
            foreach (var c in go.GetComponents<Component>())
            {
                if (!Handles<T>(c)) continue;
                try { call((T)(object)c); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
