/*
 * Per-entry filter data, linked to its filter's global data through Globals.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;

public class FilterLocalData : FilterData
{
    public FilterGlobalData Globals;

    
}
