/*
 * Stands in for a building while it is dragged, paid for and constructed. It is created from the
 * database entry with the EntityBuilder behaviour and remembers the real entity through EntityID.
 * CreateDraggable starts a map drag whose accept runs BuildTimerStart and whose decline runs
 * PayDecline, while CreateStatic places the builder already set and runs a job at once.
 * BuildTimerStart charges the pack price, with Payment as a fallback, and then either builds at
 * once or queues a timed job. When the state leaves PRODUCE the builder turns complete, and a
 * click, after any FinalizePrice payment, runs BuiltEntity, which spawns the real entity and
 * destroys the builder.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Pathfinding;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Road;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Fences;
using WindowBase = Mimenia.SDK.GUI.WindowBase;
using Item = Mimenia.SDK.Items.Item;
using Mimenia.SDK.Networking;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;

[RequireComponent(typeof(ComponentJobQueue))]
[RequireComponent(typeof(ComponentMapObject))]
public class EntityBuilder : EntityBase, TentGenerator.ITent, ISender
{

    public static event Action<EntityBuilder> OnGlobalPlaced;

    /// <summary>
    /// The initializer makes the event non-null and also unhooks the static drag handlers that
    /// CreateDraggable adds, so every confirm, accepted or declined, removes them.
    /// </summary>
    public static event Action<EntityBuilder, bool> OnGlobalConfirm = (_builder, _b) =>
    {
        Map.BeforeDragCancel -= TryCancel;
        Map.BeforeDragEnd -= NoConfirm;
    };

    public static event Action<EntityBase, bool> OnGlobalBuilt;

    public event Action OnPlaced;

    public event Action<bool> OnConfirm;

    public event Action<bool> OnBuilt;

    public event Action OnFinalClick;

    private bool isComplete = false;

    public int EntityID;

    public MapObject MapObject { get { return GetData<ComponentMapObjectData>().mapObject; } }

    /// <summary>
    /// Once placed, this reports the target entity's data; while dragging, it reports the builder's
    /// own database entry.
    /// </summary>
    public override EntityData EntityData { get { return IsSet ? Entity : base.EntityData; } }

    /// <summary>
    /// The setter refreshes the wip bubble and the tent ribbon only after a view exists; before
    /// that it just stores the flag.
    /// </summary>
    public bool IsComplete
    {
        get
        {
            return isComplete;
        }
        private set
        {
            isComplete = value;
            if (ViewObject == null) 
                return;
            ShowBubbles();
            var tent = ViewObject.GetComponent<TentGenerator>();
            if (tent == null)
                return;
            tent.RibbonVisible = value;
        }
    }

    private ComponentJobQueueData jobs;

    /// <summary>
    /// False while the builder is still being dragged. CreateStatic, BuildTimerStart and
    /// Deserialize set it, and it switches EntityData, the prefab used for the view, and whether
    /// Serialize writes anything.
    /// </summary>
    public bool IsSet { get; private set; }

    private static EntityData databaseEntry;

    /// <summary>
    /// Cached on the first successful read. If no entry is found it logs and returns null, leaving
    /// the cache empty so the next read searches again.
    /// </summary>
    public static EntityData DatabaseEntry
    {
        get
        {
            if (databaseEntry != null) return databaseEntry;
            var list = EntityDatabase.instance.GetByBehaviour<EntityBuilder>();
            if (list == null || list.Count == 0)
            {
                Debug.LogError(@"Can't find object with EntityBuilder behaviour in the database!");
                return null;
            } 
            databaseEntry = (EntityData)list[0];
            return databaseEntry;
        }
    }

    /// <summary>
    /// Reads through EntityDatabase by id on every access; the setter stores only the id.
    /// </summary>
    public EntityData Entity
    {
        get
        {
            return EntityDatabase.instance[EntityID];
        }
        set
        {
            EntityID = value.id;
        }
    }


    EntityBuildData _pack;

    public EntityBuildData Pack
    {
        get
        {
            return _pack;
        }
        private set
        {
            _pack = value;
        }
    }

    protected override void Init()
    {
        jobs = GetData<ComponentJobQueueData>();
        IsComplete = false;
    }

    /// <summary>
    /// Hooked to Map.BeforeDragEnd so that ending a drag does not show the confirm prompt.
    /// </summary>
    private static void NoConfirm(ref bool _showConfirm)
    {
        _showConfirm = false;
    }

    /// <summary>
    /// An open window allows the cancel. When camera drag is restricted, or acceptance failed, the
    /// cancel stays allowed only if acceptance did not fail, so failedToAccept true always forces
    /// false.
    /// </summary>
    private static void TryCancel(ref bool _isAllowed, bool _failedToAccept)
    {
        if (GUIManager.Instance.AnyWindowsOpened(true, false))
            _isAllowed = true;
        if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Drag) != 0 || _failedToAccept)
            _isAllowed = _isAllowed & !_failedToAccept;
    }

    /// <summary>
    /// Set when the final click goes ahead, so later clicks skip the FinalizePrice window.
    /// </summary>
    private bool isOpening;

	public static EntityBuilder CreateDraggable(EntityData _entity, bool takeMoney)
    {
        Map.BeforeDragCancel += TryCancel;
        Map.BeforeDragEnd += NoConfirm;

        // The screen point is snapped to the nav grid using the target's footprint rounded up, so
        // the preview lines up with grid cells.
        Vector3 position = GameCamera.instance.ScreenPointToNavCoord();
	    position = Map.SnapToNavGrid(position, _entity.GetSettings<ComponentMapObjectSettings>().Size.Ceil());
        var entityBuilder = (EntityBuilder)Create(DatabaseEntry, position, null);
        entityBuilder.ApplyEntity(_entity);
        // A missing pack is only logged here; the accept callback then uses a time of 0, and
        // TakeMoney uses basic currency with price 0.
        if (entityBuilder.Pack == null)
        {
            Debug.LogError("Object " + entityBuilder.EntityData.name + " does not have a shop pack, yet was created!");
        }
        var view = entityBuilder.ViewObjectCreate(_entity);
        var mo = view.GetComponentInChildren<MapObject>();
        mo.StartDrag(() => entityBuilder.BuildTimerStart(entityBuilder.Pack != null ? entityBuilder.Pack.time : 0, false, takeMoney), () => entityBuilder.PayDecline());

        entityBuilder.OnPlaced.Execute();
        OnGlobalPlaced.Execute(entityBuilder);

        return entityBuilder;
	}

    /// <summary>
    /// The builder is marked set before its view is made, so it gets the tent view rather than the
    /// drag preview. A missing pack is replaced by a one-unit, one-second basic-currency pack, and
    /// a zero-length job is queued and run at once.
    /// </summary>
    public static EntityBuilder CreateStatic(EntityData _entity, Vector3 _position, bool _doSnap = true)
    {
        if (_doSnap)
            _position = Map.SnapToNavGrid(_position, _entity.GetSettings<ComponentMapObjectSettings>().Size.Ceil());

        var entityBuilder = (EntityBuilder)Create(DatabaseEntry, _position, null);
        entityBuilder.ApplyEntity(_entity);
        entityBuilder.IsSet = true;


        if (entityBuilder.Pack == null)
        {
            Debug.LogWarning("Building entity that does not have a Shop Pack!");
            entityBuilder.Pack = new EntityBuildData { time = 1, itemType = ItemDatabase.instance.basicCurrency, price = 1 };
        }

        entityBuilder.ViewObjectCreate(_entity);

        entityBuilder.jobs.AddJob(0);
        entityBuilder.jobs.DoCurrentJob();

        return entityBuilder;
    }

    /// <summary>
    /// While dragging, the target's own view is wrapped in an inactive "root" object with the view
    /// at the origin under it. Once set, the builder's own prefab (base.EntityData) is used
    /// instead.
    /// </summary>
    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        if (!IsSet)
        {
            var root = new GameObject("root");
            root.SetActive(false);
            var view = base.ViewObjectInstantiate(_entity);
            view.transform.SetParent(root.transform, false);
            view.transform.position = Vector3.zero;
            view.SetActive(true);
            return root;
        }
        return base.ViewObjectInstantiate(base.EntityData);
    }

    /// <summary>
    /// The map size takes its x and z from the target's footprint and its height from TentHeight,
    /// so the tent covers the building's area.
    /// </summary>
    public void ApplyEntity(EntityData _entity)
    {
        Entity = _entity;
        Pack = _entity.GetPack(Player);
        var mo = GetData<ComponentMapObjectData>();
        var moSettings = _entity.GetSettings<ComponentMapObjectSettings>();
        mo.CustomMapSize = new Vector3(moSettings.Size.x, moSettings.TentHeight, moSettings.Size.z);
        ApplyLogic();
    }

    /// <summary>
    /// Wraps the target's drag logic so that node checks receive the target Entity in place of the
    /// second argument.
    /// </summary>
    private void ApplyLogic()
    {
        var settings = Entity.GetSettings<ComponentMapObjectSettings>();
        if (settings != null)
        {
            var data = GetData<ComponentMapObjectData>();
            var logic = settings.GetDragLogic();
            if (logic != null)
                data.IsNodeAvailable = (_o, arg2, arg3) => logic(_o, Entity, arg3);
            data.ObjectType = settings.ObjectType;
        }
    }

    /// <summary>
    /// Fences get no tent setup, so they also get no selection handler or ribbon.
    /// </summary>
    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        var tent = ViewObject.GetComponent<TentGenerator>();
        if (tent != null && Entity.Category != EntityCategory.Fence)
        {
            var mo = GetData<ComponentMapObjectData>();
            tent.Size = mo.MapSize;
            mo.OnSelectFirst += OnSelect;
            tent.RibbonVisible = IsComplete;
            ShowBubbles();
        }
    }

    /// <summary>
    /// Skipped only when a pack exists with an empty FinalizePrice; with no pack, the bubble still
    /// follows IsComplete.
    /// </summary>
    private void ShowBubbles()
    {
        if (Pack != null && Pack.FinalizePrice.CountSafe() == 0)
            return;

        if (IsComplete)
        {
           Bubbles.ShowCustom(BubbleNode, "wip", new[] { Bubbles.BIcon(Bubbles.GetSprite(Icons.wip)) });
        }
        else
        {
            Bubbles.Hide(BubbleNode, "wip");
        }
    }

    /// <summary>
    /// Reacts only to selecting this object while it is complete, and returns true to claim the
    /// click. A non-empty FinalizePrice first opens the need-item window, with DoOnSelect as its
    /// callback.
    /// </summary>
    private bool OnSelect(bool _isSelf)
    {
        if (!_isSelf || !IsComplete) return false;
        if (Pack != null && Pack.FinalizePrice.CountSafe() > 0 && !isOpening)
        {
            WindowBase.Open<UIDefaultNeedItem>().Set(Pack.FinalizePrice, DoOnSelect, null, "build_title", "build_text", StatisticTag.COMPLETE, ViewGameObject);
        }
        else
        {
            DoOnSelect();
        }
        return true;
    }

    private void DoOnSelect()
    {
        isOpening = true;
        Bubbles.Hide(BubbleNode, "wip");
        // An OnFinalClick subscriber takes over from the default BuiltEntity call.
        if (OnFinalClick != null)
            OnFinalClick.Invoke();
        else
            BuiltEntity();
    }

    public void BuildTimerStart(int _time, bool _forced = false, bool takeMoney = true)
    {
        if (EntityID < 0)
        {
            Debug.LogError("Can't start constuction. Entity is not assigned!");
            Destroy();
            return;
        }

        // A job already queued means a timer is running, so repeated calls, such as a late Payment
        // callback, are ignored.
        if (jobs.GetCurrentJob() != null)
        {
            Debug.LogWarning("Trying to set build timer even though it's already set.");
            return;
        }

        if (Entity.Category == EntityCategory.Fence)
        {
            // For fences, the builder finds the grid node under itself and uses the house on that
            // node, or the house reached through the node's safety link.
            var gg = AstarPath.active.astarData.gridGraph as GridGraph;
            var node = gg.GetNodesInArea(new Bounds(ViewObjectPosition, Vector3.one)).First();
            MapObject mapObject = node.mapObject;
            if (mapObject == null || mapObject.data.Entity.EntityData.Category != EntityCategory.House)
            {
                mapObject = node.GetMapObjectBySafetyNode(EntityCategory.House);
            }
            ViewObjectDestroy();
            // A fence is added only to an existing house that is not itself a builder and does not
            // already have this fence. Otherwise the builder is simply destroyed.
            if (mapObject != null 
                && !(mapObject.View.Entity is EntityBuilder) 
                && !HouseFenceBuilder.Instance.FenceExists(mapObject.data.Entity.ID, Entity.id))
            {
                if (_forced || TakeMoney())
                {
                    HouseFenceBuilder.Instance.AddFence(Entity, mapObject.data.Entity.ID);
                }
                else
                {
                    // When payment is pending, the builder is left alive; Payment's success
                    // callback calls back in with _forced true.
                    return;
                }
            }
            Destroy();
            OnGlobalConfirm.Execute(this, true);
            return;
        }

        // When TakeMoney returns false it has already started Payment, and success re-enters here
        // with _forced true.
        if (!_forced && takeMoney)
            if (!TakeMoney())
                return;

        // Placing from storage costs nothing and is instant: the entity leaves storage and the
        // time drops to 0.
        if (!takeMoney)
        {
            Player.Entities.RemoveEntityFromStorage(Entity);
            _time = 0;
        }

        // Instant build: takeMoney is passed as addExp, so placing from storage gives no
        // experience.
        if (_time <= 0) { IsSet = true; OnConfirm.Execute(true); OnGlobalConfirm.Execute(this, true); BuiltEntity(false, takeMoney); return; }
        IsSet = true;
        // The view is recreated now that IsSet is true, so ViewObjectInstantiate swaps the drag
        // preview for the builder's tent.
        ViewObjectDestroy();
        ViewObjectCreate(ViewObjectPosition);
        jobs.AddJob(_time);
        OnConfirm.Execute(true);
        OnGlobalConfirm.Execute(this, true);
    }

    /// <summary>
    /// Marks the footprint on the nav area and then starts a coroutine on Map that lays a road to
    /// the entrance.
    /// </summary>
    void BuildPath()
    {
        if (Entity.NeedPath && ViewObject != null)
        {
            var mapObject = ViewObject.Entity.GetData<ComponentMapObjectData>().mapObject;
            Map.ApplyNavArea(mapObject.BoundingBoxCeiled, mapObject, false, false);
            var settings = mapObject.data.Settings;
            Vector3 nodePosition = ViewObjectPosition;
            // A map object with no entrance set falls back to the target entity's settings;
            // PreEntrancePosition wins over EntrancePosition when it is non-zero.
            if (settings.EntrancePosition == Vector3.zero)
                settings = Entity.GetSettings<ComponentMapObjectSettings>();
            if (settings.SpecifyEntrance)
                nodePosition += settings.PreEntrancePosition != Vector3.zero ? settings.PreEntrancePosition : settings.EntrancePosition;
            var grid = AstarPath.active.astarData.gridGraph as GridGraph;
            Map.instance.StartCoroutine(Mimenia.SDK.Road.Path.Instance.BuildPathForHouse(grid.GetNodesInArea(mapObject.BoundingBox), nodePosition));
        }
    }

    /// <summary>
    /// Removes the price from the inventory. On a shortfall it starts Payment and returns false, so
    /// the caller stops and the success callback restarts the build with force.
    /// </summary>
    private bool TakeMoney()
    {
        var itemType = Pack != null ? Pack.itemType.id : ItemDatabase.instance.basicCurrencyId;
        var price = Pack != null ? Pack.price : 0;
        bool isPaid = Player.Items.RemoveItem(itemType, price, ViewGameObject, StatisticTag.COMPLETE);
        if (!isPaid)
        {
            Payment.Pay(new Item(itemType, price),
                StatisticTag.COMPLETE,
                () =>
                {
                    BuildTimerStart(Pack != null ? Pack.time : 0, true);
                },
                PayDecline,
                ViewGameObject);
            return false;
        }
        return true;
    }

    void PayDecline()
    {
        OnConfirm.Execute(false);
        OnGlobalConfirm.Execute(this, false);
        // Built(false) is reported only for packs with zero time, or with no pack.
        if ((Pack != null ? Pack.time : 0) == 0)
        {
            OnBuilt.Execute(false);
            OnGlobalBuilt.Execute(this, false);
        }
        ViewObjectDestroy();
        Destroy();
    }

    public void BuildTimerComplete()
    {
        jobs.DoCurrentJob();
    }

    /// <summary>
    /// Finishes the current job, then creates the real entity at the builder's position under the
    /// same Controller and applies any saved JSONData to it.
    /// </summary>
    public void BuiltEntity(bool _leaveObject = false, bool addExp = true)
    {
        BuildTimerComplete();
        EntityData data = Entity;
        if (data == null)
        {
            Debug.LogError("Entity with ID " + this.EntityID + " does not exists. Can't build it");
            Destroy();
            return;
        }
        var entityBase = EntityBase.Create(data, ViewObjectPosition, null, Controller);
        if (JSONData != null)
            entityBase.Deserialize(JSONData);

        entityBase.ViewObjectCreate();

        // Recovery path: the pack is looked up again, and the outcome is logged either way.
        if (Pack == null)
        {
            var pack = Pack = Entity.GetPack(Player);
            if (pack == null)
            {
                Debug.LogError("ShopPack for " + data.name + " is Null. No other pack found");
            }
            else
            {
                Pack = pack;
                Debug.LogError("ShopPack for " + data.name + " is Null. Fixed.");
            }
        }

        // For instant builds, or builds without experience, the new object is selected, its
        // selection is skipped to the end, and it is deselected.
        if (Pack == null || Pack.time <= 0 || !addExp)
        {
            var mo = entityBase.GetData<ComponentMapObjectData>();
            if (mo != null)
            {
                mo.mapObject.Select();
                mo.mapObject.SelectSkipToEnd();
                mo.mapObject.Deselect();
            }
        }

        if (Pack != null && Pack.expOnBuild > 0 && addExp)
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, Pack.expOnBuild, ViewGameObject, StatisticTag.BUILD_XP, ProcessMethod.INSTANT);

        // Passing !_leaveObject keeps the builder's view when _leaveObject is true. The events
        // fire after Destroy, carrying the new entity.
        Destroy(false, !_leaveObject);
        OnBuilt.Execute(true);
        OnGlobalBuilt.Execute(entityBase, true);
    }

    public void Build()
    {
        ViewObject.GetComponent<MapObject>().IsClickable = false;
        BuiltEntity(true);
    }

    /// <summary>
    /// Any move out of PRODUCE is turned into IDLE and marks the builder complete; for example,
    /// PRODUCE to BROKEN yields IDLE.
    /// </summary>
    protected override EntityState OnStateChanged(EntityState _newState)
    {
        var last = CurrentEntityState;
        switch (last)
        {
            case EntityState.PRODUCE:
                if (_newState != EntityState.PRODUCE)
                {
                    _newState = EntityState.IDLE;
                    IsComplete = true;
                }
                break;
        }
        return _newState;
    }

    public override JsonObject Serialize()
    {
        // Builders still being dragged, or with no target, are not saved. sId stores the builder's
        // own entry through base.EntityData, bypassing the override, and bld stores the target id.
        if (!IsSet || Entity == null) return null;
        JsonObject result = base.Serialize();
        JSONData = null;
        result["sId"] = base.EntityData.id;
        result["bld"] = EntityID;
        return result;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        EntityID = _data.Get<int>("bld", 0);
        // A builder with no pending job is loaded as complete. An unknown target falls back to the
        // first House entry.
        IsComplete = jobs.GetCurrentJob() == null;
        if (Entity == null)
        {
            Entity = (EntityData)((IList<DatabaseEntry>)EntityDatabase.instance.GetByCategory(EntityCategory.House)).First();
        }
        Pack = Entity.GetPack(Player);
        IsSet = true;
        ApplyLogic();
    }

    /// <summary>
    /// JSONData is cleared after loading; BuiltEntity applies JSONData to the new entity only when
    /// it is non-null.
    /// </summary>
    public override void AfterDeserialize(JsonObject _data)
    {
        JSONData = null;
    }

    public Message[] PushMessage()
    {
        if (!jobs.GotJob()) return null;
        // The time left is endingTime minus Clocks.time; for example, an ending time of 1000 at
        // 940 gives 60. There is no message when nothing is left.
        long timeout = jobs.GetCurrentJob().endingTime - Clocks.time;
        if (timeout > 0)
            return new[]
            {
                new Message("build", timeout, "NOTIF_BUILD", Entity.name.CapitalLocalize())
            };
        return null;
    }
}
