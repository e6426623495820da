/*
 * Configures and rolls random item drops keyed by string, and estimates per-item drop
 * probabilities. A DropSetting holds a percent chance and a weighted item list. DropSettings pairs
 * a shared default DropSetting with per-key entries and chooses between them according to the
 * default's Mode. Init or OnAfterDeserialize must run before any roll, because they fill the
 * cumulative weights that GetRandomItem and CalculateChance read and they reset the key lookup.
 * GetItem performs real rolls, while GetAllKeys uses MakeInfo to work out the matching
 * probabilities of one item across all keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using JsonFx.Json;
using UnityEngine;

using Random = UnityEngine.Random;

[Serializable]
public class DropSetting
{
    /// <summary>
    /// Percent from 0 to 100 that a roll yields anything; DropSettings.GetItem compares it with 100
    /// * Random.value.
    /// </summary>
    [Range(0, 100)]
    public byte Chance;
    /// <summary>
    /// Each entry's Chance is a relative weight within this list, not a percent.
    /// </summary>
    public ItemDropSetting[] Items;
    public bool CustomChance;
    
    [Serializable]
    public class ItemDropSetting
    {
        public Item Item;
        /// <summary>
        /// Cumulative weight up to and including this entry, filled by Init. It is not serialized,
        /// so it reads 0 until Init runs after loading.
        /// </summary>
        [NonSerialized]
        public int ChanceSum;
        public byte Chance = 1;
    }

    public string Name
    {
        // Falls back to Key when no display name is set; DropSettings.Init sets names to null to
        // get this fallback.
        get { return string.IsNullOrEmpty(name) ? Key : name; }
        set { name = value; }
    }
    [SerializeField] private string name;

    public bool UseDefaults = true;
    public string Key = string.Empty;
    /// <summary>
    /// DropSettings reads Mode only from its DropChanceDefault.
    /// </summary>
    [Tooltip("Override: Уникальные списки предметов будут замещать собой общий список." +
             "Merge: Списки будут совмещены." +
             "DropBoth: Выпадение общих и уникальных предметов будут рассчитываться отдельно, и могут выпасть сразу оба.")]
    public DropMode Mode;

    /// <summary>
    /// -1 marks the total weight as not yet computed; the getter then sums the weights lazily.
    /// </summary>
    private int chanceSum = -1;

    public int ChanceSum
    {
        get
        {
            if (chanceSum >= 0) return chanceSum;
            chanceSum = 0;
            for (int i = 0; i < Items.Length; i++)
            {
                chanceSum += Items[i].Chance;
            }
            return chanceSum;
        }
        private set { chanceSum = value; }
    }

    public enum DropMode
    {
        Override,
        Merge,
        DropBoth
    }

    /// <summary>
    /// Starts as a guaranteed roll (100) with an empty list, so GetRandomItem returns null until
    /// items are added.
    /// </summary>
    public DropSetting()
    {
        Chance = 100;
        Items = new ItemDropSetting[0];
    }

    public DropSetting(string _key) : this()
    {
        Key = _key;
    }

    /// <summary>
    /// Takes _defaultChance unless CustomChance is set, then rebuilds the cumulative weights.
    /// Example: weights 1, 3, 2 give item sums 1, 4, 6 and ChanceSum 6. It must be rerun after
    /// Items changes, or rolls use stale sums.
    /// </summary>
    public void Init(byte _defaultChance)
    {
        if (!CustomChance) Chance = _defaultChance;
        ChanceSum = 0;
        for (int i = 0; i < Items.Length; i++)
        {
            ChanceSum += Items[i].Chance;
            Items[i].ChanceSum = ChanceSum;
        }
    }

    public Item GetRandomItem()
    {
        // Random.Range with int bounds excludes the maximum, so rand spans 0..ChanceSum inclusive.
        // With weights 1 and 3 (sums 1, 4), rand 0 or 1 picks the first item and 2..4 picks the
        // second. An empty Items returns null.
        int rand = UnityEngine.Random.Range(0, ChanceSum + 1);
        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i].ChanceSum >= rand) return Items[i].Item;
        }
        return null;
    }

    public Item[] GetAllItems()
    {
        Item[] result = new Item[Items.Length];
        for (int i = 0; i < Items.Length; i++)
        {
            result[i] = Items[i].Item;
        }
        return result;
    }

    public bool Contains(ItemData _item)
    {
        foreach (var i in Items)
        {
            if (i.Item.Data == _item) return true;
        }
        return false;
    }
}

[Serializable]
public class DropSettings : ISerializationCallbackReceiver
{
    public DropSetting DropChanceDefault = new DropSetting();

    public List<DropSetting> DropChance = new List<DropSetting>();

    /// <summary>
    /// Key lookup built lazily from DropChance. OnAfterDeserialize sets it to null so it is rebuilt
    /// after the list changes. Dictionary.Add throws on a repeated Key, and Init removes duplicates
    /// to avoid that.
    /// </summary>
    private Dictionary<string, DropSetting> _elems;

    Dictionary<string, DropSetting> elems
    {
        get
        {
            if (_elems == null)
            {
                _elems = new Dictionary<string, DropSetting>(DropChance.Count);
                foreach (var d in DropChance)
                {
                    _elems.Add(d.Key, d);
                }
            }
            return _elems;
        }
    }

    [CanBeNull]
    public Item[] GetItem(DropSetting _info)
    {
        // The per-key percent applies only with CustomChance; otherwise the default percent is
        // used. The branch always follows the default's Mode.
        float itemChance = _info.CustomChance ? _info.Chance : DropChanceDefault.Chance;
        switch (DropChanceDefault.Mode)
        {
            case DropSetting.DropMode.Override:
                // A single roll against itemChance; on success, one item from either the shared
                // list or the key's own list.
                if (100*Random.value > itemChance) return null;
                return new[] { _info.UseDefaults ? DropChanceDefault.GetRandomItem() : _info.GetRandomItem() };
            case DropSetting.DropMode.DropBoth:
                {
                    // Two independent rolls: the shared list with the default percent, and the
                    // key's own list with itemChance only when the key does not use defaults.
                    // Zero, one or two items can result.
                    Item common = 100 * Random.value <= DropChanceDefault.Chance ? DropChanceDefault.GetRandomItem() : null;
                    Item custom = !_info.UseDefaults && (100 * Random.value <= itemChance) ? _info.GetRandomItem() : null;
                    if (common != null && custom != null) return new[] {common, custom};
                    if (common != null) return new[] {common};
                    if (custom != null) return new[] {custom};
                    return null;
                }
            case DropSetting.DropMode.Merge:
                {
                    if (_info.UseDefaults)
                    {
                        if (100 * Random.value > itemChance) return null;
                        return new[] { DropChanceDefault.GetRandomItem() };
                    }
                    else
                    {
                        // Picks a side in proportion to list weights. With a default sum of 4 and
                        // a key sum of 6, wheel runs 0..9, and values 0..4 (5 of 10) pick the
                        // shared list. That side's percent then decides whether anything drops.
                        int wheel = Random.Range(0, DropChanceDefault.ChanceSum + _info.ChanceSum);
                        if (wheel <= DropChanceDefault.ChanceSum)
                            return 100 * Random.value <= DropChanceDefault.Chance ? new[] {DropChanceDefault.GetRandomItem()} : null;
                        else return 100 * Random.value <= itemChance ? new[] {_info.GetRandomItem()} : null;
                    }
                }
        }
        // Reached only for a Mode value outside the three enum members.
        return null;
    }

    [CanBeNull]
    public Item[] GetItem(string _key)
    {
        DropSetting d;
        // An unknown key yields null, the same as a failed roll.
        if (elems.TryGetValue(_key, out d)) return GetItem(d);
        return null;
    }

    public Item[] GetAllItem(string _key)
    {
        DropSetting d;
        if (elems.TryGetValue(_key, out d)) return GetAllItems(d);
        return null;
    }

    public Item[] GetAllItems(DropSetting _info)
    {
        // Returns the shared list when the key uses defaults, otherwise only the key's own list.
        return _info.UseDefaults ? DropChanceDefault.GetAllItems() : _info.GetAllItems();
    }

    /// <summary>
    /// Probability that one roll of _settings yields _item: the percent from _settingsChance times
    /// the item's weight over the total weight, read from the last entry's cumulative sum. Example:
    /// percent 50 and weights 1 and 3 give 0.5 / 4 = 0.125 per weight unit, so the weight-3 item
    /// gets 0.375. Repeated entries of the same item add up; an empty list gives 0.
    /// </summary>
    static float CalculateChance(DropSetting _settings, DropSetting _settingsChance, ItemData _item)
    {
        float result = 0;
        float itemChance = _settings.Items.Length > 0 ?
            _settingsChance.Chance * 0.01f / _settings.Items[_settings.Items.Length-1].ChanceSum : 0;
        foreach (var q in _settings.Items)
        {
            if (q.Item.Data != _item) continue;
            result += q.Chance * itemChance;
        }
        return result;
    }

    /// <summary>
    /// Mirrors GetItem's branching to estimate how likely _item is to drop from _set's key in one
    /// event.
    /// </summary>
    private static ToolsDropper.KeyInfo MakeInfo(DropSetting _set, DropSetting _setDefaults, ItemData _item)
    {
        float chance = 0;

        DropSetting customChance = _set.CustomChance ? _set : _setDefaults;
        switch (_setDefaults.Mode)
        {
            case DropSetting.DropMode.Override:
                chance = CalculateChance(_set.UseDefaults ? _setDefaults : _set, customChance, _item);
                break;
            case DropSetting.DropMode.DropBoth:
                {
                    chance = CalculateChance(_setDefaults, _setDefaults, _item);
                    if (!_set.UseDefaults)
                    {
                        // DropBoth rolls are independent, so the item drops if either roll gives
                        // it: 0.2 and 0.5 combine to 1 - 0.8 * 0.5 = 0.6.
                        chance = 1 - (1 - chance) * (1 - CalculateChance(_set, customChance, _item));
                    }
                }
                break;
            case DropSetting.DropMode.Merge:
                if (_set.UseDefaults)
                {
                    chance = CalculateChance(_setDefaults, customChance, _item);
                }
                else
                {
                    // Weights each side's chance by the share of the wheel it occupies in
                    // GetItem's Merge branch.
                    float sum = _setDefaults.ChanceSum + _set.ChanceSum;
                    chance = CalculateChance(_setDefaults, _setDefaults, _item) * _setDefaults.ChanceSum / sum;
                    chance += CalculateChance(_set.UseDefaults ? _setDefaults : _set, customChance, _item) * _set.ChanceSum / sum;
                }
                break;
        }
        // Keys where the item cannot drop are left out.
        if (chance <= 0) return null;
        return new ToolsDropper.KeyInfo(_set.Key, chance);
    }

    public List<ToolsDropper.KeyInfo> GetAllKeys(ItemData _item)
    {
        List<ToolsDropper.KeyInfo> result = new List<ToolsDropper.KeyInfo>(DropChance.Count + 1);
        foreach (var e in DropChance)
        {
            var info = MakeInfo(e, DropChanceDefault, _item);
            if (info != null)
            {
                // Entries that share a Key are merged as independent chances, using the same
                // formula as DropBoth.
                var el = result.Find((t) => t.Key == info.Key);
                if (el == null) result.Add(info);
                else el.Chance = 1-(1-el.Chance)*(1-info.Chance);
            }
        }
        return result;
    }

    /// <summary>
    /// Syncs DropChance with _keys: drops entries whose key is absent, keeps the later of duplicate
    /// entries, adds missing keys with default settings, then orders the entries as in _keys.
    /// </summary>
    public void Init(IList<string> _keys, IList<string> _displayNames = null)
    {
        List<string> keys = new List<string>(_keys);
        for (int i = DropChance.Count - 1; i >= 0; i--)
        {
            // Each kept key is removed from the copy, so an earlier duplicate of the same key no
            // longer matches and is removed too.
            if (!keys.Contains(DropChance[i].Key)) DropChance.RemoveAt(i);
            else keys.Remove(DropChance[i].Key);
        }
        foreach (var key in _keys)
        {
            if (DropChance.Find((_setting) => _setting.Key == key) == null)
                DropChance.Add(new DropSetting(key));
        }
        DropChance.Sort((s1, s2) => _keys.IndexOf(s1.Key) - _keys.IndexOf(s2.Key));
        OnAfterDeserialize();
        // Names are matched by index, which lines up with DropChance only because the sort above
        // ordered it like _keys. On a count mismatch the names are cleared, so Name shows the Key.
        if (_displayNames != null && _displayNames.Count == _keys.Count)
        {
            for (int i = 0; i < DropChance.Count; i++)
            {
                DropChance[i].Name = _displayNames[i];
            }
        }
        else
        {
            foreach (var drop in DropChance)
            {
                drop.Name = null;
            }
        }
    }

    public void OnBeforeSerialize()
    {

    }

    public void OnAfterDeserialize()
    {
        _elems = null;
        // The default keeps its own percent; each entry then takes the default percent unless it
        // has CustomChance.
        DropChanceDefault.Init(DropChanceDefault.Chance);
        for (int i = DropChance.Count - 1; i >= 0; i--)
        {
            DropChance[i].Init(DropChanceDefault.Chance);
        }
    }
}
