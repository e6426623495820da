/*
 * Static registry for tutorial pointers, keyed by any owner object. Spawns holds each owner's
 * element; Shown groups elements by the Transform they point at, so only one per target is
 * displayed; and Visibility keeps per-owner show flags that outlive the element. One element at a
 * time holds focus through active, and every change to focus or visibility refreshes all anchors.
 * ArrowShow and HandBegin first hide the owner's previous pointer, which also keeps Spawns.Add
 * from meeting a duplicate key. Elements that lose every target call CheckUnused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using PathologicalGames;
using UnityEngine;

public sealed class FloatingGUI : MonoBehaviour
{

    #region Variables

    private static readonly Dictionary<object, FloatingElement> Spawns = new Dictionary<object, FloatingElement>();
    private static readonly Dictionary<object, bool> Visibility = new Dictionary<object, bool>();
    private static readonly Dictionary<Transform, Anchor> Shown = new Dictionary<Transform, Anchor>();

    /// <summary>
    /// The focused element: while it is set, the others are marked inactive, and null means all
    /// elements count as active.
    /// </summary>
    private static FloatingElement active = null;

    #endregion
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static methods keep their state without it.
    /// </summary>
    public static FloatingGUI instance;
    #region Functions

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Owners without a spawned element are ignored.
    /// </summary>
    public static void SetActive(object _owner)
    {
        var e = Spawns.GetOrDefault(_owner);
        if (e != null)
        {
            SetActive(e);
        }
    }

    private static void SetActive(FloatingElement _elem)
    {
        if (active == _elem)
            return;

        // Hand could overlap everything above it
        if (active is TutorialHand && !(_elem is TutorialHand))
        {
            // While a hand holds focus, the new element is only marked inactive, and focus stays
            // with the hand.
            _elem.IsActive = false;
            foreach (var item in Shown.Values)
                item.Refresh();
            return;
        }

        foreach (var item in Spawns.Values)
            item.IsActive = false;
        _elem.IsActive = true;
        foreach (var item in Shown.Values)
            item.Refresh();
        
        active = _elem;
    }

    /// <summary>
    /// Clears focus, so every element counts as active again.
    /// </summary>
    public static void SetActive()
    {
        active = null;
        foreach (var item in Spawns.Values)
            item.IsActive = true;
        foreach (var item in Shown.Values)
            item.Refresh();
    }

    #region Tutorial Hand

    /// <summary>
    /// A null owner falls back to the game camera instance, so calls made without an owner share
    /// one slot.
    /// </summary>
    public static void HandBegin(object _owner, Transform _target, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if (_owner == null) _owner = GameCamera.instance;
        Hide(_owner);
        if (_target == null) return;

        var arrow = PoolManager.Pools["gui"].Spawn("FT2Arrow").GetComponent<TutorialHand>();
        arrow.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        arrow.Show();
        arrow.Set(_target, _offset, _easer);

        Show(_owner, _target, arrow);

        HandAppend(_owner, _target, _easer, _offset);
    }

    /// <summary>
    /// Adds a stop to the owner's existing hand, or starts a new hand when the owner has none; a
    /// null target adds nothing.
    /// </summary>
    public static void HandAppend(object _owner, Transform _target, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if (_owner == null) _owner = GameCamera.instance;
        var target = Get(_owner);
        if (target != null)
        {
            if (_target != null)
                target.Add(_target, _offset, _easer);
        }
        else
        {
            HandBegin(_owner, _target, _easer, _offset);
        }
    }

    public static void HandAppend(object _owner, EntityBase _entity, Easing.EaseFunction _easer = null,
        Vector3 _offset = default(Vector3))
    {
        if (_entity == null)
        {
            HandAppend(_owner, (Transform)null, null, default(Vector3));
            return;
        }

        // Each offset component is scaled by the larger of the map size and world size, keeping
        // the original where that is larger: offset (0, 1, 0) with sizes (2, 2, 2) and (1, 3, 1)
        // gives (0, 3, 0), while -1 scaled to -3 stays -1.
        var mapData = _entity.GetData<ComponentMapObjectData>();

        HandAppend(_owner, _entity.ViewObjectTransform, _easer,
            mapData == null ? _offset : Vector3.Max(_offset, Vector3.Scale(_offset, Vector3.Max(mapData.MapSize, mapData.Settings.WorldSize))));
    }

    #endregion

    #region Tutorial Arrow

    public static void ArrowShow(object _owner, Transform _target, Vector3 _offset = default(Vector3), float _rotation = 0)
    {
        if (_owner == null) _owner = GameCamera.instance;
        Hide(_owner);
        if (_target == null) return;

        var arrow = PoolManager.Pools["gui"].Spawn("TutorialArrow").GetComponent<TutorialArrow>();
        arrow.Show();
        arrow.Set(_target, _offset, null);
        // The rotation is applied after Set, around the element's Z axis.
        arrow.transform.Rotate(0, 0, _rotation);

        Show(_owner, _target, arrow);
    }

    public static void ArrowShow(object _owner, EntityBase _entity, Vector3 _offset = default(Vector3), float _rotation = 0)
    {
        if (_entity == null)
        {
            ArrowShow(_owner, (Transform)null, default(Vector3), 0);
            return;
        }

        var mapData = _entity.GetData<ComponentMapObjectData>();

        ArrowShow(_owner, _entity.ViewObjectTransform, mapData == null ? _offset : Vector3.Max(_offset, Vector3.Scale(_offset, Vector3.Max(mapData.MapSize, mapData.Settings.WorldSize))), _rotation);
    }

    #endregion

    private static FloatingElement Get(object _owner)
    {
        return Spawns.GetOrDefault(_owner);
    }


    /// <summary>
    /// The element's visibility comes from any flag stored for the owner before it spawned; it then
    /// joins the anchor of its target and takes focus.
    /// </summary>
    private static void Show(object _owner, Transform _parent, FloatingElement _arrow)
    {
        Spawns.Add(_owner, _arrow);
        _arrow.IsVisible = IsVisible(_owner);

        if (_parent != null)
        {
            Anchor anchor;
            if (!Shown.TryGetValue(_parent, out anchor))
            {
                anchor = new Anchor();
                Shown.Add(_parent, anchor);
            }

            anchor.Add(_arrow);
        }

        SetActive(_arrow);
    }

    public static void Hide(object _owner)
    {
        var target = Get(_owner);
        if (!ReferenceEquals(target, null))
        {
            Hide(_owner, target.Target, target);
        }
    }

    private static void Hide(object _owner, Transform _parent, FloatingElement _arrow)
    {
        Spawns.Remove(_owner);

        Anchor anchor;
        if (_parent != null && Shown.TryGetValue(_parent, out anchor))
        {
            anchor.Remove(_arrow);
            // An anchor is dropped once its last element leaves.
            if (anchor.Count == 0)
                Shown.Remove(_parent);
        }

        _arrow.Hide();

        // Losing the focused element returns focus to every element.
        if (active == _arrow)
            SetActive();
    }

    public static void CheckUnused()
    {
        var pairs = Spawns.ToArray();
        for (int i = pairs.Length - 1; i >= 0; --i)
            if (pairs[i].Key == null)
                Spawns.Remove(pairs[i]);
        
        var anchors = Shown.ToArray();
        for (int i = anchors.Length - 1; i >= 0; --i)
        {
            var p = anchors[i];
            // Unity's == reports destroyed Transforms as null while ReferenceEquals still sees the
            // object, so this picks targets that were destroyed; their elements are hidden and the
            // anchor is removed.
            if (p.Key == null && !ReferenceEquals(p.Key, null))
            {
                foreach (var target in p.Value)
                    target.Hide();

                Shown.Remove(p.Key);
            }
        }
    }

    public static void SetVisible(object _owner, bool _isVisible)
    {
        // The flag is stored even without an element, so a later Show picks it up.
        Visibility.Replace(_owner, _isVisible);

        var target = Spawns.GetOrDefault(_owner);
        if (!ReferenceEquals(target, null))
            target.IsVisible = _isVisible;

        foreach (var item in Shown.Values)
        {
            item.Refresh();
        }
    }

    public static void ClearVisible(object _owner)
    {
        // Forgets the stored flag, so the next element for this owner starts visible; a live
        // element keeps its current flag.
        Visibility.Remove(_owner);
    }

    public static bool DoesExists(object _owner)
    {
        return Spawns.ContainsKey(_owner);
    }

    public static Transform GetTarget(object _owner)
    {
        var t = Spawns.GetOrDefault(_owner);

        return !ReferenceEquals(t, null) ? t.Target : null;
    }

    public static bool IsVisible(object _owner)
    {
        return Visibility.GetOrDefault(_owner, true);
    }

    #endregion

    #region Inner Classes

    /// <summary>
    /// Elements pointing at the same Transform; Refresh shows at most one of them.
    /// </summary>
    private class Anchor : IEnumerable<FloatingElement>
    {
        private List<FloatingElement> Items = new List<FloatingElement>();

        public void Add(FloatingElement _element)
        {
            Items.Add(_element);
            Refresh();
        }

        public void Remove(FloatingElement _element)
        {
            Items.Remove(_element);
            Refresh();
        }
        
        public int Count { get { return Items.Count; } }

        public void Refresh()
        {
            if (Items.Count == 0)
                return;

            // Only the first element that is both active and visible is switched on: for A hidden,
            // B shown and C shown, A and C go off and B stays on.
            var active = true;
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].IsActive && Items[i].IsVisible)
                {
                    Items[i].gameObject.SetActive(active);
                    active = false;
                }
                else
                {
                    Items[i].gameObject.SetActive(false);
                }
            }
        }

        public IEnumerator<FloatingElement> GetEnumerator()
        {
            if (Items.Count == 0) yield return null;
            foreach (var item in Items)
                yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    #endregion
}
