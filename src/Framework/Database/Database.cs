/*
 * Asset holding entries looked up by their id field, with a component manager created on first
 * access.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Database : ScriptableObject
{
    public List<DatabaseEntry> entries = new List<DatabaseEntry>();

    [SerializeField]
    private DBComponentManager components;

    public DBComponentManager Components
    {
        get
        {
            if (components == null)
                components = DBComponentManager.Create(this);
            return components;
        }
    }

    public int maxID
    {
        get
        {
            // An empty list, or one with only null entries, gives -1.
            int max = -1;
            foreach (var entry in entries)
                if (entry != null && entry.id > max)
                    max = entry.id;
            return max;
        }
    }

    public DatabaseEntry this[int _id]
    {
        get
        {
            // Fast path when the entry's id equals its list position; otherwise a linear search
            // returns the entry, or null.
            if (_id >= 0 && _id < entries.Count && entries[_id] != null && entries[_id].id == _id)
                return entries[_id];
            return entries.Find(e => e != null && e.id == _id);
        }
    }

    public abstract string GetCategory(byte _index);
}
