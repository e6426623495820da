/*
 * Generic base for filters that own two lists of data assets, globals and locals. The create
 * methods name each asset after its type, pass it to AddObjectToAsset(this), add it to the list
 * and call Init so its Owner points back here. The destroy methods remove an asset from its list
 * before DestroyImmediate. Destroy(ScriptableObject), which FilterData.Destroy calls, routes an
 * object to the matching destroy method, and OnDestroy empties both lists.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public abstract class Filter<TGlobal, TLocal> : FilterBase
    where TGlobal : FilterGlobalData where TLocal : FilterLocalData
{
    [SerializeField]
    List<TGlobal> globals = new List<TGlobal>();
    [SerializeField]
    List<TLocal> locals = new List<TLocal>();

    public static TLocal GetLocals(DatabaseEntry _data)
    {
        // Both static lookups return null when the entry has no ComponentFilterSettings; otherwise
        // they return the first data of the requested type, or null if there is none.
        var cmp = _data.GetSettings<ComponentFilterSettings>();
        if (cmp == null)
            return null;
        return cmp.GetValue<TLocal>();
    }
    public static TGlobal GetGlobals(DatabaseEntry _data)
	{
		var cmp = _data.GetSettings<ComponentFilterSettings>();
		if (cmp == null)
			return null;
		return cmp.GetGlobal<TGlobal>();
	}

	#region Data allocation

	TGlobal CreateGlobal()
	{
		// A filter declared with the bare FilterGlobalData type, such as FilterClass, gets no
		// global asset.
		if (typeof(TGlobal) == typeof(FilterGlobalData))
			return null; // no global data needed

		var instance = CreateInstance<TGlobal>();

		if (instance == null)
		{
			Debug.LogError("Unable to create global filter data");
			return null;
		}		

		Debug.Log("New global filter data");

		instance.name = "FGData_" + typeof(TGlobal).Name;
		instance.hideFlags = HideFlags.NotEditable;

        instance.AddObjectToAsset(this);

        globals.Add( instance );

        instance.Init( this );

        return instance;
	}
	TLocal CreateLocal()
	{
		TLocal instance = CreateInstance<TLocal>();

		if (instance == null)
		{
			Debug.LogError("Unable to create local filter data");
			return null;
		}		
		
		Debug.Log("New local filter data");

		instance.name = "FLData_" + typeof(TLocal).Name;
		instance.hideFlags = HideFlags.NotEditable;
        
        instance.AddObjectToAsset(this);

		locals.Add( instance );		

        instance.Init( this );

		return instance;
	}

	void DestroyGlobal(TGlobal _data)
	{        
        globals.Remove( _data );
		DestroyImmediate( _data, true );

		Debug.Log("Destroying global filter data");
	}
	void DestroyLocal(TLocal _data)
	{		
		locals.Remove( _data );
		DestroyImmediate( _data, true );

		Debug.Log("Destroying local filter data");
	}

    public void Destroy()
    {
        DestroyImmediate(this, true);
        Debug.Log("Destroying filter");
    }
    
	void OnDestroy()
	{	
		// Iterates backwards because DestroyGlobal and DestroyLocal remove the item from the list
		// being walked.
		for (int i = globals.Count - 1; i >= 0; i--)
		{
			DestroyGlobal( globals[i] );
		}

		for (int i = locals.Count - 1; i >= 0; i--)
		{
			DestroyLocal( locals[i] );
		}
	}

	#endregion
	
    public override void Destroy(ScriptableObject _object)
    {
        if ( _object == null )
            return;

        if (_object is TGlobal)
        {
            DestroyGlobal((TGlobal)_object);
        }
        else if (_object is TLocal)
        {
            DestroyLocal((TLocal)_object);
        }
        else
        {
            // Objects of neither data type are still destroyed, then logged as an error.
            DestroyImmediate(_object, true);
            Debug.LogError("Trying to delete unknown filter data.");
        }
    }
}
