/*
 * Replaces per-zone pricing with an ordered table of tiers, where each zone that starts unlocking
 * moves later zones to the next tier's level, population, price, reward and time. It also drives
 * zone visuals from Area's static timer events. A mower and a fence appear when a timer starts,
 * and the fence is removed when it ends. Wandering animals are spawned after load and moved off
 * zones that start unlocking.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

public class AreaInfoByOrder : AreaInfoController
{
    [HideInPlay]
    public int AreasUnlocked;

    public StringLocale PopulationNeedTag = "population_need";
	public StringLocale LevelNeededTag = "Level_needed";

    public static AreaInfoByOrder Instance;

    [Serializable]
    public class UnlockInfo
    {
        public int Level;
        public int Population;

        public List<Item> Price = new List<Item>();
        public List<Item> Rewards = new List<Item>();

        public int UnlockTime;
    }

    public UnlockInfo[] OrderedInfo = new UnlockInfo[1];

    public UnlockInfo CurrentInfo
    {
        get
        {
            // Counts zones beyond the default ones that are unlocked or in progress; with 5
            // unlocked zones, 3 of them default, plus 1 in progress, entry 3 is requested.
            return OrderedInfo.GetClamped(AreaManager.instance.AreasUnlocked.Count + AreaManager.instance.AreasInProgress.Count - AreaManager.instance.UnlockedByDefaultCount);
        }
    }

    [Tooltip("Газонокосильщик"), SerializeField]
    private EntityData mower;
    [Tooltip("Животное"), SerializeField]
    private EntityData areaAnimal;
    [Tooltip("Ограждение территории"), SerializeField]
    private GameObject areaFencePrefab;

    void Awake()
    {
        Area.OnTimerBegin += OnStartMower;
        Area.OnTimerBegin += CreateFence;
        Area.OnTimerEnd += DestroyFence;
        Player.OnAfterLoaded += StartAnimals;
        Area.OnTimerBegin += MoveAnimals;
    }

    void OnDestroy()
    {
        Player.OnAfterLoaded -= StartAnimals;
        Area.OnTimerBegin -= MoveAnimals;
        Area.OnTimerBegin -= OnStartMower;
        Area.OnTimerBegin -= CreateFence;
        Area.OnTimerEnd -= DestroyFence;
        DestroyAnimals();
    }

    /// <summary>
    /// Runs when a timer starts on a zone, and that zone is already in progress, so it is not a
    /// candidate. Its animals move to a candidate neighbour when one exists, otherwise to a random
    /// candidate, and all animals are removed when there is no target.
    /// </summary>
    void MoveAnimals(Area area)
    {
        var unlockedArea = GetLockedAreas();
        var targetArea = unlockedArea.GetRandom();

        foreach (var areaNeighbour in area.Neighbours)
        {
            if (unlockedArea.Contains(areaNeighbour))
            {
                targetArea = areaNeighbour;
                break;
            }
        }

        if (targetArea == null)
        {
            DestroyAnimals();
            return;
        }

        foreach (var entity in Player.Current.Entities.GetEntities<EntityAreaAnimal>())
        {
            if (entity.Area == area)
            {
                entity.ChangeArea(targetArea);
            }
        }
    }

    void StartAnimals(Player player, bool isFirstLoad)
    {
        // Spawns animals only when the active player is the current one.
        if (!Player.Active.IsCurrent())
            return;

        StartAnimals();
    }

    /// <summary>
    /// Spawns a single animal at the centre of a random candidate zone.
    /// </summary>
    void StartAnimals()
    {
        var unlockedArea = GetLockedAreas();

        if (unlockedArea.Count == 0)
        {
            return;
        }
        var area = unlockedArea.GetRandom();
        var animal = (EntityAreaAnimal)EntityBase.Create(areaAnimal, area.Transform.position);

        animal.Area = area;
        animal.ViewObjectCreate();
    }

    /// <summary>
    /// Candidates are zones that are not unlocked, not in progress, next to an unlocked zone and
    /// not set to hide the mower.
    /// </summary>
    List<Area> GetLockedAreas()
    {
        List<Area> unlockedArea = new List<Area>();
        var aManager = AreaManager.instance;
        foreach (var area in AreaManager.instance.AllAreas)
        {
            if (!aManager.AreasUnlocked.Contains(area) &&
                !aManager.AreasInProgress.Contains(area) &&
                area.EnabledForOpen && !area.HideMower)
            {
                unlockedArea.Add(area);
            }
        }

        return unlockedArea;
    }

    void DestroyAnimals()
    {
        foreach (var entity in Player.Current.Entities.GetEntities<EntityAreaAnimal>())
        {
            entity.Destroy(false, true);
        }
    }

    void CreateFence(Area area)
    {
        if (!area.HideFence)
        {
            // Parented under the zone, then placed at a fixed local offset; the reference is kept
            // on the zone so DestroyFence and Area.BeforeDeserialize can remove it.
            area.AreaFence = Instantiate(areaFencePrefab.gameObject, area.Transform, true);
            area.AreaFence.transform.localPosition = new Vector3(-3, 0, -15);
        }
    }

    void DestroyFence(Area area)
    {
        if (area.AreaFence != null)
        {
            Destroy(area.AreaFence);
        }
    }

    void OnStartMower(Area area)
    {
        if (!area.HideMower)
        {
            var lawnMower = (EntityMower)EntityBase.Create(mower, area.Transform.position);
            lawnMower.Area = area;
            lawnMower.ViewObjectCreate();
        }
    }

    public override bool GetAreaUnlockable(Area _area)
    {
        if (CurrentInfo == null)
        {
            return true;
        }

        // Area.Level defaults to 1, so the tier's level applies only to zones whose Level is set
        // to 0; population works the same way but defaults to 0.
        var needLevel = _area.Level > 0 ? _area.Level : CurrentInfo.Level;
        if (Player.Current.level < needLevel)
        {
            string str = Language.Get(LevelNeededTag.Tag, needLevel.ToString());
            SoaringText.instance.Init(str);
            return false;
        }

        var needPopulation = _area.Population > 0 ? _area.Population : CurrentInfo.Population;
        if (Player.Current.Population.Value < needPopulation)
        {
            NeedPeopleMessages.Instance.Show();
            return false;
        }

        return true;
    }

    public override List<Item> GetAreaPrice(Area _area, List<Mimenia.SDK.Items.Item> _customPrice)
    {
        if (CurrentInfo == null)
        {
            return new List<Mimenia.SDK.Items.Item>();
        }
        // A non-empty per-zone list wins over the tier's list, and reward follows the same rule.
        return _customPrice.Count > 0 ? _customPrice : CurrentInfo.Price;
    }

    public override List<Mimenia.SDK.Items.Item> GetAreaReward(Area _area, List<Mimenia.SDK.Items.Item> _customReward)
    {
        if (CurrentInfo == null)
        {
            return new List<Mimenia.SDK.Items.Item>();
        }
        return _customReward.Count > 0 ? _customReward : CurrentInfo.Rewards;
    }

    public override int GetAreaUnlockTime(Area _area, int _customTime)
    {
        if (CurrentInfo == null)
        {
            return 0;
        }
        // Ignores the per-zone time; only the tier sets the duration.
        return CurrentInfo.UnlockTime;
    }
}
