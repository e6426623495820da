/*
 * Asset entry with an id, icon and owning database. It finds the component settings tied to itself
 * and falls back to a component's defaults for its category key.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public abstract class DatabaseEntry : ScriptableObject
{
    public int id;
    public Sprite icon;
    public Database Owner;

    public abstract List<ScriptableObject> ComponentList();
    public abstract string GetCategoryKey();
    public abstract byte GetCategoryID();
    public abstract void SetCategory(byte _categoryID);

    public iComponentSettings GetSettings(iComponent _component)
    {
        // Settings match by reference to this entry, not by id, so a Duplicate copy gets defaults
        // until its own settings exist.
        return _component.GetSettings().Find(t => ReferenceEquals(t.Data, this)) ?? _component.GetDefaults(GetCategoryKey());
    }

    public T GetSettings<T>() where T : class, iComponentSettings
    {
        var components = ComponentList();
        if (components == null)
            return null;
        foreach (iComponent component in components)
        {
            // The first component whose matching or default settings are a T wins; no components
            // or no match returns null.
            var settings = GetSettings(component) as T;
            if (settings != null)
                return settings;
        }
        return null;
    }

    public void SettingsFree()
    {
        var components = ComponentList();
        if (components == null)
            return;
        foreach (iComponent component in components)
            foreach (var settings in component.GetSettings())
                if (ReferenceEquals(settings.Data, this))
                    settings.Destroy();
    }

    public void SetChanged()
    {
        this.SetDirtySafe();
    }

    public virtual DatabaseEntry Duplicate(int _id)
    {
        // The copy is a new asset, so settings that reference the original do not apply to it.
        var copy = Instantiate(this);
        copy.id = _id;
        copy.name = name;
        return copy;
    }
}
