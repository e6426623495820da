/*
 * Turns pointer events into taps, long presses, object drags, pans and zooms for a camera over the
 * y=0 ground plane. Static block and allow tables, keyed by owner object, are folded by
 * UpdateRestrictions into one Restrictions mask that the input handlers and the UI raycast filter
 * read. A press starts a long-press charge that Update advances; a drag then moves an object
 * supplied through onTryObjectDrag or pans the camera, and a click is skipped after either. Zoom,
 * Show and following work around the pivot, the ground point at the view centre.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;

public class GameCamera : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    public static GameCamera instance;

    /// <summary>
    /// A set bit restricts that kind of input. All covers the five input kinds but not
    /// DialogOpened; Everything sets every bit.
    /// </summary>
    [Flags]
    public enum Restrictions
    {
        None = 0,
        UI = 1,
        Zoom = 2,
        Move = 4,
        Clicks = 8,
        Drag = 16,
        DialogOpened = 32,
        All = UI | Zoom | Move | Clicks | Drag,
        Everything = ~0
    }

    /// <summary>
    /// Each level's integer value indexes the fraction table in GetZoomValue; the upper-case names
    /// are aliases sharing a value.
    /// </summary>
    public enum ZoomLevel
    {
        Closest,
        Close,
        Mid,
        MEDIUM = Mid,
        Normal,
        NORMAL = Normal,
        DEFAULT = Normal,
        Swipe,
        Minimum
    }

    public delegate void ObjectDragHandler(ref Transform _draggedObject);

    public static event Action<Transform> OnClick;
    /// <summary>
    /// Each subscriber gets the previous one's result, so they chain to remap the hit; the bool is
    /// true for presses that may become long presses.
    /// </summary>
    public static event Func<Transform, bool, Transform> OnClickEntity;
    public static event Action<List<RaycastResult>, PointerEventData> OnClickUI;
    public static event Action OnEmptyClick;
    public static event Action OnScrollBegin;

    public Action preClick;
    public Action onDragEnd;
    public ObjectDragHandler onTryObjectDrag;
    public Func<bool> onDragCellProgress;
    public Action<Transform> OnDragStart;
    public Action<Transform> onLongPressStart;
    public Action<Transform, float> onLongPressCharging;
    public Action onLongPressBreak;
    public Action onEmptySpaceClick;
    public Action onScroll;

    public new Camera camera;
    public float MinZoom = 10f;
    public float MaxZoom = 40f;
    public float LongPressTime = 1f;

    public float zoom { get; private set; }

    class Allowance
    {
        public Restrictions Allowed;
        public IEnumerable<EntityBase> Targets;
        public IEnumerable<GameObject> UITargets;
    }

    /// <summary>
    /// Static and keyed by owner: each owner holds one entry, and a later call from it replaces the
    /// earlier one.
    /// </summary>
    static readonly Dictionary<object, Restrictions> blocks = new Dictionary<object, Restrictions>();
    static readonly Dictionary<object, Allowance> allows = new Dictionary<object, Allowance>();
    static readonly object globalOwner = new object();
    static Restrictions current;

    readonly List<Transform> followTargets = new List<Transform>();
    Coroutine showRoutine;
    Transform pressTarget;
    /// <summary>
    /// Below zero means no press is in progress, which stops the charge in Update.
    /// </summary>
    float pressTime = -1f;
    bool longPressCharging;
    /// <summary>
    /// Set when a long press completes, so the click raised on release is ignored.
    /// </summary>
    bool longPressDone;
    Transform draggedObject;
    /// <summary>
    /// True for an object taken through GrabMapObject; that drag follows the mouse from Update and
    /// ends when button 0 is released, not on pointer up.
    /// </summary>
    bool grabbed;
    bool panning;
    /// <summary>
    /// Set once a drag begins, so the click raised on release is ignored.
    /// </summary>
    bool dragging;
    Vector3 lastCell;
    Vector3 shakeOffset;

    public static Camera CameraActive { get { return instance != null ? instance.camera : Camera.main; } }

    public static List<Transform> CurrentZoomTargets { get { return instance.followTargets; } }

    void Awake()
    {
        instance = this;
        if (camera == null)
            camera = GetComponent<Camera>() ?? Camera.main;
        zoom = Vector3.Distance(transform.position, GetPivot());
        GraphicRaycasterEx.OnRaycast += FilterUI;
    }

    void OnDestroy()
    {
        GraphicRaycasterEx.OnRaycast -= FilterUI;
        // Only the current instance clears the shared tables; a stale camera being destroyed
        // leaves them alone.
        if (instance != this)
            return;
        instance = null;
        blocks.Clear();
        allows.Clear();
        UpdateRestrictions();
    }

    #region Restrictions

    public static void Allow(object _owner, Restrictions _allowed, IEnumerable<EntityBase> _targets = null, params GameObject[] _ui)
    {
        allows[_owner] = new Allowance { Allowed = _allowed, Targets = _targets, UITargets = _ui };
        UpdateRestrictions();
    }

    public static void Allow(object _owner, Restrictions _allowed, List<EntityBase> _targets = null, List<GameObject> uiTargets = null)
    {
        allows[_owner] = new Allowance { Allowed = _allowed, Targets = _targets, UITargets = uiTargets };
        UpdateRestrictions();
    }

    public static void Allow(object _owner, Restrictions _allowed, EntityBase _target)
    {
        Allow(_owner, _allowed, new[] { _target });
    }

    public static void Disallow(object _owner)
    {
        allows.Remove(_owner);
        UpdateRestrictions();
    }

    public static void Block(object _owner, Restrictions _restrictions)
    {
        blocks[_owner] = _restrictions;
        UpdateRestrictions();
    }

    public static void Block(Restrictions _restrictions, bool _global)
    {
        // The flag is not read; every global block shares globalOwner, so a second call replaces
        // the first.
        Block(globalOwner, _restrictions);
    }

    public static void Unblock(object _owner)
    {
        blocks.Remove(_owner);
        UpdateRestrictions();
    }

    public static void Unblock(bool _global)
    {
        Unblock(globalOwner);
    }

    public static void UpdateRestrictions()
    {
        // A block owner that also holds an allowance loses the allowed bits, then each allowance
        // restricts every bit it does not allow. Example: with no blocks, Allow(A, Clicks | Drag)
        // gives ~(Clicks | Drag); with no allowances, Block(A, Zoom) gives just Zoom.
        Restrictions result = Restrictions.None;
        foreach (var block in blocks)
        {
            Allowance allowance;
            result |= allows.TryGetValue(block.Key, out allowance) ? block.Value & ~allowance.Allowed : block.Value;
        }
        foreach (var allowance in allows.Values)
            result |= ~allowance.Allowed;
        current = result;
    }

    public static Restrictions GetRestrictions()
    {
        return current;
    }

    /// <summary>
    /// A target matches when it is an allowed entity's view transform or lies under it; entities
    /// without a view are skipped, and null never matches.
    /// </summary>
    static bool IsAllowedTarget(Transform _target)
    {
        if (_target == null)
            return false;
        foreach (var allowance in allows.Values)
        {
            if (allowance.Targets == null)
                continue;
            foreach (EntityBase entity in allowance.Targets)
            {
                Transform view = entity != null ? entity.ViewObjectTransform : null;
                if (view != null && (_target == view || _target.IsChildOf(view)))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false when the object is, or lies under, any allowed UI target; true means it is
    /// outside every allowance.
    /// </summary>
    public static bool CheckUINoChild(GameObject _object)
    {
        foreach (var allowance in allows.Values)
        {
            if (allowance.UITargets == null)
                continue;
            foreach (GameObject ui in allowance.UITargets)
            {
                if (ui != null && (_object == ui || _object.transform.IsChildOf(ui.transform)))
                    return false;
            }
        }
        return true;
    }

    void FilterUI(List<RaycastResult> _results, PointerEventData _data)
    {
        // While UI is restricted, hits outside the allowed UI targets are dropped before OnClickUI
        // sees the list.
        if ((current & Restrictions.UI) != 0)
            _results.RemoveAll(t => t.gameObject != null && CheckUINoChild(t.gameObject));
        if (OnClickUI != null)
            OnClickUI(_results, _data);
    }

    #endregion

    #region Input

    public void OnPointerDown(PointerEventData eventData)
    {
        longPressDone = false;
        dragging = false;
        pressTime = Time.time;
        pressTarget = MapTarget(GetScreenPointObject(eventData.position), true);
        // Charging starts only over an IClickChargeable on the target or a parent, and, while Drag
        // is restricted, only over an allowed target.
        longPressCharging = pressTarget != null && pressTarget.GetComponentInParent<IClickChargeable>() != null
            && ((current & Restrictions.Drag) == 0 || IsAllowedTarget(pressTarget));
        if (longPressCharging && onLongPressStart != null)
            onLongPressStart(pressTarget);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Releasing stops any charge; the pressTime reset keeps Update from charging again.
        BreakLongPress();
        pressTime = -1f;
        // A pointer-driven object drag ends here; a grabbed one is ended by Update when the mouse
        // button is released.
        if (draggedObject != null && !grabbed)
            EndObjectDrag();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Releases that finished a long press or a drag raise no click.
        if (longPressDone || dragging)
            return;
        if (preClick != null)
            preClick();

        Transform target = MapTarget(GetScreenPointObject(eventData.position), false);
        // OnClick is raised before the Clicks restriction is checked, and also for empty space.
        if (OnClick != null)
            OnClick(target);
        if (target == null)
        {
            if (OnEmptyClick != null)
                OnEmptyClick();
            if (onEmptySpaceClick != null)
                onEmptySpaceClick();
            return;
        }
        // Under the Clicks restriction only allowed targets get OnTap; the empty-space callbacks
        // above are not restricted.
        if ((current & Restrictions.Clicks) != 0 && !IsAllowedTarget(target))
            return;
        var clickable = target.GetComponentInParent<IClickable>();
        if (clickable != null)
            clickable.OnTap();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
        // Moving the pointer cancels a long press that is still charging.
        if (!longPressDone)
            BreakLongPress();
        // With no object held yet, the handler may supply one, unless Drag is restricted and the
        // pressed target is not allowed.
        if (draggedObject == null && ((current & Restrictions.Drag) == 0 || IsAllowedTarget(pressTarget)) && onTryObjectDrag != null)
            onTryObjectDrag(ref draggedObject);
        if (draggedObject != null)
        {
            lastCell = draggedObject.position;
            if (OnDragStart != null)
                OnDragStart(draggedObject);
            return;
        }
        // With Move restricted the drag does nothing; otherwise it pans and stops following, so
        // LateUpdate does not pull the camera back.
        if ((current & Restrictions.Move) != 0)
            return;
        panning = true;
        StopFollow();
        if (OnScrollBegin != null)
            OnScrollBegin();
        if (onScroll != null)
            onScroll();
    }

    public void OnDrag(PointerEventData eventData)
    {
        Transform step = null;
        // For a pointer-driven object drag the handler runs on every step with a local reference,
        // so draggedObject is not replaced here.
        if (draggedObject != null && !grabbed && onTryObjectDrag != null)
            onTryObjectDrag(ref step);
        // Panning moves the camera by the ground offset between the previous and current pointer
        // point, so the ground spot under the finger stays under it.
        if (draggedObject != null)
            DragObject(eventData.position);
        else if (panning)
            transform.position += ScreenPointToNavCoord(eventData.position - eventData.delta) - ScreenPointToNavCoord(eventData.position);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        panning = false;
        if (draggedObject != null)
            EndObjectDrag();
    }

    public void OnScroll(PointerEventData eventData)
    {
        if ((current & Restrictions.Zoom) == 0)
            Zoom(zoom - eventData.scrollDelta.y);
    }

    Transform MapTarget(GameObject _object, bool _isLongPress)
    {
        Transform target = _object != null ? _object.transform : null;
        // A null hit skips the subscribers; otherwise each maps the previous result, and a null
        // from one is passed to the next.
        if (target != null && OnClickEntity != null)
        {
            foreach (Func<Transform, bool, Transform> map in OnClickEntity.GetInvocationList())
                target = map(target, _isLongPress);
        }
        return target;
    }

    void DragObject(Vector3 _screenPoint)
    {
        // Map objects snap to the nav grid by their size, so progress fires only when the snapped
        // cell changes.
        Vector3 position = ScreenPointToNavCoord(_screenPoint);
        var mapObject = draggedObject.GetComponent<MapObject>();
        if (mapObject != null)
            position = Map.SnapToNavGrid(position, mapObject.MapSize);
        draggedObject.position = position;
        if (position != lastCell)
        {
            lastCell = position;
            if (onDragCellProgress != null)
                onDragCellProgress();
        }
    }

    void EndObjectDrag()
    {
        draggedObject = null;
        grabbed = false;
        if (onDragEnd != null)
            onDragEnd();
    }

    public void GrabMapObject(MapObject _mapObject)
    {
        BreakLongPress();
        draggedObject = _mapObject.transform;
        lastCell = draggedObject.position;
        grabbed = true;
        if (OnDragStart != null)
            OnDragStart(draggedObject);
    }

    public void BreakLongPress()
    {
        if (!longPressCharging)
            return;
        longPressCharging = false;
        if (onLongPressBreak != null)
            onLongPressBreak();
    }

    void Update()
    {
        // Example: with LongPressTime 1, half a second in gives 0.5; at 1 the chargeable gets
        // OnLongPress and the handler may supply an object to drag.
        if (longPressCharging && pressTime >= 0)
        {
            float progress = Mathf.Clamp01((Time.time - pressTime) / LongPressTime);
            if (onLongPressCharging != null)
                onLongPressCharging(pressTarget, progress);
            if (progress >= 1f)
            {
                longPressCharging = false;
                longPressDone = true;
                var chargeable = pressTarget != null ? pressTarget.GetComponentInParent<IClickChargeable>() : null;
                if (chargeable != null)
                    chargeable.OnLongPress();
                if (onTryObjectDrag != null)
                    onTryObjectDrag(ref draggedObject);
            }
        }
        // Grabbed objects track the mouse while button 0 is held and the camera is not panning;
        // releasing the button ends the drag.
        if (grabbed && draggedObject != null && !panning)
        {
            if (Input.GetMouseButton(0))
                DragObject(Input.mousePosition);
            else
                EndObjectDrag();
        }
    }

    public static void StartDragOverObserving(Component _owner, GameObject _target, Action _onOver)
    {
        instance.StartCoroutine(instance.DragOverObserving(_owner, _target, _onOver));
    }

    IEnumerator DragOverObserving(Component _owner, GameObject _target, Action _onOver)
    {
        // Skips the starting frame, then checks each frame until the target is under the mouse,
        // the button is released or the owner is destroyed; _onOver runs at most once.
        yield return null;
        while (_owner != null && Input.GetMouseButton(0))
        {
            if (Array.IndexOf(GetScreenPointObjects(), _target) >= 0)
            {
                _onOver();
                yield break;
            }
            yield return null;
        }
    }

    #endregion

    #region Camera

    public Vector3 GetPivot()
    {
        // Intersects the view ray with y=0. Example: at (0, 20, -20) looking along (0, -0.707,
        // 0.707) the pivot is the origin; a level view uses the point below.
        Vector3 forward = transform.forward;
        if (Mathf.Abs(forward.y) < 0.0001f)
            return new Vector3(transform.position.x, 0, transform.position.z);
        return transform.position - forward * (transform.position.y / forward.y);
    }

    public float GetZoomValue(ZoomLevel _level)
    {
        // Indexed by ZoomLevel; Normal is 0.5, giving 25 with the default 10 to 40 range.
        float[] levels = { 0f, 0.2f, 0.4f, 0.5f, 0.75f, 1f };
        return Mathf.Lerp(MinZoom, MaxZoom, levels[(int)_level]);
    }

    public void Zoom(ZoomLevel _level)
    {
        Zoom(GetZoomValue(_level));
    }

    public void Zoom(float _zoom)
    {
        Vector3 pivot = GetPivot();
        zoom = Mathf.Clamp(_zoom, MinZoom, MaxZoom);
        transform.position = pivot - transform.forward * zoom;
    }

    public void MoveTo(Vector3 _position, bool _stopFollow)
    {
        if (_stopFollow)
            StopFollow();
        transform.position = _position;
    }

    public void ShowInstant(Vector3 _position)
    {
        Vector3 offset = _position - GetPivot();
        offset.y = 0;
        transform.position += offset;
    }

    public void Show(Vector3 _position, object _owner = null, float _time = 0.5f)
    {
        if (showRoutine != null)
            StopCoroutine(showRoutine);
        showRoutine = StartCoroutine(ShowRoutine(_position, _time));
    }

    IEnumerator ShowRoutine(Vector3 _position, float _time)
    {
        Vector3 start = GetPivot();
        // Moves the pivot from its start to the target over _time seconds, then snaps to it; a
        // non-positive time snaps at once.
        for (float t = 0; t < _time; t += Time.deltaTime)
        {
            ShowInstant(Vector3.Lerp(start, _position, t / _time));
            yield return null;
        }
        ShowInstant(_position);
        showRoutine = null;
    }

    public void ShowObject(Transform _target, object _owner = null, bool _zoomIn = false, Vector3 _offset = default(Vector3), bool _instant = false)
    {
        if (_target == null)
            return;
        StopFollow();
        if (_instant)
            ShowInstant(_target.position + _offset);
        else
            Show(_target.position + _offset, _owner);
        if (_zoomIn)
            Zoom(ZoomLevel.Close);
    }

    public Vector3 GetCenterOffset(MapObject _mapObject)
    {
        return _mapObject.BoundingBox.center - _mapObject.transform.position;
    }

    public void ClearTarget()
    {
        StopFollow();
        if (showRoutine != null)
            StopCoroutine(showRoutine);
        showRoutine = null;
    }

    public void Follow(Transform _target)
    {
        Follow(new List<Transform> { _target });
    }

    public void Follow(List<Transform> _targets)
    {
        // Passing followTargets itself must not clear it, as that would also empty the source.
        if (_targets != followTargets)
        {
            followTargets.Clear();
            followTargets.AddRange(_targets);
        }
    }

    public void StopFollow()
    {
        followTargets.Clear();
    }

    void LateUpdate()
    {
        // Destroyed targets are dropped and the camera centres on the average of the rest: (0,0,0)
        // and (10,0,4) give (5,0,2).
        followTargets.RemoveAll(t => t == null);
        if (followTargets.Count > 0)
        {
            Vector3 center = Vector3.zero;
            foreach (Transform target in followTargets)
                center += target.position;
            ShowInstant(center / followTargets.Count);
        }
    }

    public static void SetCameraShake(int _milliseconds, bool _fade, float _amplitude)
    {
        instance.StartCoroutine(instance.Shake(_milliseconds / 1000f, _fade, _amplitude));
    }

    IEnumerator Shake(float _time, bool _fade, float _amplitude)
    {
        for (float t = 0; t < _time; t += Time.deltaTime)
        {
            float amplitude = _fade ? _amplitude * (1f - t / _time) : _amplitude;
            // The previous offset is removed before a new random horizontal one is added, so the
            // base position returns at the end; fade lowers the amplitude linearly.
            transform.position -= shakeOffset;
            shakeOffset = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f)) * amplitude;
            transform.position += shakeOffset;
            yield return null;
        }
        transform.position -= shakeOffset;
        shakeOffset = Vector3.zero;
    }

    #endregion

    #region Queries

    public Vector3 ScreenPointToNavCoord()
    {
        return ScreenPointToNavCoord(Input.mousePosition);
    }

    public Vector3 ScreenPointToNavCoord(Vector3 _screenPoint, Camera _camera = null)
    {
        // Same plane intersection as GetPivot, for a screen ray; a level ray returns its origin
        // dropped onto y=0.
        Ray ray = (_camera ?? camera).ScreenPointToRay(_screenPoint);
        if (Mathf.Abs(ray.direction.y) < 0.0001f)
            return new Vector3(ray.origin.x, 0, ray.origin.z);
        return ray.origin - ray.direction * (ray.origin.y / ray.direction.y);
    }

    public GameObject[] GetScreenPointObjects(int _pointer = 0)
    {
        return GetScreenPointObjects(Input.mousePosition);
    }

    GameObject[] GetScreenPointObjects(Vector3 _screenPoint)
    {
        // RaycastAll returns hits in no set order, so they are sorted nearest first; only the
        // clickable layers within 1000 units count.
        RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(_screenPoint), 1000f, LayersManager.clickable);
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        return Array.ConvertAll(hits, t => t.collider.gameObject);
    }

    public GameObject GetScreenPointObject()
    {
        return GetScreenPointObject(Input.mousePosition);
    }

    GameObject GetScreenPointObject(Vector3 _screenPoint)
    {
        GameObject[] objects = GetScreenPointObjects(_screenPoint);
        return objects.Length > 0 ? objects[0] : null;
    }

    public GameObject FindNearest(IList<GameObject> _objects)
    {
        Vector3 pivot = GetPivot();
        GameObject nearest = null;
        foreach (GameObject obj in _objects)
        {
            // Compares ground distance to the pivot, ignoring height; nulls are skipped, ties keep
            // the earlier object, and an empty list gives null.
            if (obj != null && (nearest == null || Distance(obj.transform.position, pivot) < Distance(nearest.transform.position, pivot)))
                nearest = obj;
        }
        return nearest;
    }

    public T FindNearest<T>(IList<T> _entities) where T : EntityBase
    {
        Vector3 pivot = GetPivot();
        T nearest = null;
        foreach (T entity in _entities)
        {
            if (entity != null && (nearest == null || Distance(entity.ViewObjectPosition, pivot) < Distance(nearest.ViewObjectPosition, pivot)))
                nearest = entity;
        }
        return nearest;
    }

    public void SortByDistance(List<EntityBase> _entities, Vector3 _point)
    {
        _entities.Sort((a, b) => Distance(a.ViewObjectPosition, _point).CompareTo(Distance(b.ViewObjectPosition, _point)));
    }

    static float Distance(Vector3 _a, Vector3 _b)
    {
        _a.y = _b.y = 0;
        return Vector3.Distance(_a, _b);
    }

    #endregion
}
