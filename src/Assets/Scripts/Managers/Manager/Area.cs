/*
 * Represents one purchasable map zone. It holds the zone's lock state, unlock timer, price and
 * reward, and it stamps its index onto pathfinding nodes and the map's area grid so that a clicked
 * point can be traced back to it. Price, reward, unlock time and unlockability all go through
 * AreaManager.Controller, which may replace the serialized values. Unlocking runs DoUnlock, then
 * Payment.Pay, then either an immediate Set(true) or a timer whose coroutine raises OnTimerEnd. A
 * later DoUnlock call after that time finishes the unlock and grants the reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;
using Pathfinding;
using UnityEngine;

[ExecuteInEditMode, SelectionBase]
public class Area : MonoBehaviour
{
    /// <summary>
    /// Maps owned entity ids to their zone and is filled by each Area's Awake; when two zones list
    /// the same id, the later Awake replaces the earlier owner.
    /// </summary>
    public static readonly Dictionary<ushort, Area> entity2area = new Dictionary<ushort, Area>(200);

    public enum AreaMode
    {
        Normal, Frozen, Blocker
    }

    public AreaMode Mode;

    [SerializeField]
    private int index = -1;
    public int Index
    {
        get
        {
            if (index == -1)
            {
                index = AreaManager.instance.GetFreeID();
            }
            return index;
        }
    }
    public static AreaManager AreaManager
    {
        get
        {
            return AreaManager.instance;
        }
    }
    public event Action<bool> OnUnlocked;
    public static event Action<Area, bool> OnGlobalUnlocked;
    [Tooltip("Если проставлена, то зона будет открыта по-умолчанию.")]
    public bool UnlockedByDefault;
    [Tooltip("Минимальный уровень для покупки")]
    public byte Level = 1;
    [Tooltip("Необходимый уровень населения для покупки")]
    public short Population;
    [SerializeField, Tooltip("Стоимость разблокирования")]
    private List<Item> price = new List<Item>();
    [SerializeField, Tooltip("Награда за разблокирование")]
    private List<Item> reward = new List<Item>();
    [SerializeField, Tooltip("Время на открытие территории")]
    private int unlockTime;
    [Tooltip("Группы, к которым относится территория")]
    public uint GroupMask = 1;

    [SerializeField, Tooltip("Скрывать газонокосильщика")]
    private bool hideMower;
    [SerializeField, Tooltip("Скрывать забор")]
    private bool hideFence;

    public bool HideMower
    {
        get
        {
            return hideMower;
        }
    }

    public bool HideFence
    {
        get
        {
            return hideFence;
        }
    }

    [SerializeField, Tooltip("Связанные зоны, которые не контактируют напрямую")]
    private Area[] CustomNeighbours = new Area[0];

    [Tooltip("По зоне можно кликать, даже если соседи не открыты")]
    public bool EnabledForClick;

    /// <summary>
    /// Keeps the duration fixed at payment time; a value of zero or below means nothing is cached,
    /// so UnlockTime asks the controller again.
    /// </summary>
    private int unlockTimeCached = -1;
    public int UnlockTime
    {
        get
        {
            if (unlockTimeCached > 0)
            {
                return unlockTimeCached;
            }

            return AreaManager.Controller.GetAreaUnlockTime(this, unlockTime);
        }
    }

    public bool CheckUnlockable()
    {
        return AreaManager.Controller.GetAreaUnlockable(this);
    }

    public bool EnabledForOpen
    {
        get
        {
            // Find returns a neighbouring Area or null, which converts to bool through
            // UnityEngine.Object, so this is true when the zone is locked and at least one
            // neighbour is unlocked.
            return !Unlocked && Neighbours.Find(_a => _a.Unlocked);
        }
    }

    public static Area GetDefaultArea(ushort _istanceId)
    {
        return entity2area.GetOrDefault(_istanceId);
    }

    private long unlockFinishTime;
    public bool Unlocked { get; private set; }
    public long UnlockFinishTime
    {
        get
        {
            return unlockFinishTime;
        }
        // A future time raises OnTimerBegin and starts the polling coroutine; zero or a past time
        // stops every coroutine on this component, ending any running wait without raising
        // OnTimerEnd.
        set
        {
            unlockFinishTime = value;
            if (value > Clocks.time)
            {
                OnTimerBegin.Execute(this);
                StartCoroutine(RWaitForTimer());
            }
            else
            {
                StopAllCoroutines();
            }
        }
    }
    [Obsolete("Use Price instead")]
    public List<Item> ItemPrice
    {
        get
        {
            return Price;
        }
    }
    /// <summary>
    /// Sums BasicPrice times Count over the controller-resolved Price; for example, 2 items worth
    /// 50 plus 3 worth 10 give 130.
    /// </summary>
    public int BasicPrice
    {
        get
        {
            int sum = 0;
            foreach (var item in Price)
            {
                sum += item.Data.BasicPrice * item.Count;
            }

            return sum;
        }
    }

    public List<Item> Price
    {
        get
        {
            return AreaManager.Controller.GetAreaPrice(this, price);
        }
    }

    public List<Item> Reward
    {
        get
        {
            return AreaManager.Controller.GetAreaReward(this, reward);
        }
    }

    /// <summary>
    /// Cached in Awake; Center, ZoneBorder and the timer handlers read it, so they need Awake to
    /// have run.
    /// </summary>
    [NonSerialized]
    public Transform Transform;

    /// <summary>
    /// Stays null until the first Set call builds it from nodesSerialized.
    /// </summary>
    private List<GridNode> nodes;
    public List<GridNode> Nodes
    {
        get
        {
            return nodes;
        }
    }

    public Vector3 Size;
    public Vector3 Center
    {
        get
        {
            return Transform.position;
        }
        set
        {
            Transform.position = value;
        }
    }
    public Bounds ZoneBorder
    {
        get
        {
            return new Bounds(Transform.position, Size);
        }
        set
        {
            Transform.position = value.center;
            Size = value.size;
        }
    }

    public List<Area> Neighbours = new List<Area>(0);
    public ushort[] OwnedEntities = new ushort[0];

    public bool IsClickable { get; private set; }
    public GameObject AreaFence { get; set; }

    void Awake()
    {
        Transform = transform;
        foreach (var ownedEntity in OwnedEntities)
        {
            entity2area.Replace(ownedEntity, this);
        }
    }

    /// <summary>
    /// Hooks the entity update once for the type, so each status broadcast from any zone also
    /// refreshes that zone's owned entities.
    /// </summary>
    static Area()
    {
        OnGlobalUnlocked += ReenableEntities;
    }

    /// <summary>
    /// Looks up each owned entity of the active player, skips ids with no entity, and passes the
    /// zone's unlock state to its map-object data; in Frozen zones the entities also stay
    /// undraggable.
    /// </summary>
    static void ReenableEntities(Area _area, bool _b)
    {
        var entities = Player.Active.Entities;
        foreach (var preloadedEntity in _area.OwnedEntities)
        {
            EntityBase entity = entities.GetEntityByID(preloadedEntity);

            if (entity == null)
                continue;

            ComponentMapObjectData data = entity.GetData<ComponentMapObjectData>();
            if (data != null)
            {
                data.IsClickableSet(_area, _b);
                if (_area.Mode == AreaMode.Frozen)
                {
                    data.IsDraggable = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns false when the zone is already unlocked or its timer is still running. When the
    /// timer has elapsed, the zone is finished here: timer cleared, unlocked, highlight hidden,
    /// puff played and reward granted. Otherwise a return of true only means payment was requested,
    /// and the unlock or the timer starts inside the payment callback.
    /// </summary>
    public bool DoUnlock()
    {
        if (Unlocked)
        {
            return false;
        }

        //Уже открывается. Проверяем, закончилось ли время.
        if (UnlockFinishTime > 0)
        {
            if (Clocks.time >= UnlockFinishTime)
            {
                UnlockFinishTime = 0;
                unlockTimeCached = 0;
                Set(true, true);
                ToggleHighlight(false);
                if (Unlocked)
                {
                    ClickerObjectBase.PlayPuff(transform.position, "Puff");
                }
                TakeReward();
                return true;
            }

            return false;
        }

        var cost = Price;
        Payment.Pay(cost, StatisticTag.SLOT, () =>
        {
            // Both reads come from the controller because the cache is still unset; caching then
            // keeps the duration fixed for this unlock even if the controller's answer changes, as
            // AreaInfoByOrder's does when more zones start.
            int t = UnlockTime;
            unlockTimeCached = UnlockTime;
            if (t > 0)
            {
                // The setter raises OnTimerBegin and starts RWaitForTimer, and the zone stays
                // locked until DoUnlock runs again after this time.
                UnlockFinishTime = Clocks.time + UnlockTime;
            }
            else
            {
                UnlockFinishTime = 0;
                Set(true, true);
                ToggleHighlight(false);
                TakeReward();
            }
        }, null, AreaManager.instance.gameObject);
        return true;
    }

    /// <summary>
    /// Reward effects are held while delayed, then each update is retargeted from the AreaManager
    /// object passed to AddItems to this zone's GameObject, and only after that are they executed.
    /// </summary>
    private void TakeReward()
    {
        Player.Current.Items.EffectDelayBegin();
        Player.Current.Items.AddItems(Reward, AreaManager.instance.gameObject,
            StatisticTag.SLOTBUY, ProcessMethod.NoCheck, DisplayType.Normal);
        EffectStack stack = Player.Current.Items.EffectDelayEnd();
        foreach (OnItemUpdateStack updateStack in stack.Stack)
        {
            updateStack.Object = gameObject;
        }
        Player.Current.Items.EffectDelayExecute(stack);
    }

    /// <summary>
    /// The first call also resolves the nav nodes and stamps the zone index onto them and onto the
    /// map grid. With _applyColliders false only the flag changes, and the status refresh is left
    /// to a later Apply.
    /// </summary>
    public void Set(bool _unlocked, bool _applyColliders = true)
    {
        Unlocked = _unlocked;
        if (nodes == null)
        {
            GetNodes();
            ApplyNavArea(index);
        }
        if (_applyColliders)
        {
            Apply(true);
        }
    }

    public static Action<Area> OnTimerBegin;
    public static Action<Area> OnTimerEnd;

    /// <summary>
    /// Waits one frame, then polls once per second until Clocks.time reaches the finish time, and
    /// raises OnTimerEnd without unlocking the zone itself.
    /// </summary>
    IEnumerator RWaitForTimer()
    {
        yield return null;

        var waiter = new WaitForSeconds(1);

        while (Clocks.time < UnlockFinishTime)
        {
            yield return waiter;
        }
        OnTimerEnd.Execute(this);
    }

    /// <summary>
    /// Acts only while a timer is running. A successful charge sets the finish time to now, so the
    /// next DoUnlock completes the unlock; a failed charge opens the bank page.
    /// </summary>
    public void SpeedUp()
    {
        if (UnlockFinishTime <= 0 || Clocks.time >= UnlockFinishTime)
            return;

        var price = new Item(ItemDatabase.instance.bankCurrency,
            GamePricing.SpeedUpPrice(UnlockFinishTime));

        if (Player.Current.Items.RemoveItem(price, AreaManager.instance.gameObject, StatisticTag.SPEEDUP))
        {
            UnlockFinishTime = Clocks.time;
            StopAllCoroutines();
            OnTimerEnd.Execute(this);
        }
        else
        {
            UIBank.ShowPage(Player.Current.Items.Gems.id, StatisticTag.RECIPE_SPEEDUP);
        }
    }

    public void ToggleHighlight(bool show)
    {
        if (show)
        {
            AreaHighlight.instance.ShowHighlight(this);
        }
        else
        {
            AreaHighlight.instance.HideHighlight();
        }
    }

    /// <summary>
    /// Neighbours are refreshed too because their EnabledForOpen depends on this zone's Unlocked;
    /// the refresh does not spread beyond them.
    /// </summary>
    public void Apply(bool _recursive = true)
    {
        ApplyUnlockStatus();


        // кликабельность соседних зон
        if (_recursive)
        {
            foreach (var n in Neighbours)
            {
                n.ApplyUnlockStatus();
            }
        }
    }

    private void ApplyUnlockStatus()
    {
        // A locked zone with EnabledForClick is clickable even without an unlocked neighbour,
        // while an unlocked zone is never clickable because both terms need it locked.
        IsClickable = (!Unlocked && EnabledForClick) || EnabledForOpen;

        // Only Normal zones count in AreasUnlocked, which AreaInfoByOrder uses to pick the price
        // tier; Frozen and Blocker zones are left out.
        if (Mode == AreaMode.Normal)
        {
            if (Unlocked)
            {
                AreaManager.instance.AreasUnlocked.AddOnce(this);
            }
            else
            {
                AreaManager.instance.AreasUnlocked.Remove(this);
            }
        }

        // Both events fire on every refresh, even when the state did not change.
        OnUnlocked.Execute(Unlocked);
        OnGlobalUnlocked.Execute(this, Unlocked);
    }

    /// <summary>
    /// Gives null for default-unlocked zones and for locked zones with no timer, so only bought or
    /// in-progress zones are saved; an entry holds the index and, while a timer is set, the finish
    /// time and cached duration.
    /// </summary>
    public JsonObject Serialize()
    {
        if (UnlockedByDefault)
        {
            return null;
        }
        if (Unlocked == false && UnlockFinishTime <= 0)
        {
            return null;
        }
        var data = new JsonObject { { "i", Index } };
        if (UnlockFinishTime > 0)
        {
            data["t"] = UnlockFinishTime;
            data["tc"] = unlockTimeCached;
        }
        return data;
    }

    /// <summary>
    /// Resets the zone to its default lock state before saved entries are applied; clearing the
    /// finish time also stops any timer coroutine.
    /// </summary>
    public void BeforeDeserialize()
    {
        UnlockFinishTime = 0;
        unlockTimeCached = 0;
        Destroy(AreaFence);
        Set(UnlockedByDefault, false);
    }

    /// <summary>
    /// Accepts either an object with "i" and "t" or a bare index. A positive finish time restores
    /// the timer and raises OnTimerBegin if that time is still ahead; anything else marks the zone
    /// unlocked. Indices with no zone are ignored.
    /// </summary>
    public static void Deserialize(object _data)
    {
        Area area;
        long unlockFinishTime;

        var jsonData = _data as JsonObject;

        if (jsonData != null)
        {
            area = AreaManager.instance[jsonData.Get("i", -1)];
            unlockFinishTime = jsonData.Get("t", 0L);
        }
        else
        {
            area = AreaManager.instance[_data.Cast(-1)];
            unlockFinishTime = 0;
        }

        if (area != null)
        {
            if (unlockFinishTime > 0)
            {
                area.UnlockFinishTime = unlockFinishTime;
            }
            else
            {
                area.Set(true, false);
            }
        }
    }

    public void Deserialize()
    {
        UnlockFinishTime = 0;
        unlockTimeCached = 0;
        Set(true, false);
    }

    [SerializeField]
    private int[] nodesSerialized = new int[0];
    private void GetNodes()
    {
        GridGraph graph = AstarPath.active.astarData.gridGraph;
        // nodesSerialized holds indices into the active grid graph's node array.
        nodes = new List<GridNode>(nodesSerialized.Length);
        foreach (var node in nodesSerialized)
        {
            nodes.Add(graph.nodes[node]);
        }
    }

    private void ApplyNavArea(int index)
    {
        foreach (var node in nodes)
        {
            ((GraphNode)node).area = index;
        }

        MapSimple.Instance.AreaSet(ZoneBorder, index);
    }

    public bool IsInside(Vector3 _position)
    {
        return _position.IsInside(ZoneBorder);
    }

    public bool IsInside(Bounds _bounds)
    {
        // Shrinks the tested box by 0.05 in total along each axis so that a box only touching the
        // zone edge does not count; a 2-unit box sharing a face is tested as 1.95 wide and no
        // longer meets it.
        return ZoneBorder.Intersects(new Bounds(_bounds.center, _bounds.size - Vector3.one * 0.05f));
    }
}
