/*
 * Routes game events to drop tables and answers which entities can drop a given item. In edit
 * mode, OnEnable rebuilds every DropSettings from the entity databases and the clicker manager,
 * then caches, per item ID, the keys and chances that can drop that item. In play mode it
 * registers the singleton and subscribes once to collect, claim and click events. Each handler
 * picks the DropSettings for its event and builds the key, and the Drop overloads roll items and
 * add them to the current player's inventory. Static lookups read the cached item2Keys or compute
 * keys on demand.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;
using ClickerMode = ClickerManager.ClickerObjectInfo.Mode;

[ExecuteInEditMode]
public class ToolsDropper : MonoBehaviour
{
    private static ToolsDropper _instance = null;

    [SerializeField, Tooltip("Выпадение предметов при клике на дома")]
    private DropSettings HouseDrops = new DropSettings();
    [SerializeField, Tooltip("Выпадение предметов при сборе мусора")]
    private DropSettings GarbageDrops = new DropSettings();
    [SerializeField, Tooltip("Выпадение предметов при сборе c ферм")]
    private DropSettings FarmDrops = new DropSettings();
    [SerializeField, Tooltip("Выпадение предметов при сборе c бизнесов")]
    private DropSettings FactoryDrops = new DropSettings();
    [SerializeField, Tooltip("Выпадение предметов при сборе c животных")]
    private DropSettings AnimalDrops = new DropSettings();
    /// <summary>
    /// A negative value turns the storage check off; otherwise clicker drops stop once the fill
    /// ratio exceeds this value.
    /// </summary>
    [Range(-1, 1), Tooltip("Процент заполненности склада, после которого кликеры перестают давать предметы.")]
    public float ClickerStorageRate = 1;
    [Tooltip("Количество выпадаемого с кликера опыта")]
    public int ClickerExperienceGain = 1;
    [SerializeField, Tooltip("Получения предметов при клике на кликеры.")]
    private DropSettings ClickerDrops = new DropSettings();
    /// <summary>
    /// Indexed by item ID and filled by CacheData in edit mode; it is serialized with the
    /// component, so play mode reads it as stored.
    /// </summary>
    [SerializeField] 
    private ItemKeys[] item2Keys = new ItemKeys[0];

    [Serializable]
    public class KeyInfo
    {
        public string Key;
        public EntityData Entity;
        public float Chance;

        public KeyInfo(string _key, EntityData _entiy, float _chance)
        {
            Key = _key;
            Entity = _entiy;
            Chance = _chance;
        }

        /// <summary>
        /// Looks up Entity by the key in EntityDatabase.
        /// </summary>
        public KeyInfo(string _key, float _chance)
        {
            Key = _key;
            Entity = EntityDatabase.instance[Key];
            Chance = _chance;
        }
    }

    [Serializable]
    public class ItemKeys
    {
        public float TotalChance = 0;
        public KeyInfo[] Info = new KeyInfo[0];
        public string[] Keys = new string[0];
        public EntityData[] Entities = new EntityData[0];

        public ItemKeys()
        {
            
        }

        /// <summary>
        /// Keys stays parallel to Info, while Entities skips keys that resolve to no entity and can
        /// be shorter.
        /// </summary>
        public ItemKeys(KeyInfo[] _names)
        {
            Info = _names;
            Keys = new string[_names.Length];
            var temp = new List<EntityData>(_names.Length);
            for (int i = 0; i < Info.Length; i++)
            {
                Keys[i] = Info[i].Key;
                TotalChance = Info[i].Chance; // тут присваивание потому что в массиве все записи будут одинаковые
                var e = EntityDatabase.instance[Info[i].Key];
                if (e != null) temp.Add(e);
            }
            Entities = temp.ToArray();
        }
    }

    /// <summary>
    /// Allocates a new array on each read; the order here sets the order of the keys FindKeys
    /// returns.
    /// </summary>
    private DropSettings[] All
    {
        get
        {
            return new[]
            {
                HouseDrops,
                GarbageDrops,
                FactoryDrops,
                FarmDrops,
                ClickerDrops,
                AnimalDrops
            };
        }
    }

    private bool subscribed;


    /// <summary>
    /// Keys for the entity tables are entity names, matching what the entity Drop overload looks
    /// up. Returns early if either database is missing, and skips the clicker table with a warning
    /// when there is no ClickerManager.
    /// </summary>
    private void InitDrop()
    {
        if (EntityDatabase.instance == null || ItemDatabase.instance == null) return;
        var temp = EntityDatabase.instance.GetByCategory(EntityCategory.House);
        HouseDrops.Init(ToStrings(temp));
        temp = EntityDatabase.instance.GetByBehaviour<EntityCollectable>();
        GarbageDrops.Init(ToStrings(temp));
        temp = EntityDatabase.instance.GetByCategory(EntityCategory.Farm);
        FarmDrops.Init(ToStrings(temp));
        temp = EntityDatabase.instance.GetByCategory(EntityCategory.Factory);
        FactoryDrops.Init(ToStrings(temp));
        temp = EntityDatabase.instance.GetByCategory(EntityCategory.Animal);
        AnimalDrops.Init(ToStrings(temp));

        if (ClickerManager.Instance == null)
        {
            Debug.LogWarning("Clicker manager is not assigned!");
            return;
        }
        // Keys and names are filled in parallel so Init can apply names by index. Group keys are
        // the index; template clickers with a Postfix add index_Postfix.
        List<string> keys = new List<string>((ClickerManager.Instance.groups.Count + ClickerManager.Instance.temps.Count) * 3);
        List<string> names = new List<string>(keys.Capacity);

        foreach (var g in ClickerManager.Instance.groups)
        {
            keys.Add(g.Index.ToString());
            names.Add(g.Name);
        }

        foreach (var g in ClickerManager.Instance.temps)
        {
            keys.Add(g.Index.ToString());
            names.Add(g.Name);
            foreach (var c in g.Clickers)
            {
                if (string.IsNullOrEmpty(c.Postfix)) continue;
                keys.Add(g.Index + "_" + c.Postfix);
                names.Add(g.Name + ": " + c.Postfix);
            }
        }
        ClickerDrops.Init(keys, names);
        // For template clickers that give an item directly, makes sure that item is in the
        // matching key's list with weight 1 and switches the key off defaults, so its own list is
        // rolled.
        foreach (var g in ClickerManager.Instance.temps)
        {
            foreach (var o in g.Clickers)
            {
                if (o.ObjectMode != ClickerMode.Item || !(o.Object is ItemData)) continue;
                string key = g.Index + "_" + o.Postfix;
                foreach (var t in ClickerDrops.DropChance)
                {
                    if (t.Key != key) continue;
                    bool contains = false;
                    foreach (var i in t.Items)
                    {
                        if (i.Item.Data != (ItemData) o.Object) continue;
                        contains = true;
                        break;
                    }
                    if (contains) continue;
                    var lst = new List<DropSetting.ItemDropSetting>(t.Items);
                    lst.Add(new DropSetting.ItemDropSetting() { Chance = 1, Item = new Item((ItemData)o.Object, 1) });
                    t.Items = lst.ToArray();
                    t.UseDefaults = false;
                }
            }
        }
    }

    /// <summary>
    /// Only the Factory, Farm and Animal categories are handled; other categories change nothing.
    /// The entity's list is replaced by the single drop with weight 1 and CustomChance set, so its
    /// percent stays whatever the entry already had (100 for a new one).
    /// </summary>
    public void ForceAddDrop(EntityCategory category, string entityName, Item drop)
    {
        DropSettings settings = null;
        switch (category)
        {
            case EntityCategory.Factory:
                settings = FactoryDrops;
                break;
            case EntityCategory.Farm:
                settings = FarmDrops;
                break;
            case EntityCategory.Animal:
                settings = AnimalDrops;
                break;
        }

        if (settings != null)
        {
            var ds = settings.DropChance.Find(x => x.Key == entityName);
            if (ds == null)
            {
                ds = new DropSetting(entityName);
                settings.DropChance.Add(ds);
            }

            ds.UseDefaults = false;
            ds.CustomChance = true;
            ds.Items = new DropSetting.ItemDropSetting[]
            {
                new DropSetting.ItemDropSetting() {Item = drop}
            };
            // Recomputes cumulative weights and drops the key cache, so GetItem sees the new or
            // changed entry.
            settings.OnAfterDeserialize();
        }
    }


    /// <summary>
    /// The subscribed flag keeps OnEnable from adding these handlers again when the component is
    /// re-enabled.
    /// </summary>
    private void Subscribe()
    {
        // The event's bool is passed on as _forced.
        EntityCollectable.OnCollect += (_collectable, _b) => Drop(_collectable, Instance.GarbageDrops, _b);
        EntityProducer.OnCollect += _collectable =>
        {
            DropSettings settings;
            // Animal entities fall to default here; animal drops come through the
            // OnGlobalDropClaimed handler below.
            switch (_collectable.EntityData.Category)
            {
                case EntityCategory.House:
                    settings = Instance.HouseDrops;
                    break;
                case EntityCategory.Factory:
                    settings = Instance.FactoryDrops;
                    break;
                case EntityCategory.Farm:
                    settings = Instance.FarmDrops;
                    break;
                default:
                    settings = null;
                    break;
            }

            if (settings != null) Drop(_collectable, settings);
        };
        ComponentJobQueueData.OnGlobalDropClaimed += (data, drop) =>
        {
            if (data.Entity.EntityData.Category == EntityCategory.Animal)
            {
                var settings = AnimalDrops;
                Drop(data, settings);
            }
        };
        ClickerManager.OnClicked += (_group, _element, _go) =>
        {
            // The fill ratio is the total item count over storage size. With a rate of 1 and 80 of
            // 100 used, 0.8 passes and a drop is rolled.
            if (ClickerStorageRate < 0 || (Player.Current.Items.totalCount() / (float) Player.Current.Items.Size) <= ClickerStorageRate)
            {
                if (_group != null)
                {
                    // Builds the same index or index_Postfix key that InitDrop gave the clicker
                    // table.
                    string key = _group.Index.ToString();
                    ClickerManager.ClickerObjectInfo info = _element as ClickerManager.ClickerObjectInfo;
                    if (info != null && !string.IsNullOrEmpty(info.Postfix)) key += "_" + info.Postfix;
                    Drop(Player.Current, Instance.ClickerDrops, key, _go, false);
                }
            }
            // Experience is granted on every click, whether or not the storage check allowed a
            // drop.
            Player.Current.Items.AddItem(Player.Current.Items.Experience.id, ClickerExperienceGain, _go, Mimenia.SDK.Plugins.StatisticTag.Clicker, ProcessMethod.NoCheck);
            return true;
        };
    }

    public static ToolsDropper Instance
    {
        get
        {
            // Falls back to searching the scene when no instance has registered; it stays null if
            // none exists, which GetDropperInfo checks.
            if (_instance == null) _instance = FindObjectOfType<ToolsDropper>();
            return _instance;
        }
        set { _instance = value; }
    }

    public List<int> GetAllItems()
    {
        List<int> result = new List<int>();
        for (int i = 0; i < item2Keys.Length; i++)
        {
            // Lists item IDs that some key can drop and that have at least one producer; i is the
            // item ID because CacheData sizes the array by maxID + 1.
            if (item2Keys[i].TotalChance > 0 && ItemDatabase.instance[i].GetProducers().Count > 0) result.Add(i);
        }
        return result;
    }

    public static List<int> GetAllDropItems()
    {
        return Instance.GetAllItems();
    }

    public static Item[] GetAllDropItems(int _index)
    {
        // Group keys in the clicker table are the index as a string, so this returns a group's
        // candidate pool, or null for an unknown index.
        return Instance.ClickerDrops.GetAllItem(_index.ToString());
    }


    [NotNull]
    public static ItemKeys GetDropperInfo(int _itemId)
    {
        // Returns an empty ItemKeys instead of null when no instance exists; IDs outside the cache
        // are computed on demand.
        if (Instance == null) return new ItemKeys();
        if (Instance.item2Keys.IsInRange(_itemId)) return Instance.item2Keys[_itemId];
        return new ItemKeys(Instance.FindKeys(ItemDatabase.instance[_itemId]).ToArray());
    }

    public static string[] GetDropperKeys(ItemData _item)
    {
        return GetDropperInfo(_item != null ? _item.id : -1).Keys;
    }

    public static EntityData[] GetDroppers(ItemData _item)
    {
        return GetDropperInfo(_item != null ? _item.id : -1).Entities;
    }

    /// <summary>
    /// Returns true when nothing needs adding: another player, or a roll that yielded nothing. With
    /// _noStorageDialogue, CanAddItems is checked first and false is returned without calling
    /// AddItems. _forced switches the process method from Reject to NoCheck.
    /// </summary>
    private static bool Drop(Player _player, DropSettings _setting, string _key, GameObject _object = null, bool _forced = false, bool _noStorageDialogue = false)
    {
        if (!_player.IsCurrent()) return true;
        var items = _setting.GetItem(_key);
        if (items != null)
        {
            if (_noStorageDialogue)
            {
                if (!_player.Items.CanAddItems(items, _forced ? ProcessMethod.NoCheck : ProcessMethod.Reject))
                    return false;
            }
            return _player.Items.AddItems(items, _object, Mimenia.SDK.Plugins.StatisticTag.DROP, _forced ? ProcessMethod.NoCheck : ProcessMethod.Reject);
        }
        return true;
    }

    private static bool Drop(EntityBase _entity, DropSettings _settings, bool _forced = false, bool _noStorageDialogue = false)
    {
        // The entity's data name is the key, matching the names InitDrop gives the entity tables.
        return Drop(_entity.Player, _settings, _entity.EntityData.name, _entity.ViewGameObject, _forced, _noStorageDialogue);
    }

    private static bool Drop(iComponentData _cmp, DropSettings _settings, bool _forced = false, bool _noStorageDialogue = false)
    {
        return Drop(_cmp.Entity, _settings, _forced, _noStorageDialogue);
    }

    private void OnEnable()
    {
        // Play mode only hooks events; table rebuilding and caching run only outside play mode, so
        // play mode relies on the serialized data.
        if (Application.isPlaying)
        {
            Instance = this;
            if (!subscribed)
            {
                Subscribe();
                subscribed = true;
            }
        }
        else
        {
            InitDrop();
            CacheData();
        }
    }

    private void CacheData()
    {
        // One entry per possible item ID; IDs with no item get an empty ItemKeys, since FindKeys
        // returns an empty list for null.
        item2Keys = new ItemKeys[ItemDatabase.instance.maxID+1];
        for (int i = item2Keys.Length - 1; i >= 0; i--)
        {
            item2Keys[i] = new ItemKeys(FindKeys(ItemDatabase.instance[i]).ToArray());
        }
    }

    /// <summary>
    /// Collects every key across all tables that can drop _item, each with its estimated chance.
    /// </summary>
    private List<KeyInfo> FindKeys(ItemData _item)
    {
        List<KeyInfo> result = new List<KeyInfo>();
        if (_item == null) return result;
        foreach (var set in All)
        {
            result.AddRange(set.GetAllKeys(_item));
        }
        return result;
    }

    private string[] ToStrings(List<DatabaseEntry> _entries)
    {
        string[] keys = new string[_entries.Count];
        for (int i = keys.Length - 1; i >= 0; i--) keys[i] = _entries[i].name;
        return keys;
    }
}
