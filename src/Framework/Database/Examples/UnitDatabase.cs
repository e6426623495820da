/*
 * Unit database example where each UnitData holds an appearance and per-level stat lists, and
 * every unit sits in one fixed category.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

[Serializable]
public class UnitData : DatabaseEntry
{
    public Transform appearance;

    public List<UnitLevelData> levels = new List<UnitLevelData>();

    /// <summary>
    /// No component list; the category key, ID and name are fixed.
    /// </summary>
    public override List<ScriptableObject> ComponentList()
    {
        return null;
    }

    public override string GetCategoryKey()
    {
        return "none";
    }

    public override byte GetCategoryID()
    {
        return 0;
    }

    public override void SetCategory(byte _categoryID)
    {

    }
}

[Serializable]
public class UnitLevelData
{
    public List<Stat> stats = new List<Stat>();
}

public class UnitDatabase : Database
{
    public UnitData this[int id] {
        get {
            // Finds by the entry's id, not by list position; returns null when nothing matches or
            // the match is not UnitData.
            return entries.Find(e => e.id == id) as UnitData;
        }
    }

    public static UnitDatabase instance { get { return DataManager.units; } }

    public override string GetCategory(byte _index)
    {
        return "Main";
    }
}
