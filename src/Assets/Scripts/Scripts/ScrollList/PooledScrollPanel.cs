/*
 * Virtualized vertical list: every data object gets a row slot in elements, but only rows inside
 * the viewport range get a visual item. Visual items come from a stack of inactive ones or are
 * instantiated from ElementPrefab. Scroll changes turn the ScrollRect's normalized position into a
 * pixel band. CheckVisibility turns that band into a row index range, returns the visuals of rows
 * that left it to the pool, and shows rows that entered it, either at once or one by one through
 * the Shower coroutine when ShowTimeout is not negative. All rows share the prefab's height, which
 * fixes both the content size and the row positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PooledScrollPanel : MonoBehaviour
{
    /// <summary>
    /// One row: its data and, only while the row is displayed, the item showing it.
    /// </summary>
    private class ItemLink
    {
        public object Data;
        public IPooledScrollPanelItem Visual;
    }


    public GameObject ElementPrefab;
    [SerializeField, HideInInspector]
    private bool IsAsset;

    public ScrollRect Scroller;

    /// <summary>
    /// Zero still queues rows, but shows one per frame, since the wait object is then null.
    /// </summary>
    [Tooltip("Паузы между показами элементов в секундах. Отрицательные значения - моментальный показ")]
    public float ShowTimeout = -1;

    /// <summary>
    /// Extra rows, in row units, added to the top and bottom edges of the visible band before
    /// flooring.
    /// </summary>
    public Vector2 ViewSizeOffsets = Vector2.zero;

    public event Action<IPooledScrollPanelItem> OnItemShow;
    public event Action<IPooledScrollPanelItem> OnItemHide;

    private RectTransform contentRectTransform;
    private RectTransform viewTransform;

    private float viewHeight => viewTransform.rect.height;
    /// <summary>
    /// Scrollable distance: content height minus viewport height.
    /// </summary>
    private float contentHeightKoef => contentHeight - viewTransform.rect.height;


    private List<ItemLink> elements = new List<ItemLink>();
    private Stack<IPooledScrollPanelItem> prefabsPool = new Stack<IPooledScrollPanelItem>();

    private float elementHeight;
    private float contentHeight;

    /// <summary>
    /// Visible band in content pixels measured from the top, with x the upper edge and y the lower;
    /// it starts at the top of the list.
    /// </summary>
    private Vector2 bounds;

    /// <summary>
    /// Inclusive row range shown at the last check; -1 forces the next check to redo everything.
    /// </summary>
    private int top = -1;
    private int bottom = -1;

    private WaitForSeconds timeoutRoutine;

    private float offset;

    /// <summary>
    /// Row indices waiting for Shower, in the order they entered the view.
    /// </summary>
    private List<int> showElements = new List<int>();
    private Coroutine showingCoroutine;


    private void Awake()
    {
        contentRectTransform = Scroller.content;
        viewTransform = (RectTransform)(Scroller.viewport != null ? Scroller.viewport.transform : Scroller.transform);

        var elementRectTransform = (RectTransform) ElementPrefab.transform;
        elementHeight = elementRectTransform.rect.height;
            // The prefab's pivot y, used in Show to place each row's top edge at its index times
            // elementHeight below the content top.
            offset = elementRectTransform.pivot.y;

        // Null when ShowTimeout is not positive, so Shower then yields one frame per row.
        timeoutRoutine = ShowTimeout > 0 ? new WaitForSeconds(ShowTimeout) : null;

        bounds = new Vector3(0, viewHeight);

        // A prefab that is a scene object is hidden and reused as the first pooled item instead of
        // staying visible.
        if (!IsAsset)
        {
            ElementPrefab.gameObject.SetActive(false);
            prefabsPool.Push(ElementPrefab.GetComponent<IPooledScrollPanelItem>());
        }
    }
    private void OnEnable()
    {
        Scroller.onValueChanged.AddListener(OnViewMove);
    }
    private void OnDisable()
    {
        // Clearing the handle lets CheckVisibility start a new Shower after the panel is enabled
        // again.
        showingCoroutine = null;
        Scroller.onValueChanged.RemoveListener(OnViewMove);
    }
    private void OnViewMove(Vector2 _newPos)
    {
        // Normalized y is 1 at the top. Example: content 1000, viewport 200 and y 0.5 give pos 400
        // and a band of 400..600.
        float pos = (1 - _newPos.y) * contentHeightKoef;
        bounds = new Vector2(pos, pos + viewHeight);
        CheckVisibility();
    }


    private void AddNoCheck(object _data)
    {
        elements.Add(new ItemLink() { Data = _data});
        // Content height tracks element count times row height, so the ScrollRect's range matches
        // the data.
        contentHeight = elements.Count * elementHeight;
        contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
    }
    public void Add(object _data)
    {
        AddNoCheck(_data);
        CheckVisibility();
    }
    
    public void Remove(object _data)
    {
        // Reference comparison scanning from the end, so only the last matching entry is removed.
        for (int i = elements.Count - 1; i >= 0; i--)
            if (elements[i].Data == _data)
            {
                // Every row from the removed one down shifts index, so all their visuals are
                // returned; the range reset then forces them to be shown again at their new
                // positions.
                for (int k = elements.Count - 1; k >= i; k--)
                    Push(k);

                // Queued indices behind the removed row move up by one to keep pointing at the
                // same data.
                for (int j = showElements.Count - 1; j >= 0; j--)
                    if (showElements[j] > i)
                        showElements[j]--;

                elements.RemoveAt(i);
                top = -1;
                bottom = -1;

                CheckVisibility();

                return;
            }
    }

    public void Set(IList<object> _data, bool _resetScroll = true)
    {
        Clear();
        for (int i = 0; i < _data.Count; i++)
            AddNoCheck(_data[i]);
        if (_resetScroll)
            ScrollTo(0);
        else
            CheckVisibility();
    }
    /// <summary>
    /// Generic overload because IList&lt;T&gt; does not convert to IList&lt;object&gt;; it is
    /// limited to reference types.
    /// </summary>
    public void Set<T>(IList<T> _data, bool _resetScroll = true) where T: class
    {
        Clear();
        for (int i = 0; i < _data.Count; i++)
            AddNoCheck(_data[i]);
        if (_resetScroll)
            ScrollTo(0);
        else
            CheckVisibility();
    }

    public void ScrollTo(Func<object, bool> _match)
    {
        for (int i = 0; i < elements.Count; i++)
            if (_match(elements[i].Data))
            {
                ScrollTo(i);
                return;
            }
    }

    /// <summary>
    /// Places the content so row _index sits at the viewport top (index 3 with 50-pixel rows gives
    /// y 150), then derives the matching normalized position to update the band and stops scroll
    /// inertia.
    /// </summary>
    public void ScrollTo(int _index)
    {
        contentRectTransform.localPosition = contentRectTransform.localPosition.SetY(elementHeight * _index);
        OnViewMove(new Vector2(0, 1 - contentRectTransform.localPosition.y / contentHeight));
        Scroller.velocity = Vector2.zero;
        CheckVisibility();
    }

    /// <summary>
    /// A visible match is returned, scrolled to first when forced. A hidden match is scrolled to
    /// and shown only when forced; otherwise the search moves on to later matches, and null is
    /// returned when none qualifies.
    /// </summary>
    public IPooledScrollPanelItem Find(Func<object, bool> _match, bool _forced = false)
    {
        for (int i = 0; i < elements.Count; i++)
        {
            var link = elements[i];
            if (_match(link.Data))
            {
                if (link.Visual != null)
                {
                    if (_forced)
                        ScrollTo(i);
                    return link.Visual;
                }
                else if (_forced)
                {
                    ScrollTo(i);
                    Show(i);
                    return link.Visual;
                }
            }
        }
        return null;
    }
    
    public void Clear()
    {
        showElements.Clear();
        for (int i = elements.Count - 1; i >= 0; i--)
            Push(i);
        elements.Clear();
        top = -1;
        bottom = -1;
    }

    
    private void CheckVisibility()
    {
        // Example: 50-pixel rows, a band of 120..320 and zero offsets give rows 2..6. With no
        // elements the clamp usually yields -1; Push ignores out-of-range indices and the show
        // loop is skipped.
        var newTop = Mathf.Clamp(Mathf.FloorToInt(bounds.x / elementHeight + ViewSizeOffsets.x), 0, elements.Count - 1);
        var newBot = Mathf.Clamp(Mathf.FloorToInt(bounds.y / elementHeight + ViewSizeOffsets.y), 0, elements.Count - 1);

        if (newTop == top && newBot == bottom)
            return;

        // Rows that scrolled off above and below are returned to the pool; the old range may be
        // -1, which Push ignores.
        for (int i = top; i < newTop; i++)
            Push(i);
        for (int i = bottom; i > newBot; i--)
            Push(i);

        if (elements.Count > 0)
            for (int i = newTop; i <= newBot; i++)
            {
                var element = elements[i];
                if (element.Visual == null)
                {
                    if (ShowTimeout >= 0)
                    {
                        // A row already queued is not queued twice; a running Shower picks up
                        // newly added rows.
                        if (showElements.Contains(i))
                            continue;

                        showElements.Add(i);

                        if (showingCoroutine == null)
                            showingCoroutine = StartCoroutine(Shower());
                    }
                    else
                        Show(i);
                }
            }

        top = newTop;
        bottom = newBot;
    }


    /// <summary>
    /// Shows queued rows front first, waiting timeoutRoutine between them, and clears its handle
    /// once the queue is empty.
    /// </summary>
    private IEnumerator Shower()
    {
        while (showElements.Count > 0)
        {
            Show(showElements[0]);
            showElements.RemoveAt(0);
            yield return timeoutRoutine;
        }

        showingCoroutine = null;
    }


    private IPooledScrollPanelItem Show(int _index)
    {
        var link = elements[_index];
        if (link.Visual != null)
            return link.Visual;

        var toShow = Pop();
        link.Visual = toShow;

        toShow.Data = link.Data;
        // Local position refers to the pivot, so with pivot p the row's top edge ends at -index
        // times elementHeight. Example: pivot 1, index 2 and 50-pixel rows give y -100.
        toShow.transform.localPosition = new Vector3(0, (-_index + offset - 1) * elementHeight, 0);

        toShow.OnShow();
        if (OnItemShow != null)
            OnItemShow(toShow);

        // Data is copied back after OnShow and the event, so the item or a listener may replace
        // what the row holds.
        link.Data = toShow.Data;

        return toShow;
    }
    /// <summary>
    /// Instantiated items are parented under the content without keeping their world position.
    /// </summary>
    private IPooledScrollPanelItem Pop()
    {
        IPooledScrollPanelItem item;
        if (prefabsPool.Count == 0)
        {
            var toCreate = Instantiate(ElementPrefab.gameObject);
            toCreate.transform.SetParent(contentRectTransform, false);
            item = toCreate.GetComponent<IPooledScrollPanelItem>();
        }
        else
        {
            item = prefabsPool.Pop();
        }

        item.gameObject.SetActive(true);
        return item;
    }
    private void Push(int _index)
    {
        // The unsigned cast rejects negative and too-large indices in one comparison, which covers
        // the -1 range markers.
        if ((uint)_index >= elements.Count)
            return;

        // Removing the row from the show queue first means a row that leaves before its turn is
        // never shown.
        showElements.Remove(_index);

        var link = elements[_index];
        var toPush = link.Visual;
        if (toPush == null)
            return;

        // The item goes back to the pool before the hide callbacks, but Data is cleared only after
        // them, so OnHide and OnItemHide still see it.
        prefabsPool.Push(toPush);

        toPush.OnHide();
        if (OnItemHide != null)
            OnItemHide(toPush);

        toPush.Data = null;
        toPush.gameObject.SetActive(false);

        link.Visual = null;
    }
}


/// <summary>
/// Base item with settable Data and empty show and hide hooks; the explicit interface members give
/// the interface this component's own gameObject and transform.
/// </summary>
public class PooledScrollPanelItem: MonoBehaviour, IPooledScrollPanelItem
{
    public virtual object Data
    {
        get; set;
    }
    public virtual void OnShow() { }
    public virtual void OnHide() { }

    GameObject IPooledScrollPanelItem.gameObject => base.gameObject;
    Transform IPooledScrollPanelItem.transform => base.transform;
}
