/*
 * Keeps one set of component assets for a Database. Create builds the manager and passes the
 * database to AddObjectToAsset, and each ComponentLink wraps one component ScriptableObject built
 * from a Type and passed to AddObjectToAsset with the manager as owner. AddComponent and
 * RequestComponent go through the private _GetComponent lookups, so an existing link of the same
 * type is returned instead of a second one being added. RemoveComponent destroys the component
 * before dropping its link, and each change to the list is followed by SetDirtySafe on the
 * manager.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Mimenia.SDK.Entities;

public class DBComponentManager : ScriptableObject
{
    [Serializable]
    public class ComponentLink
    {
        [SerializeField]
        private Type componentType;
        public Type ComponentType
        {
            get
            {
                // The type is derived lazily from the component instance whenever no type is
                // stored, for example after the field comes back empty.
                if (componentType == null)
                    componentType = Component.GetType();
                return componentType;
            }
            set
            {
                componentType = value;
            }
        }
        public ScriptableObject Component;

        public ComponentLink(ScriptableObject _owner, Type _componentType)
        {

            ComponentType = _componentType;

            Component = CreateInstance(_componentType);
            Component.hideFlags = HideFlags.NotEditable;

            // The created type must implement iComponent; its NameShort becomes the asset name
            // before the component is attached, and OnCreate runs last, after attachment.
            var newComponent = ((iComponent)Component);
            Component.name = newComponent.NameShort();
            Component.SetDirtySafe();

            Debug.Log("Component " + newComponent.NameFull() + " created.");

            Component.AddObjectToAsset(_owner);

            newComponent.OnCreate();

        }
        public void Destroy()
        {
            var newComponent = ((iComponent)Component);
            Debug.Log("Component " + newComponent.NameFull() + " destroyed.");

            DestroyImmediate(Component, true);
        }
    }


    [SerializeField]
    List<ComponentLink> _components = new List<ComponentLink>();

    DBComponentManager()
    {

    }

    public static DBComponentManager Create(Database _db)
    {
        var manager = CreateInstance<DBComponentManager>();
        manager.name = "components";
        manager.hideFlags = HideFlags.NotEditable;
        manager.AddObjectToAsset(_db);
        return manager;
    }


    public iComponent AddComponent(Type _type)
    {
        // Example: adding ComponentAnimator a second time logs a warning and returns the first
        // instance without creating another link.
        var existent = _GetComponent(_type);
        if (existent != null)
        {
            Debug.LogWarning("Component " + existent.ComponentType.Name + " do already exist.");
            return existent.Component as iComponent; // already exist, why add another one?
        }

        ComponentLink createdDBC = new DBComponentManager.ComponentLink(this, _type);

        _components.Add(createdDBC);
        this.SetDirtySafe();

        return createdDBC.Component as iComponent;
    }

	public void RemoveComponent<TComp>() where TComp : iComponent
	{
		RemoveComponent( _GetComponent<TComp>() );
	}

	public void RemoveComponent(iComponent _component)
	{
		RemoveComponent( _GetComponent( _component ) );
	}

	public void RemoveComponent(ComponentLink _component)
	{
		// The lookup overloads return null when nothing matches, so removing an unknown component
		// does nothing.
		if (_component == null)
			return;
		
	    _component.Destroy();
		
		_components.Remove(_component);

		this.SetDirtySafe();
	}
	
    ComponentLink _GetComponent(iComponent _component)
    {
        return _components.Find(t => object.ReferenceEquals(t.Component, _component));
    }
    ComponentLink _GetComponent(Type _componentType)
    {
        return _components.Find(t => t.ComponentType == _componentType);
    }
    ComponentLink _GetComponent<TComp>() where TComp : iComponent
    {
        // Matches the exact runtime type only; a component whose type derives from TComp is not
        // found.
        return _components.Find(t => t.Component.GetType() == typeof(TComp));
    }

    public void CheckSelector(List<ScriptableObject> _selected)
    {
        for (int i = 0; i < _selected.Count; i++)
        {
            var comp = _selected[i];
            // Drops entries that are null or are not one of this manager's components.
            // RemoveAt(i--) steps back so the element shifted into slot i is checked next; for
            // example, [x, a] with x foreign removes x and then checks a at index 0.
            if (_components.Find(t => t.Component == comp) == null || comp == null)
                _selected.RemoveAt(i--);
        }
    }

	public List<iComponent> GetComponents()
	{
		List<iComponent> result = new List<iComponent>();

		foreach (var link in _components)
		{
			result.Add(link.Component as iComponent);
		}

		return result;
	}


	public TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent
    {
        var result = _GetComponent<TComp>();
        return result != null ? (TComp)result.Component : null;
    }

    public iComponent RequestComponent(Type _type)
    {
        var comp = _GetComponent(_type);
        if (comp == null)
            return AddComponent(_type);

        return comp.Component as iComponent;
    }

}
