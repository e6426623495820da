/*
 * Unity property attribute that stores a base type to filter by and whether that base type itself
 * is included.
 */
using System;
using UnityEngine;

public class TypeSerialisedFilterAttribute : PropertyAttribute 
{
	public Type FilterType;
	public bool IncludeBase;

	public TypeSerialisedFilterAttribute(Type _baseType, bool _includeBase = false)
	{
		FilterType = _baseType;
		IncludeBase = _includeBase;
	}
}
