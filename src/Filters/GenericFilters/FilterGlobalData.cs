/*
 * Global data type for a filter; declaring this bare type means none is created.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class FilterGlobalData : FilterData
{

}
