/*
 * Holds a filter component's configuration. CurrentFilters pairs each filter with its global data,
 * FilterDataLocal holds the entry's local data, and the typed getters return the first item of the
 * requested type or null. When destroyed, it destroys its local data, and destroys the global data
 * only when it is the owner's defaults for its category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

public class ComponentFilterSettings : ComponentSettingsBase
{

    [Serializable]
    protected class FilterWithData
    {
        public FilterBase Filter;
        public FilterGlobalData Global;

        public FilterWithData(FilterBase _filter, FilterGlobalData _data)
        {
            this.Filter = _filter;
            this.Global = _data;
        }
    }

    [SerializeField]
    [SettingCategoryGlobal]
    protected List<FilterWithData> CurrentFilters = new List<FilterWithData>(); // global data

    [SerializeField]
    protected List<FilterLocalData> FilterDataLocal = new List<FilterLocalData>(); // local data

    protected List<FilterBase> Filters { get { return OwnerCast.Filters; } }
    protected ComponentFilter OwnerCast { get { return (ComponentFilter)Owner; } }

    private void OnDestroy()
    {
        // destroy local filters
        foreach (FilterLocalData data in FilterDataLocal)
        {
            data.Destroy();
        }

        // destroy global filters
        if (ReferenceEquals(this, Owner.GetDefaults(GetCategory())))
        {
            foreach (FilterWithData data in CurrentFilters)
            {
                data.Global.Destroy();
            }
        }
    }

    [CanBeNull]
    public TFilterSettings GetGlobal<TFilterSettings>()
        where TFilterSettings : FilterGlobalData
    {
        foreach (FilterWithData filter in CurrentFilters)
        {
            // The as-cast also matches subclasses, so the first global data deriving from
            // TFilterSettings is returned.
            var data = filter.Global as TFilterSettings;
            if (data != null)
                return data;
        }
        return null;
    }


    [CanBeNull]
    public TFilterData GetValue<TFilterData>()
        where TFilterData : FilterLocalData
    {
        foreach (FilterLocalData data in FilterDataLocal)
        {
            var result = data as TFilterData;
            if (result != null) return result;
        }

        return null;
    }

    public FilterLocalData[] GetValues()
	{
	    return FilterDataLocal.ToArray();
	}
	public FilterGlobalData[] GetGlobals()
	{
		FilterGlobalData[] result = new FilterGlobalData[CurrentFilters.Count];

		for (int i = CurrentFilters.Count - 1; i >= 0; i--)
		{
			result[i] = CurrentFilters[i].Global;
		}

		return result;
	}

    private int FindLocalIndex(FilterBase _filter)
    {
        // Scans from the end so that removing null entries does not shift indices still to be
        // visited; nulls at lower indices than a match are left in place.
        for (int i = FilterDataLocal.Count - 1; i >= 0; i--)
        {
            var d = FilterDataLocal[i];
            if (d == null)
                FilterDataLocal.RemoveAt(i);
            else if (FilterDataLocal[i].Owner == _filter)
                return i;
        }

        return -1;
    }
}
