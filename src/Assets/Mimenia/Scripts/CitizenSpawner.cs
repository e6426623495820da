/*
 * Keeps the map stocked with wandering mobs up to a level-scaled cap. Player load and level-up
 * start a coroutine that filters the configured mob kinds by level, quests and owned buildings,
 * then creates mobs one at a time with random pauses. Eligible forced kinds are used until all of
 * them reach their caps; only then are ordinary kinds used. Every spawned entity is tracked per
 * kind and in one shared list, so CleanupMobs can destroy them all before another load or when
 * IsEnabled is turned off.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using JetBrains.Annotations;
using Pathfinding;
using Path = Mimenia.SDK.Road.Path;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;

public class CitizenSpawner : MonoBehaviour {
    public static CitizenSpawner Instance;
    /// <summary>
    /// Mobs created since the last cleanup; rebuilt on each player load with room for the cap plus
    /// one.
    /// </summary>
    private List<EntityBase> existing;
    private Coroutine loading;

    [Tooltip("Максимальное число мобов на карте")]
    public int MaxMobs = 10;
    [Tooltip("Через каждые N уровней увеличивать макс число мобов на один.")]
    public int IncreaseByOnePerLevels = 7;

    [SerializeField]
    private MobKind[] forcedMobs = new MobKind[0];
    [SerializeField]
    private MobKind[] mobs = new MobKind[0];

    private bool isEnabled = true;

    private readonly int zooAreaIndex = 133;

    /// <summary>
    /// Integer division: with MaxMobs 10, IncreaseByOnePerLevels 7 and level 15 this gives 10 + 2 =
    /// 12. IncreaseByOnePerLevels must not be zero.
    /// </summary>
    public int MaxMobsFinal(Player _player) {
        return MaxMobs + _player.level / IncreaseByOnePerLevels;
    }

    public bool IsEnabled {
        get {
            return isEnabled;
        }
        // Assigning the current value does nothing, so repeated toggles neither spawn nor clean up
        // twice. Turning off stops the routine and destroys tracked mobs.
        set {
            if(isEnabled == value) return;
            
            isEnabled = value;

            if(!isEnabled) {
                StopAllCoroutines();
                CleanupMobs();
            } else {
                DoSpawn(Player.Active);
            }
        }
    }

    void Awake() {
        Instance = this;
        // After a load, spawning starts whatever IsEnabled says, while level-up spawns only when
        // enabled because the cap may have grown.
        Player.OnAfterLoaded += delegate (Player _player, bool _b) {
                                   existing = new List<EntityBase>(MaxMobsFinal(_player) + 1);
                                   DoSpawn(_player);
                               };
        Player.OnLevelUp     += delegate (Player _player) { if(isEnabled) DoSpawn(_player); };
        Player.OnBeforeLoad  += delegate (Player _player, bool _b) { CleanupMobs(); };
    }

    /// <summary>
    /// The routine is stopped first so it cannot add mobs while the lists are being emptied.
    /// </summary>
    private void CleanupMobs() {
        if(loading != null) {
            StopCoroutine(loading);
            loading = null;
        }

        foreach(var kind in forcedMobs) {
            if(kind.Existing != null) kind.Existing.Clear();
        }

        foreach(var kind in mobs) {
            if(kind.Existing != null) kind.Existing.Clear();
        }

        if(existing != null) {
            foreach(EntityBase endity in existing)
                endity.Destroy(false, true);
            existing.Clear();
        }
    }

    /// <summary>
    /// When the picked kind is already at MaxCount, it is dropped instead of spawned. The list is a
    /// per-run copy from FilterMobs, so removals never touch the inspector arrays.
    /// </summary>
    private void CreateMob(IList<MobKind> _kinds, Player _player) {
        MobKind kind = _kinds.GetRandom(null);

        if(kind == null || _player == null)
            return;

        if(Player.Current.Entities.GetEntities(kind.Entity).Count >= kind.MaxCount) {
            _kinds.Remove(kind);
            return;
        }

        Vector3 point;

        // With road points, a border point of a random unlocked area other than zooAreaIndex is
        // moved onto a random node whose Tag is 2 on the nearest road, if any. Without road
        // points, the border point is used as is.
        int pointsTotal = Path.Instance.Points.Count + TheRoad.Instance.Points.Count;
        if(pointsTotal > 0) {
            var area = AreaManager.instance.AreasUnlocked.FindAll(x => x.Index != zooAreaIndex).GetRandom(null);
            point = area.ZoneBorder.GetRandomPoint();

            RoadPoint road = TheRoad.GetNearestRoad(point);
            if(road != null) {
                var roadNode = road.GetPointNodes().FindAll(t => t.Tag == 2u).GetRandom(null);
                point = roadNode != null ? (Vector3) roadNode.position : point;
            }
        } else {
            var area = AreaManager.instance.AreasUnlocked.FindAll(x => x.Index != zooAreaIndex).GetRandom(null);
            point = area.ZoneBorder.GetRandomPoint();   
        }

        EntityBase newborn = EntityBase.Create(kind.Entity, point, null, _player.Entities);

        if(kind.Existing == null)
            kind.Existing = new List<EntityBase>(kind.MaxCount);
        kind.Existing.Add(newborn);

        existing.Add(newborn);

        if(kind.Existing.Count >= kind.MaxCount)
            _kinds.Remove(kind);
    }

    /// <summary>
    /// Stopping the old routine keeps a load and a level-up close together from running two spawn
    /// loops.
    /// </summary>
    private void DoSpawn(Player _player) {
        if(loading != null) StopCoroutine(loading);
        loading = StartCoroutine(MobSpawnRoutine(_player));
    }

    private IEnumerator MobSpawnRoutine(Player _player) {
        List<MobKind> kndForced = FilterMobs(_player, forcedMobs);

        yield return new WaitForSeconds(1f);

        List<MobKind> kndRandom = FilterMobs(_player, mobs);

        yield return new WaitForSeconds(1f);

        // Runs cap minus residents times: a cap of 12 with 9 residents gives i = 2, 1, 0, so three
        // attempts. An attempt that only drops a capped kind still uses an iteration.
        for(int i = MaxMobsFinal(_player) - 1 - _player.Entities.GetEntities<EntityCitizen>(EntityCategory.RESIDENT).Count; i >= 0; --i) {
            CreateMob(kndForced.Count > 0 ? kndForced : kndRandom, _player);
            yield return new WaitForSeconds(Random.Range(1f, 4f));
        }

        loading = null;
    }

    /// <summary>
    /// A kind qualifies when the player's level reaches Level, every needed quest is met and the
    /// player owns at least one entity of each PlayerGot type. Empty arrays add no condition.
    /// </summary>
    private static List<MobKind> FilterMobs(Player _player, MobKind[] _list) {
        List<MobKind> knd = new List<MobKind>(_list.Length);
        foreach(MobKind kind in _list) {
            if(_player.level < kind.Level) continue;

            bool can = true;
            foreach(var quest in kind.NeededCompletedQuests) {
                // Since && binds tighter than ||, a quest counts as met when the quest log marks
                // it complete. With no quest log, it counts as met when the player's level reaches
                // the quest's Level.
                if(_player.Quests != null &&  !_player.Quests.IsComplete(quest) 
                || _player.Quests == null && !(_player.level >= quest.Level)) {
                    can = false;
                    break;
                }
            }
            if(!can) continue;

            bool got = true;
            foreach(var entity in kind.PlayerGot) {
                if(_player.Entities.GetEntities(entity).Count == 0) {
                    got = false;
                    break;
                }
            }
            if(got)
                knd.Add(kind);
        }

        return knd;
    }

    [System.Serializable]
    class MobKind {
        [DatabaseEntryFilter("Customer")]
        [Tooltip("Тип моба")]
        public EntityData Entity;
        [Tooltip("Максимальное число мобов данного типа на карте.")]
        public int MaxCount = 3;
        [Tooltip("Уровень игрока, необходимый чтобы данный тип мобов начал появляться")]
        public int Level = 1;

        [Tooltip("Квесты, которые необходимо завершить, чтобы данный тип мобов начал появляться")]
        public QuestData[] NeededCompletedQuests;

        [Tooltip("Здания, которые игрок должен иметь на карте прежде чем данный тип мобов появится. Должны быть ВСЕ хотя бы по одному.")]
        public EntityData[] PlayerGot = new EntityData[0];

        [System.NonSerialized]
        public List<EntityBase> Existing;
    }
}
