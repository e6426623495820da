/*
 * Lists the concrete, non-generic types that can be assigned to a base class inside that base
 * class's assembly, together with matching GUIContent labels for popups. Get caches one list per
 * base type, always starting with a null entry labelled "noone", while GetOnce builds a fresh list
 * that is not cached.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public class ScriptInfo
{
	private static Dictionary<Type, ScriptInfo> scriptSearchIndexer = new Dictionary<Type, ScriptInfo>();

	public static ScriptInfo Get(Type _baseClass, bool includeBase = false)
	{
		// The cache is keyed only by type, so the includeBase value of the first call for a type
		// applies to every later call.
		if (scriptSearchIndexer.ContainsKey(_baseClass)) return scriptSearchIndexer[_baseClass];
		ScriptInfo info = new ScriptInfo(_baseClass, includeBase, true);
		scriptSearchIndexer.Add(_baseClass, info);

		return info;
	}

	public static ScriptInfo GetOnce(Type _baseClass, bool includeBase, bool includeNull)
	{
		return new ScriptInfo(_baseClass, includeBase, includeNull);
	}

	public Type BaseClass;
	public List<Type> Subtypes;
	public GUIContent[] Names;

	private ScriptInfo(Type _baseClass, bool _includeBase, bool _includeNull)
	{
		BaseClass = _baseClass;

		Type[] types = Assembly.GetAssembly(_baseClass).GetTypes();
		Subtypes = new List<Type>();

		foreach (Type tipe in types)
		{
			// Abstract types are skipped, so an abstract base class never appears whatever
			// includeBase says.
			if (_baseClass.IsAssignableFrom(tipe) && !tipe.ContainsGenericParameters && !tipe.IsAbstract)
			{
				Subtypes.Add(tipe);
			}
		}

		//Adding null at the start of the list
        if (_includeNull) Subtypes.Insert(0, null);

        // If we don't want it, we can remove the base type from the list
        if (!_includeBase) Subtypes.Remove(_baseClass);

		Names = new GUIContent[Subtypes.Count];
		for (int i = Subtypes.Count - 1; i >= 0; i--)
		{
			if (Subtypes[i] != null)
			{
				Names[i] = new GUIContent(Subtypes[i].Name);
			}
			else
			{
				Names[i] = new GUIContent("noone");
			}
		}
	}

	public Type this[int _i]
	{
        get
        {
            // An out-of-range index returns null, the same value as the leading null entry.
            if (_i < 0 || _i >= Subtypes.Count) return null;
            return Subtypes[_i];
        }
	}

	public int FindIndex(Type _targetClass)
	{
		// Returns -1 when the type is absent; null is found at index 0 when the null entry is
		// present.
		return Subtypes.IndexOf(_targetClass);
	}
}
