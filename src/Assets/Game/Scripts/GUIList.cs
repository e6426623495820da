/*
 * Pools list entries cloned from a prefab. Entries are hidden rather than destroyed and are shown
 * again on demand. Callers can size the whole list at once (RefreshList, Clear), fetch an entry by
 * slot (GetItem, getElement), or fetch one by condition (GetItem with a predicate). A new clone is
 * appended only when no pooled entry fits.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIList : MonoBehaviour
{
    [SerializeField]
    Transform prefab;
    /// <summary>
    /// When false, the prefab is a scene object that Awake hides, so only its clones are seen.
    /// </summary>
    [SerializeField, HideInInspector]
    bool prefabIsAsset;
    public Transform grid;

    public List<GUIItem> entries = new List<GUIItem>();

    public GUIItem this[int index] { get { return entries[index]; } }
    public int count { get { return entries.Count; } }

	void Awake()
	{
		if (!prefabIsAsset)
			prefab.gameObject.SetActive(false);
	}

    /// <summary>
    /// Shows the first amount entries, hides the rest, then appends until the pool reaches amount;
    /// with 3 pooled and amount 5, all 3 are shown and 2 are added.
    /// </summary>
    public void RefreshList(int amount)
    {
        ActivateAvailableObjects(amount);
        if (entries.Count < amount)
        {
            int diff = amount - entries.Count;
            for (int i = 0; i < diff; i++)
                AddItemObject();
        }
    }

    /// <summary>
    /// amount is clamped to the pool size so the activation loop stays in range; slots from amount
    /// onward are hidden, and null slots are skipped.
    /// </summary>
    void ActivateAvailableObjects(int amount)
    {
        if (entries.Count < amount)
            amount = entries.Count;
        for(int i = 0; i < amount; i++)
            entries[i].gameObject.SetActive(true);
        for (int i = amount; i < entries.Count; i++)
        {
            if (entries[i] != null)
                entries[i].gameObject.SetActive(false);
        }
    }

    GUIItem AddItemObject(bool gameObjActive = true)
    {
        // The clone is created without a parent, so scale and position are reset after it is
        // parented to this object rather than to grid.
        Transform tr = Instantiate(prefab);
        tr.SetParent(transform);
        tr.localScale = Vector3.one;
        tr.localPosition = Vector3.zero;
        GUIItem item = tr.gameObject.GetComponent<GUIItem>();
        // Set before Add, so the index matches the new entry's position in entries.
        item.index = entries.Count;
        item.gameObject.SetActive(gameObjActive);
        entries.Add(item);

        return item;
    }

    /// <summary>
    /// Reuses and shows the entry at _index, or appends one entry when _index is past the end, even
    /// if several slots are missing. Either way the entry is stamped with _index. With
    /// _createIfNotExists false, that case returns null.
    /// </summary>
    public GUIItem GetItem(int _index, bool _createIfNotExists = true)
    {
        GUIItem item;
        if(_index < entries.Count)
        {
            item = entries[_index];
            item.gameObject.SetActive(true);
        }
        else
        {
            item = _createIfNotExists ? AddItemObject() : null;
        }
        if (item != null)
            item.index = _index;

        return item;
    }

    public GUIItem GetItem(System.Predicate<GUIItem> _customCondition = null)
    {
        // Without a condition, the first hidden entry is reused.
        GUIItem item = _customCondition == null ? entries.Find(e => !e.gameObject.activeSelf) : entries.Find(_customCondition);
        if (item == null)
        {
            item = AddItemObject();
        }
        else
        {
            // Moves the reused entry to the last sibling slot, where a freshly appended clone
            // would also land.
            item.transform.SetSiblingIndex(item.transform.parent.childCount - 1);
            item.gameObject.SetActive(true);
        }
        return item;
    }

    public T GetItem<T>(System.Predicate<GUIItem> _customCondition = null)
        where T : GUIItem
    {
        return (T)GetItem(_customCondition);
    }

    /// <summary>
    /// pNo must be inside entries; a null slot is not refilled, and a new entry is appended at the
    /// end instead.
    /// </summary>
    public GUIItem getHiddenElement(int pNo, bool gameObjActive = true)
    {
        GUIItem item = entries[pNo];
        if (item == null)
        {
            return AddItemObject(gameObjActive);
        }else
        {
            item.gameObject.SetActive(gameObjActive);
            return item;
        }
    }

    /// <summary>
    /// A pNo beyond the end still yields only one new entry, at position Count.
    /// </summary>
    public GUIItem getElement(int pNo, bool gameObjActive = true)
    {
        if (entries.Count > pNo)
            return getHiddenElement(pNo, gameObjActive);
        return AddItemObject(gameObjActive);
    }

    /// <summary>
    /// Amount 0 hides every entry.
    /// </summary>
    public void Clear()
    {
        Clear(0, false);
    }

    /// <summary>
    /// Same show-first, hide-rest pass as ActivateAvailableObjects, applied after _amount is
    /// clamped to the pool size.
    /// </summary>
    public void Clear(int _amount, bool _addLacking = false)
    {
        if (entries.Count < _amount)
            _amount = entries.Count;
        for (int i = 0; i < _amount; i++)
            entries[i].gameObject.SetActive(true);
        for (int i = _amount; i < entries.Count; i++)
        {
            GUIItem entity = entries[i];
            if (entity != null)
                entity.gameObject.SetActive(false);
        }
        if (_addLacking && (entries.Count < _amount))
        {
            int diff = _amount - entries.Count;
            for (int i = 0; i < diff; i++)
                AddItemObject();
        }
    }
}
