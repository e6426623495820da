/*
 * Base for filter data: Init records the owning filter, and Destroy hands this object back to that
 * filter, which drops and destroys it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class FilterData : ScriptableObject
{
	public FilterBase Owner;
    public bool IsNew = true;

    public virtual void Init(FilterBase _owner)
    {
        Owner = _owner;	        
	}

    public virtual void Destroy()
    {
        Owner.Destroy(this);
    }
}
