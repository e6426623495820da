/*
 * Keeps the player's live entities, hands out their IDs, tracks entities moved to storage, and
 * saves and loads all of it as JSON. Default entities, described by the serialized defaults array,
 * take IDs from one counter. Other entities reuse freed IDs before taking new ones from a second
 * counter. Deserialize recreates defaults not marked removed, then storage, then saved entities,
 * adding to lists that BeforeDeserialize is expected to have cleared. Registered entities get
 * Start calls and view creation from two coroutines spread over frames, and the OnLoaded event
 * fires once every queued view exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>
/// Marker attribute for classes; it carries no data.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class HideEntitiesAttribute : System.Attribute
{
    public HideEntitiesAttribute()
    {
    }
}

// Entity Controller
public class EntitiesController : PlayerStored
{
    [System.Serializable]
    public class EntityDefault
    {
        public ushort ID;
        public EntityData Entity;
        public Vector3 Position;
        public bool IsFlipped;
        public Transform HierarchyParent;
        public string SerializedInfo;
        /// <summary>
        /// Defaults spawned by UpdateHiddens when this entity is destroyed outside a clearing pass.
        /// </summary>
        public ushort[] Owns;
        /// <summary>
        /// A nonzero Parent means this default is created on load only once the parent's ID is in
        /// removed.
        /// </summary>
        public ushort Parent;
    }

    [HideInInspector] public Transform Transform;
    public static event System.Action<EntitiesController> OnLoaded;

    /// <summary>
    /// Both ID counters start here, so the counters never issue local IDs below 10.
    /// </summary>
    public const ushort START_ID = 10;
    public const string NameShort = "en";
    public const string NameFull = "Entities";

    /// <summary>
    /// Fetched from the entity database in Awake, initialized once, then ticked each Update.
    /// </summary>
    List<iComponent> components;

    Coroutine startRoutine = null;
    Coroutine showRoutine = null;
    /// <summary>
    /// False during the first frame of CallShow, so RegisterStart may put entries at the head of
    /// the show queue. After that frame, registrations only append, so the index loops in CallShow
    /// see each new entry once.
    /// </summary>
    bool noInsert;

    [SerializeField] [HideInInspector] EntityDefault[] defaults;
    /// <summary>
    /// Counter for non-default local IDs, saved under "max". maxIdDef, for defaults, lives only in
    /// the serialized field and is not written to JSON.
    /// </summary>
    [SerializeField] [HideInInspector] ushort maxId = START_ID;
    [SerializeField] [HideInInspector] ushort maxIdDef = START_ID;
    /// <summary>
    /// Raw local IDs of removed or temporary non-default entities, reused oldest-first by
    /// GetNextID.
    /// </summary>
    readonly List<ushort> freeIDs = new List<ushort>(32);
    readonly List<EntityData> entitiesInStorage = new List<EntityData>();
    readonly List<EntityBase> entities = new List<EntityBase>();
    /// <summary>
    /// IDs of default entities that were destroyed or temporary, saved under "rem" so they are not
    /// recreated on load.
    /// </summary>
    readonly List<ushort> removed = new List<ushort>();

    /// <summary>
    /// Static lookup built from Defaults on the first GetDefaults call.
    /// </summary>
    static Dictionary<ushort, EntityDefault> defaultsSearch = null;

    List<EntityBase> entitiesToStart = new List<EntityBase>(100);
    List<EntityBase> entitiesToShow = new List<EntityBase>(100);
    /// <summary>
    /// Animal and Customer entities, whose views are created after the rest of each batch.
    /// </summary>
    List<EntityBase> entitiesToShowLast = new List<EntityBase>(20);

    /// <summary>
    /// Counters and freeIDs hold raw values, and the result is the raw value encoded by
    /// EntityID.GetValue with the default flag. Example: non-default with freeIDs [12, 15] encodes
    /// 12 and leaves [15]. Defaults always take a new maxIdDef value.
    /// </summary>
    public ushort GetNextID(bool _isDefault)
    {
        ushort res;
        if (_isDefault)
        {
            res = maxIdDef++;
        }
        else if (freeIDs.Count > 0)
        {
            res = freeIDs[0];
            freeIDs.RemoveAt(0);
        }
        else
        {
            res = maxId++;
        }

        return EntityID.GetValue(res, _isDefault);
    }

    public override string GetNameShort()
    {
        return NameShort;
    }
    public override string GetNameFull()
    {
        return NameFull;
    }

    public int storageCount()
    {
        return entitiesInStorage.Count;
    }

    public List<EntityData> GetEntitiesInStorage(EntityCategory _category)
    {
        return entitiesInStorage.FindAll((EntityData _e) => { return _e.Category == _category; });
    }

    public List<EntityData> GetEntitiesInStorage(int id)
    {
        return entitiesInStorage.FindAll((EntityData _e) => { return _e.id == id; });
    }

    public List<EntityData> GetEntitiesInStorage()
    {
        return entitiesInStorage;
    }

    public bool AddEntityInStorage(EntityBase entity, bool _forced = false)
    {
        // Refused only when the item count exceeds Size, so equal counts still pass, unless
        // forced. The extend-storage UI is shown instead.
        if (!_forced && Player.Current.Items.StorageItemsCount() > Player.Current.Items.Size)
        {
            UIExtendStorageInterface.Show();
            return false;
        }

        // The entity itself is destroyed; storage keeps only its EntityData.
        entity.Destroy(false, true);
        entitiesInStorage.Add(entity.EntityData);
        return true;
    }

    public void RemoveEntityFromStorage(EntityBase entity)
    {
        entitiesInStorage.Remove(entity.EntityData);
    }

    public void RemoveEntityFromStorage(EntityData entity)
    {
        entitiesInStorage.Remove(entity);
    }

    public void SaleEntity(EntityBase entity, Item priceItem, bool isClearing = false)
    {
        entity.Destroy(isClearing);
        Player.Items.AddItem(priceItem, null, Mimenia.SDK.Plugins.StatisticTag.EntitySale, ProcessMethod.SKIP_EVENTS);
    }

    public void AddEntity(EntityBase _entity)
    {
        // An ID of 0 means unassigned, so one is drawn from the pool matching IsDefault.
        if (_entity.ID == 0)
            _entity.ID = GetNextID(_entity.IsDefault);

        entities.Add(_entity);
    }

    /// <summary>
    /// 1-based rank of the entity among live entities with the same data id, counting those with
    /// smaller or equal ID. Example: same-type IDs 12, 20, 31 give 2 for ID 20.
    /// </summary>
    public int GetEntityNo(EntityBase pEntity)
    {
        List<EntityBase> filteredEntities = GetEntities(pEntity.EntityData.id);
        int entityNo = 0;
        string info = string.Empty;

        for (int i = filteredEntities.Count - 1; i >= 0; i--)
        {
            if (filteredEntities[i].ID < pEntity.ID)
            {
                entityNo++;
                info += " " + filteredEntities[i].ID + " ";
            }
            else if (filteredEntities[i].ID == pEntity.ID)
            {
                entityNo++;
                info += " [" + filteredEntities[i].ID + "] ";
            }
            else
                info += " (" + filteredEntities[i].ID + ") ";
        }

        return entityNo;
    }

    public void RemoveEntity(EntityBase _entity, bool _isClearing = false)
    {
        // During clearing no IDs are recorded, so defaults come back on the next load and local
        // IDs are not freed.
        if (!_isClearing)
        {
            if (_entity.IsDefault)
                removed.Add(_entity.ID);
            else
            {
                ushort id = _entity.IDLocal;
                // Adds the local ID only if absent, so a second removal does not let GetNextID
                // hand the same ID out twice.
                freeIDs.AddOnce(id);
            }
        }
        entities.Remove(_entity);
    }

    /// <summary>
    /// Compares the encoded ID and returns the first match or null.
    /// </summary>
    public EntityBase GetEntityByID(ushort _id)
    {
        return entities.Find((EntityBase _e) => { return _e.ID == _id; });
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<EntityBase> GetEntities()
    {
        return entities;
    }

    public EntityBase GetEntity(string _name)
    {
        return entities.Find(t => t.EntityData.name == _name);
    }

    public EntityBase GetEntity(EntityData _data)
    {
        return entities.Find(t => t.EntityData == _data);
    }

    public EntityBase GetEntity(EntityCategory _category)
    {
        return entities.Find(t => t.EntityData.Category == _category);
    }

    public T GetEntity<T>() where T : EntityBase
    {
        return (T)entities.Find(t => t is T);
    }

    public T GetEntity<T>(EntityCategory _category) where T : EntityBase
    {
        return (T)entities.Find(t => t.EntityData.Category == _category && t is T);
    }

    public List<EntityBase> GetEntities(int id)
    {
        return entities.FindAll((EntityBase _e) => { return _e.EntityData.id == id; });
    }

    public List<EntityBase> GetEntities(EntityCategory _category)
    {
        return entities.FindAll((EntityBase _e) => { return _e.EntityData.Category == _category; });
    }

    /// <summary>
    /// A mask of 0 matches entities having a recipe whose item TagMask is exactly 0. Any other mask
    /// matches on a shared bit, e.g. mask 0b0110 matches item mask 0b0100.
    /// </summary>
    public List<EntityBase> GetEntities(EntityCategory _category, int _tagMask)
    {
        if (_tagMask == 0)
        {
            return entities.FindAll((EntityBase _e) => {
                return _e.EntityData.Category == _category
                && _e.GetData<ComponentJobQueueData>().Settings.RecipeList.Find(t => t.Item.Data.TagMask == _tagMask) != null; // Ignore Mask
            });
        }
        else
        {
            return entities.FindAll((EntityBase _e) => {
                return _e.EntityData.Category == _category
                && _e.GetData<ComponentJobQueueData>().Settings.RecipeList.Find(t => (t.Item.Data.TagMask & _tagMask) > 0) != null; // Check Mask
            });
        }
    }

    public List<EntityBase> GetEntities(DatabaseEntry _shopItem)
    {
        // A null entry yields a new empty list rather than matching entities with null data.
        if (_shopItem == null)
            return new List<EntityBase>(0);
        return entities.FindAll((EntityBase _e) => { return _e.EntityData == _shopItem; });
    }

    /// <summary>
    /// Filters by entry, then keeps entities convertible with as, so TBehaviour may be an
    /// interface.
    /// </summary>
    public List<TBehaviour> GetEntities<TBehaviour>(DatabaseEntry _shopItem) where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();

        foreach (var entity in entities)
        {
            if (entity.EntityData != _shopItem)
            {
                continue;
            }

            TBehaviour item = entity as TBehaviour;

            if (item != null)
            {
                res.Add(item);
            }
        }
        return res;
    }

    public List<TBehaviour> GetEntities<TBehaviour>(EntityCategory _category) where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();

        foreach (var entity in entities)
        {
            if (entity.EntityData.Category != _category)
            {
                continue;
            }

            TBehaviour item = entity as TBehaviour;

            if (item != null)
            {
                res.Add(item);
            }
        }
        return res;
    }

    public List<TBehaviour> GetEntities<TBehaviour>() where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();

        foreach (var entity in entities)
        {
            TBehaviour item = entity as TBehaviour;

            if (item != null)
            {
                res.Add(item);
            }
        }
        return res;
    }

    public List<EntityBase> GetEntities(Type _type)
    {
        // IsInstanceOfType also matches subclasses of the given type.
        return entities.FindAll(_type.IsInstanceOfType);
    }

    public List<EntityBase> GetEntities(Predicate<EntityBase> _match)
    {
        return entities.FindAll(_match);
    }

    public EntityBase GetEntity(Predicate<EntityBase> _match)
    {
        return entities.Find(_match);
    }

    /// <summary>
    /// Components must be initialized here before Update starts ticking them.
    /// </summary>
    void Awake()
    {
        this.Transform = this.transform;
        components = EntityDatabase.instance.Components.GetComponents();
        foreach (var component in components)
        {
            component.Init();
        }
    }

    /// <summary>
    /// True while the show coroutine runs, that is, until every queued view has been created.
    /// </summary>
    public bool Loading
    {
        get
        {
            if (showRoutine != null)
                return true;

            return false;
        }
    }

    // Adds on start queue
    public void RegisterStart(EntityBase _entity, bool _onlyShow = false)
    {
        if (showRoutine == null)
            showRoutine = StartCoroutine(CallShow());

        if (!_onlyShow)
        {
            if (startRoutine == null)
                startRoutine = StartCoroutine(CallStart());
            entitiesToStart.Add(_entity);
        }

        switch (_entity.EntityData.Category)
        {
            case EntityCategory.Animal:
            case EntityCategory.Customer: entitiesToShowLast.Add(_entity); break;
            default:
                // Before noInsert is set, non-default or Unknown-category entities go to the
                // front. Example: default A registered, then saved B, in that first frame shows B
                // before A.
                if (noInsert || (_entity.IsDefault && _entity.EntityData.Category != EntityCategory.Unknown))
                    entitiesToShow.Add(_entity);
                else
                    entitiesToShow.Insert(0, _entity);
                break;
        }
    }

    /// <summary>
    /// Waits for end of frame and one more frame, so the UI and every entity registered in the same
    /// frame exist before any Start runs.
    /// </summary>
    System.Collections.IEnumerator CallStart()
    {
        yield return new WaitForEndOfFrame(); // Useful for UI //
        yield return null;
        // Waiting first frame for gui and entities too, because entity can destroy itself on start event

        for (int i = 0; i < entitiesToStart.Count; i++)
        {
            if (entitiesToStart[i] != null)
            {
                try
                {
                    entitiesToStart[i].Start();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(entitiesToStart[i].EntityData.name + ": " + e);
                }
            }
        }
        entitiesToStart.Clear();
        // Cleared so the next RegisterStart starts a new pass.
        startRoutine = null;
    }

    System.Collections.IEnumerator CallShow()
    {
        noInsert = false;
        yield return null;
        noInsert = true;

        // Repeats because entities registered while this routine yields are appended to the
        // queues.
        while (entitiesToShow.Count > 0 || entitiesToShowLast.Count > 0)
        {
            int cnt = 0;

            for (int i = 0; i < entitiesToShow.Count; i++)
            {
                if (entitiesToShow[i] == null)
                {
                    continue;
                }
                try
                {
                    entitiesToShow[i].ViewObjectCreate();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(entitiesToShow[i].EntityData.name + ": " + e);
                }
                // At most five views per frame. cnt carries over into the second list, so the
                // limit spans both lists.
                if (++cnt >= 5)
                {
                    cnt = 0;
                    yield return null;
                }
            }

            entitiesToShow.Clear();

            for (int i = 0; i < entitiesToShowLast.Count; i++)
            {
                if (entitiesToShowLast[i] == null)
                {
                    continue;
                }
                try
                {
                    entitiesToShowLast[i].ViewObjectCreate();
                }
                catch (System.Exception e)
                {
                    Debug.LogError(entitiesToShowLast[i].EntityData.name + ": " + e);
                }
                if (++cnt >= 5)
                {
                    cnt = 0;
                    yield return null;
                }
            }

            entitiesToShowLast.Clear();
        }

        entitiesToShowLast.Clear();
        entitiesToShow.Clear();
        showRoutine = null;
        noInsert = false;

        // Fires after both queues are empty and Loading has turned false.
        OnLoaded.Execute(this);
    }

    void Update()
    {
        for (int i = 0; i < components.Count; i++)
        {
            components[i].Update();
        }
    }

    /// <summary>
    /// Run once at the end of Deserialize, after every entity is restored.
    /// </summary>
    void ForceUpdate()
    {
        for (int i = 0; i < components.Count; i++)
        {
            components[i].ForceUpdate();
        }
    }

    /// <summary>
    /// Reads the current player's controller, not this instance, so the static lookups work without
    /// one.
    /// </summary>
    static EntityDefault[] Defaults
    {
        get
        {
            return Player.Current.Entities.defaults;
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject result = new JsonObject();

        // max id
        result["max"] = maxId;

        // list
        List<ushort> newFreeIDs = new List<ushort>();
        JsonArray _array = new JsonArray(entities.Count);

        // Temporary non-default entities give their local IDs to the saved free list without
        // changing freeIDs in memory. Every other entity gets BeforeSerialize.
        for (int i = 0; i < entities.Count; i++)
        {
            if (!entities[i].IsDefault && entities[i].IsTemporary)
            {
                newFreeIDs.Add(entities[i].IDLocal);
            }
            else
                entities[i].BeforeSerialize();
        }

        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i].IsTemporary)
            {
                // Temporary defaults are added to removed in memory too, and are left out of
                // "list" like other temporary entities.
                if (entities[i].IsDefault)
                    removed.AddOnce(entities[i].ID);
                continue;
            }

            var entityInfo = entities[i].Serialize();
            // Entities whose Serialize returns null are omitted.
            if (entityInfo != null)
                _array.Add(entityInfo);
        }

        result["list"] = _array;

        _array = new JsonArray(entitiesInStorage.Count);
        for (int i = 0; i < entitiesInStorage.Count; i++)
        {
            // Storage is saved as data ids only.
            _array.Add(entitiesInStorage[i].id);
        }

        result["stlist"] = _array;

        _array = new JsonArray(removed.Count);
        for (int i = 0; i < removed.Count; i++)
            _array.Add(removed[i]);
        result["rem"] = _array;

        _array = new JsonArray(freeIDs.Count + newFreeIDs.Count);
        for (int i = 0; i < freeIDs.Count; i++)
            _array.Add(freeIDs[i]);
        for (int i = 0; i < newFreeIDs.Count; i++)
            _array.Add(newFreeIDs[i]);

        result["fid"] = _array;

        // Deserialize treats versions below 4 by dropping duplicate IDs and runs its repair pass
        // only below 3, so version 3 takes the first path and skips the second.
        result["v"] = 3;

        return result;
    }

    public override void Deserialize(JsonObject _data)
    {
        // Missing version counts as 1, and a missing "max" restarts at START_ID.
        int ver = _data.Get("v", 1);
        maxId = _data.Get<ushort>("max", START_ID);

        JsonArray _array;

        // Older saves may hold duplicate IDs, so AddOnce drops them; version 4 and later are taken
        // as stored.
        if (ver < 4)
        {
            _array = _data.GetForced<JsonArray>("fid");
            foreach (object item in _array)
            {
                freeIDs.AddOnce(item.Cast<ushort>(0));
            }

            _array = _data.GetForced<JsonArray>("rem");
            foreach (object item in _array)
            {
                removed.AddOnce(item.Cast<ushort>(0));
            }
        }
        else
        {
            _array = _data.GetForced<JsonArray>("fid");
            foreach (object item in _array)
            {
                freeIDs.Add(item.Cast<ushort>(0));
            }

            _array = _data.GetForced<JsonArray>("rem");
            foreach (object item in _array)
            {
                removed.Add(item.Cast<ushort>(0));
            }
        }

        foreach (var def in Defaults)
        {
            // Skipped when removed, or when it has a Parent that is not yet removed. Example:
            // default 40 with Parent 30 is created only if 30 is in removed and 40 is not.
            if (removed.Contains(def.ID) || (def.Parent > 0 && !removed.Contains(def.Parent)))
            {
                continue;
            }

            var _entity = EntityBase.Create(def.Entity, def.Position, def.ID, this);
            _entity.Defaults = def;
        }

        _array = _data.Get<JsonArray>("stlist", null);
        this.entitiesInStorage.Clear();

        if (_array != null)
        {
            for (int i = 0; i < _array.Count; i++)
            {
                // Unreadable entries cast to -1, and ids the database does not return are dropped.
                EntityData entityData = EntityDatabase.instance[_array[i].Cast(-1)];
                if (entityData != null)
                {
                    this.entitiesInStorage.Add(entityData);
                }
            }
        }

        _array = _data.Get<JsonArray>("list", null);

        if (_array != null)
        {
            // Repair for saves below version 3: a non-default saved entity whose local ID also
            // sits in freeIDs has that ID withdrawn, so GetNextID cannot reuse an ID in use.
            if (ver < 3)
            {
                // FIX ENTITIES //
                foreach (JsonObject item in _array)
                {
                    ushort eId = item.Get<ushort>("eId");

                    bool isDefault = EntityID.GetDefault(eId);

                    if (isDefault)
                        continue;

                    ushort id = EntityID.GetID(eId);

                    int ind = freeIDs.IndexOf(id);

                    if (ind >= 0)
                    {
                        int sId = item.Get("sId", -1);
                        var entityInfo = EntityDatabase.instance[sId];
                        if (entityInfo == null)
                        {
                            var ent = GetEntityByID(eId);
                            if (ent != null)
                                entityInfo = ent.EntityData;
                        }

                        Debug.LogError("Fixing existing ID found in FreeIDs: " + id + " for entity " + (entityInfo != null ? entityInfo.name : "null"));
                        freeIDs.RemoveAt(ind);
                    }
                }
                // FIX ENTITIES //
            }

            foreach (JsonObject item in _array)
            {
                EntityBase.Create(item, this);
            }

            // After DeSerialize
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].JSONData != null)
                {
                    entities[i].AfterDeserialize(entities[i].JSONData);
                }
            }
        }

        ForceUpdate();
    }

    public override void BeforeDeserialize()
    {
        // Iterates a copy because destroying an entity may remove it from the list being walked.
        var array = entities.ToArray();

        foreach (var entity in array)
        {
            // The clearing flag keeps these destructions out of removed and freeIDs.
            // entitiesInStorage is left alone here; Deserialize resets it.
            entity.Destroy(true, true);
        }

        entities.Clear();
        removed.Clear();
        freeIDs.Clear();

        entitiesToStart.Clear();
        entitiesToShow.Clear();
        entitiesToShowLast.Clear();

        this.StopCoroutine(ref startRoutine);
        this.StopCoroutine(ref showRoutine);
    }

    void OnDestroy()
    {
        // Reuses the reset for teardown.
        BeforeDeserialize();
    }

    /// <summary>
    /// Views are destroyed but entities stay in the list. The show routine is stopped later by
    /// OnActivated.
    /// </summary>
    public override void OnDeactivated()
    {
        entitiesToShow.Clear();
        entitiesToShowLast.Clear();
        this.StopCoroutine(ref startRoutine);

        for (int i = 0; i < this.entities.Count; i++)
        {
            this.entities[i].ViewObjectDestroy();
        }
    }

    public override void OnActivated()
    {
        entitiesToShow.Clear();
        entitiesToShowLast.Clear();
        this.StopCoroutine(ref showRoutine);

        // Each entity is queued show-only, which rebuilds its view without calling Start again.
        for (int i = 0; i < entities.Count; i++)
        {
            this.RegisterStart(entities[i], true);
        }
    }

    void OnDisable()
    {
        if (!Application.isPlaying) return;
        EntityBase.OnEntityDestroy -= UpdateHiddens;
    }

    void OnEnable()
    {
        if (!Application.isPlaying) return;
        // Unsubscribing before subscribing keeps one handler even if OnEnable runs twice. Both
        // handlers act only in play mode.
        EntityBase.OnEntityDestroy -= UpdateHiddens;
        EntityBase.OnEntityDestroy += UpdateHiddens;
    }

    /// <summary>
    /// On a destruction outside clearing, looks up the entity's default record and spawns what it
    /// owns. Example: default 30 Owns [40, 41] with 41 in removed; destroying 30 creates 40.
    /// </summary>
    void UpdateHiddens(EntityBase _entityBase, bool _isClearing)
    {
        if (_isClearing) return;

        var def = GetDefaults(_entityBase.ID);
        UpdateHiddens(def);
    }

    void UpdateHiddens(EntityDefault _def)
    {
        // CountSafe also covers a null Owns array.
        if (_def == null || _def.Owns.CountSafe() == 0) return;

        foreach (var ownID in _def.Owns)
        {
            if (removed.Contains(ownID)) continue;

            EntityDefault subDef = GetDefaults(ownID);
            EntityBase.Create(subDef.Entity, subDef.Position, ownID, this);
        }
    }

    /// <summary>
    /// Each static lookup returns null or false when the ID has no default record.
    /// </summary>
    public static Vector3? GetDefaultPosition(ushort _id)
    {
        var def = GetDefaults(_id);

        return def == null ? null : (Vector3?)def.Position;
    }

    public static Transform GetOriginalParent(ushort _id)
    {
        var def = GetDefaults(_id);

        return def == null ? null : def.HierarchyParent;
    }

    public static bool GetOriginalFlipped(ushort _id)
    {
        var def = GetDefaults(_id);

        return def == null ? false : def.IsFlipped;
    }

    public static string GetSerializedJSON(ushort _id)
    {
        var def = GetDefaults(_id);

        return def == null ? null : def.SerializedInfo;
    }

    private static EntityDefault GetDefaults(ushort _id)
    {
        if (defaultsSearch == null)
        {
            var def = Defaults;
            defaultsSearch = new Dictionary<ushort, EntityDefault>(def.Length);
            for (int i = def.Length - 1; i >= 0; i--)
            {
                // Dictionary.Add throws on a repeated key, so default IDs must be unique.
                defaultsSearch.Add(def[i].ID, def[i]);
            }
        }

        EntityDefault def2;

        if (defaultsSearch.TryGetValue(_id, out def2))
        {
            return def2;
        }

        return null;
    }
}
