/*
 * Abstract contract every filter provides: a display name, a description, and destruction of a
 * data object belonging to it.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class FilterBase : ScriptableObject
{
    public abstract string GetFilterName();
    public abstract string GetFilterDescription();
    public abstract void Destroy(ScriptableObject _object);
}
