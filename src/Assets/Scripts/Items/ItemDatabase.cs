/*
 * Holds all ItemData entries and answers lookups by id, name, category and tag bits. It also names
 * special items such as currencies, experience, letters and hearts. The bank currency fixes the
 * soft-to-hard rate that item hard prices use. Tag queries are cached per mask pair, and
 * per-category settings supply crafting flags and default description texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class ItemDatabase : Database
{
    public ItemData basicCurrency;

    /// <summary>
    /// Id accessors return -1 when the item field is empty; their private setters resolve an id
    /// through the indexer.
    /// </summary>
    public int basicCurrencyId { get {
        return basicCurrency != null ? basicCurrency.id : -1;
    }
        private set { basicCurrency = this[value]; }
    }

    public ItemData bankCurrency;

    public int bankCurrencyId { get {
        return bankCurrency != null ? bankCurrency.id : -1;
    } private set { bankCurrency = this[value]; }}

    public ItemData exp;

    public ItemData secondaryCurrency;

    public ItemData casinoCurrency;

    public int casinoCurrencyId
    {
        get
        {
            return casinoCurrency.id;
        }
        private set { casinoCurrency = this[value]; }
    }

    public int expId { get {
        return exp != null ? exp.id : -1;
    } private set { exp = this[value]; }}

    /// <summary>
    /// One hard unit costs the bank currency's BasicPrice in soft units, so a price of 100 gives a
    /// rate of 0.01.
    /// </summary>
    public float SoftToHard
    {
        get
        {
            return 1f / bankCurrency.BasicPrice;
        }
    }

    public int HardToSoft
    {
        get
        {
            return bankCurrency.BasicPrice;
        }
    }

    public ItemData letter;
    public int letterId { get {
        return letter != null ? letter.id : -1;
    } private set { letter = this[value]; }}

    public ItemData heart;
    public int heartId { get {
        return heart != null ? heart.id : -1;
    } private set { heart = this[value]; }}

    public int maxComponents;

    public ItemData this[int id]
    {
        // Casts the base entry, so every entry in this database is treated as ItemData.
        get { return (ItemData)base[id]; }
    }

    public List<DatabaseEntry> getByCategory(Mimenia.SDK.Items.ItemCategory cat)
    {
        return entries.FindAll(delegate (DatabaseEntry e)
        {
            return (e as ItemData).Category == cat;
        });
    }

    public List<DatabaseEntry> getByCategory(List<ItemCategory > cat)
    {
        return entries.FindAll(delegate (DatabaseEntry e)
        {
            return (cat.Contains((e as ItemData).Category));
        });
    }

    public string[] Tags = new string[1];
    public List<CategorySettings> categorySettings = new List<CategorySettings>();

    private List<ItemData> nullResult = new List<ItemData>(0);
    private readonly Dictionary<TagPair, List<ItemData>> tag2Items = new Dictionary<TagPair, List<ItemData>>();

    [UnityEngine.SerializeField] private int eraser;

    /// <summary>
    /// Returns items that have every bit of _tagMask and none of _exclusiveTagMask, after both
    /// masks are cut down by eraser. For example, masks 0b0110 and 0b0001 keep items with bits 1
    /// and 2 set and bit 0 clear. A zero mask returns a shared empty list. Results are cached per
    /// mask pair and the same list object is returned on later calls, so callers must not modify
    /// it.
    /// </summary>
    public List<ItemData> GetByTag(int _tagMask, int _exclusiveTagMask = 0)
    {
        if (_tagMask == 0)
        {
            return nullResult;
        }

        // Masking happens before the cache key is built, so masks that differ only in erased bits
        // share one cache entry.
        _tagMask &= eraser;
        _exclusiveTagMask &= eraser;

        List<ItemData> items;
        TagPair pair = new TagPair(_tagMask, _exclusiveTagMask);
        if (tag2Items.TryGetValue(pair, out items))
        {
            return items;
        }
        items = new List<ItemData>();
        foreach (ItemData itemData in entries)
        {
            if ((itemData.TagMask & _tagMask) == _tagMask && (itemData.TagMask & _exclusiveTagMask) == 0)
            {
                items.Add(itemData);
            }
        }

        tag2Items.Add(pair, items);

        return items;
    }

    /// <summary>
    /// Serves as the cache key; default struct equality compares both masks.
    /// </summary>
    private struct TagPair
    {
        public int InclusiveTag;
        public int ExclusiveTag;

        public TagPair(int _tag)
        {
            InclusiveTag = _tag;
            ExclusiveTag = 0;
        }
        public TagPair(int _inclusiveTag, int _exclusiveTag)
        {
            InclusiveTag = _inclusiveTag;
            ExclusiveTag = _exclusiveTag;
        }
    }

    /// <summary>
    /// Name matching is exact and case-sensitive; the first match wins, and -1 means not found.
    /// </summary>
    public int GetIDByName(string pName)
    {
        DatabaseEntry item = entries.Find(e => e.name.Equals(pName));
        return item == null ? -1 : item.id;
    }

    public DatabaseEntry GetItemDataByName(string pName)
    {
        return entries.Find(e => e.name.Equals(pName));
    }

    public ItemData GetByName(string pName)
    {
        foreach (ItemData itemData in entries)
        {
            if (itemData.name.Equals(pName))
            {
                return itemData;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolved through DataManager on every access.
    /// </summary>
    public static ItemDatabase instance { get { return DataManager.items; } }

    public override string GetCategory(byte _index)
    {
        return ((Mimenia.SDK.Items.ItemCategory) _index).ToString();
    }

    [Serializable]
    public class CategorySettings
    {
        public Mimenia.SDK.Items.ItemCategory category;
        public bool craftProduct;
        public bool craftComponent;

        public Mimenia.SDK.Items.DisplayType DropEffect;

        public string[] DefaultDescriptions;

        /// <summary>
        /// Starts each category with a copy of the global default texts, one per description slot.
        /// </summary>
        public CategorySettings()
        {
            DefaultDescriptions = new string[ItemDescription.Defaults.Length];
            for (int i = DefaultDescriptions.Length - 1; i >= 0; i--)
            {
                DefaultDescriptions[i] = ItemDescription.Defaults[i];
            }
        }
    }
}
