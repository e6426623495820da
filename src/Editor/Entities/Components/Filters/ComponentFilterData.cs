/*
 * Per-entry data type for the filter component; it adds no members.
 */
using Mimenia.SDK.Entities;

public class ComponentFilterData: ComponentDataBase<ComponentFilter, ComponentFilterSettings>
{

}
