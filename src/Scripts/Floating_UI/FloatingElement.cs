/*
 * Keeps a pooled UI marker over one or more targets, projecting world or UI positions into its
 * parent's rect. Set or Add fill the target list. Each LateUpdate drops destroyed targets, eases
 * between the two targets around the fractional CurrentTarget and calls OnUpdate, or asks
 * FloatingGUI to clean up when no targets remain. Subclasses drive CurrentTarget and hook OnShow
 * and OnHide.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using PathologicalGames;
using UnityEngine;

public class FloatingElement : SpawnableUI
{
    #region Variables

    protected TweenAlpha alphaTweener;
    protected RectTransform rectTransform;
    protected RectTransform canvasRectT;

    /// <summary>
    /// Fractional index into Targets: the whole part picks the left target, and the fraction is the
    /// blend toward the next one.
    /// </summary>
    private float currentTarget;

    protected List<TargetElement> Targets = new List<TargetElement>();

    /// <summary>
    /// FloatingGUI anchors show only elements that are both active and visible.
    /// </summary>
    [NonSerialized] public bool IsActive = true;
    [NonSerialized] public bool IsVisible = true;

    #endregion

    #region Properties

    /// <summary>
    /// Space, Target and Offset read the first target, or a placeholder with a null Target when the
    /// list is empty.
    /// </summary>
    public UISpace Space
    {
        get { return GetTarget(0).Space; }
    }

    public Transform Target
    {
        get { return GetTarget(0).Target; }
    }

    public Vector3 Offset
    {
        get { return GetTarget(0).Offset; }
    }

    protected float CurrentTarget
    {
        get { return currentTarget; }
        // Clamped into the index range, so a negative value rests on the first target.
        set { currentTarget = Mathf.Clamp(value, 0, Targets.Count - 1); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// RectSpace adds the offset in canvas units after projecting through the HUD camera;
    /// WorldSpace adds it in world units before projecting through the main camera. Either way the
    /// result is local to _uiTarget.
    /// </summary>
    public static Vector2 GetPosition(Vector3 _position, Vector3 _offset, RectTransform _uiTarget,
        UISpace _space = UISpace.WorldSpace)
    {
        if (_space == UISpace.RectSpace)
        {
            var position = RectTransformUtility.WorldToScreenPoint(HUD.Camera, _position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_uiTarget, position, HUD.Camera, out position);
            return position + (Vector2) _offset;
        }
        else
        {
            var position = RectTransformUtility.WorldToScreenPoint(Camera.main, _position + _offset);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_uiTarget, position, HUD.Camera, out position);
            return position;
        }
    }

    #endregion

    #region Functions

    protected virtual void Awake()
    {
        alphaTweener = GetComponent<TweenAlpha>();
        alphaTweener.duration = 0.2f;
        rectTransform = transform as RectTransform;
    }

    private void OnTransformParentChanged()
    {
        // Keeps canvasRectT on the current parent, which LateUpdate projects into.
        if (transform.parent)
        {
            canvasRectT = transform.parent.GetComponent<RectTransform>();
        }
    }
    protected virtual void OnEnable()
    {
        // Restarts the fade on each enable, so a reused element fades in again.
        alphaTweener.ResetToBeginning();
        alphaTweener.PlayForward();
    }
    protected virtual void OnDisable() { }

    protected virtual void OnShow() { }

    protected virtual void OnHide() { }

    public void Show()
    {
        OnShow();
        alphaTweener.PlayForward();
        alphaTweener.onFinished = null;
    }

    public void Hide()
    {
        OnHide();
        Despawn();
    }

    protected TargetElement GetTarget(int _index)
    {
        if (Targets.Count == 0) return nullTarget;
        _index = Mathf.Clamp(_index, 0, Targets.Count - 1);
        return Targets[_index];
    }

    private static TargetElement nullTarget = new TargetElement(null, Vector3.zero);

    public virtual void Set(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null)
    {
        // A target inside a window moves this element next to that window, one sibling after it,
        // so it draws above the window.
        var targetRect = _target as RectTransform;
        if (targetRect != null)
        {
            var parent = targetRect.GetComponentsInParent<Mimenia.SDK.GUI.WindowBase>(true).First();
            if (parent != null)
            {
                var index = parent.transform.GetSiblingIndex();
                transform.SetParent(parent.transform.parent, false);
                transform.SetSiblingIndex(index + 1);
            }
        }

        canvasRectT = transform.parent.GetComponent<RectTransform>();

        Targets.Clear();
        Add(_target, _offset, _tweener);
    }

    public virtual void Add(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null)
    {
        Targets.Add(new TargetElement(_target, _offset, _tweener));
    }

    protected virtual void OnUpdate(TargetElement _left, TargetElement _right, float _mix) { }

    /// <summary>
    /// With three targets and CurrentTarget 1.25, left is Targets[1], right is Targets[2], and the
    /// position is eased a quarter of the way using the left target's easing; at 2.0 both sides
    /// clamp to the last target.
    /// </summary>
    private void LateUpdate()
    {
// Remove null targets
        for (var i = Targets.Count - 1; i >= 0; i--)
        {
            // Destroyed Unity objects compare equal to null here, so their entries are removed
            // too.
            if (Targets[i].Target == null)
                Targets.RemoveAt(i);
        }

// Check if need to destroy itself
        if (Targets.Count == 0)
        {
            // With no targets, the position is left as it was.
            FloatingGUI.CheckUnused();
            return;
        }

        Vector2 position;
        if (Targets.Count > 1)
        {
            var index = Mathf.FloorToInt(CurrentTarget);
            var left = GetTarget(index);
            var right = GetTarget(index + 1);
            var value = CurrentTarget - index;

            position = left.Ease(left.GetPosition(canvasRectT), right.GetPosition(canvasRectT), value);
            OnUpdate(left, right, value);
        }
        else
        {
            var target = GetTarget(0);
            position = target.GetPosition(canvasRectT);
            OnUpdate(target, target, 0);
        }

        rectTransform.localPosition = position;
    }

    #endregion

    #region Inner Classes

    protected class TargetElement
    {
        public Transform Target;
        public Vector3 Offset;
        public UISpace Space;
        public Easing.EaseFunction Tweener;

        public TargetElement(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null)
        {
            Target = _target;
            Offset = _offset;
            Space = _target as RectTransform == null ? UISpace.WorldSpace : UISpace.RectSpace;
            Tweener = _tweener ?? Easing.linear;

            if (Space == UISpace.RectSpace)
            {
                var r = (RectTransform) Target;
                var size = r.sizeDelta;
                // UI offsets count in half-sizes from the rect centre: sizeDelta (100, 40), pivot
                // (0, 0) and offset (0, 1) give (50, 20) to reach the centre plus (0, 20), so (50,
                // 40), the midpoint of the top edge.
                Offset = Vector3.Scale(size, -r.pivot + Vector2.one * 0.5f) + Vector3.Scale(Offset, size) * 0.5f;
            }
        }

        public float Ease(float _left, float _right, float _value)
        {
            return Tweener(_left, _right, _value);
        }

        public Vector2 Ease(Vector2 _left, Vector2 _right, float _value)
        {
            return new Vector2(Tweener(_left.x, _right.x, _value)
                , Tweener(_left.y, _right.y, _value));
        }

        public Vector3 Ease(Vector3 _left, Vector3 _right, float _value)
        {
            return new Vector3(Tweener(_left.x, _right.x, _value)
                , Tweener(_left.y, _right.y, _value)
                , Tweener(_left.z, _right.z, _value));
        }

        public Vector2 GetPosition(RectTransform _uiTarget)
        {
            if (Target == null) return Vector2.zero;
            return FloatingElement.GetPosition(Target.position, Offset, _uiTarget, Space);
        }
    }

    #endregion
}
