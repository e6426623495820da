/*
 * Type filter over EntityBase, named "By Type: EntityBase".
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class FilterByBehaviour : FilterClass<EntityBase>
{

}
