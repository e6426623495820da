/*
 * Filter whose local data stores a serialized type. It has no global data, and its name and
 * description embed T's name, as in "By Type: EntityBase".
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class FilterClassLocalData : FilterLocalData
{
    public TypeSerialized Type;    
}

public abstract class FilterClass<T>
    : Filter<FilterGlobalData, FilterClassLocalData> where T : class
{
    public override string GetFilterName()
    {
        return "By Type: " + typeof(T).Name;
    }
    public override string GetFilterDescription()
    {
        return "Lets you choose any class, inherited from type " + typeof(T).Name;
    }
}
