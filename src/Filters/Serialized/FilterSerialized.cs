/*
 * Filters that read one field of a target object: the global data names the field and the local
 * data holds the target.
 */
using System.Reflection;
using UnityEngine;

public class FilterSerializedGlobalData : FilterGlobalData
{
    public string FieldName = string.Empty;
}

public class FilterSerializedLocalData<TClass> : FilterLocalData where TClass : Object
{
    [SerializeField]
    public TClass Target;

    [SerializeField]
    private object value;

    public object Value
    {
        get
        {
            // The field is read by reflection on first access and then cached. A null Globals
            // returns null without caching, and a null field value is read again on the next
            // access.
            if (value == null)
            {
                if (Globals == null)
                    return null;

                string fieldName = ((FilterSerializedGlobalData) Globals).FieldName;

                value = Target.GetFieldValue<object>(fieldName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

            }

            return value;
        }
    }
}

public abstract class FilterSerialized<TClass, TLocal>
    : Filter<FilterSerializedGlobalData, TLocal>
    where TClass : Object
    where TLocal : FilterSerializedLocalData<TClass>
{
}
