/*
 * Spawns tourist entities at the port plane entrance, keeps track of the ones alive and reports
 * when all of them have returned. Tourists register themselves through the create and destroy
 * events of the tourist class, and each one's OnBack triggers the all-back check. The number
 * spawned comes from an expression over the player's aviary count, and each entity data from the
 * list is used at most once among the tourists alive. QuestWaitTime is read by tourists to set
 * their quest cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class TouristSpawner : MonoBehaviour
{
    public static TouristSpawner Instance;
    private Coroutine loading;

    [SerializeField]
    EntityData[] mobs = new EntityData[0];
    [SerializeField, ExpressionArgument("c", 0, "Количество загонов у игрока")]
    Expression mobCount = new Expression("min( c, 3)");

    [Tooltip("Время ожидания между генерацией квестов для туристов"), ExpressionArgument("L", 1, "Уровень игрока.")]
    public Expression QuestWaitTime = new Expression("60 + L * 5");

    private List<EntityBase> existing = new List<EntityBase>();

    private bool isEnabled = true;

    public event Action AllOnTheBoat;

    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            if (isEnabled == value)
                return;

            isEnabled = value;

            // Disabling stops any running spawn and destroys all tourists; enabling only sets the
            // flag.
            if (!isEnabled)
            {
                this.StopAllCoroutines();
                CleanupMobs();
            }
        }
    }

    void Awake()
    {
        Instance = this;
        Player.OnBeforeLoad += (_player, _b) => CleanupMobs();
        EntityTourist.OnTouristCreate += SaveNPC;
        EntityTourist.OnTouristDestroy += ClearNPC;
    }

    private void SaveNPC(EntityTourist _entityBase)
    {
        existing.Add(_entityBase);
        _entityBase.OnBack += CheckAllBack;
    }

    private void ClearNPC(EntityTourist _entityBase)
    {
        _entityBase.OnBack -= CheckAllBack;
        existing.Remove(_entityBase);
    }

    private void CleanupMobs()
    {
        if (loading != null)
        {
            StopCoroutine(loading);
            loading = null;
        }
        if (existing != null)
        {
            // Walks backward because destroying a tourist raises its destroy event, and ClearNPC
            // removes it from this same list.
            for (int i = existing.Count - 1; i >= 0; i--)
            {
                existing[i].Destroy();
            }
            existing.Clear();
        }
    }

    EntityBase CreateMob(EntityData entityData, Player _player, Vector3 point)
    {
        if (entityData == null) return null;
        return EntityBase.Create(entityData, point, null, _player.Entities);
    }

    private void CheckAllBack()
    {
        bool allOnShip = true;
        foreach (var entity in existing)
            if (entity != null && entity.ViewObject != null)
            {
                allOnShip = false;
                break;
            }

        // Nothing is cleaned up or reported while no one subscribes to the event.
        if (allOnShip && AllOnTheBoat != null)
        {
            CleanupMobs();
            AllOnTheBoat.Execute();
        }
    }

    public void SpawnTourists()
    {
        DoSpawn(Player.Active);
    }
    void DoSpawn(Player _player)
    {
        // A new request restarts the spawn routine rather than running two at once.
        if (loading != null)
        {
            StopCoroutine(loading);
        }
        loading = StartCoroutine(MobSpawnRoutine(_player));
    }

    IEnumerator MobSpawnRoutine(Player _player)
    {
        yield return new WaitForSeconds(1);

        var port = Player.Current.Entities.GetEntity<EntityPortPlane>();
        Vector3 portPoint = port.ViewObjectPosition + port.GetData<ComponentMapObjectData>().Settings.EntrancePosition;
        var mobsLeft = new List<EntityData>(mobs);
        // Loops until the spawned count reaches the expression value; with 3 allowed and 1
        // existing, i runs 1, 0 and spawns two. Data already used by an existing tourist is
        // removed before each pick, and spawning stops when no data is left.
        for (int i = mobCount.EvaluateToInt(new Expression.Arg("c", Player.Current.Entities.GetEntities<EntityAviary>().Count)) - 1 - existing.Count; i >= 0; i--)
        {
            foreach (var e in existing)
            {
                mobsLeft.Remove(e.EntityData);
            }
            if (mobsLeft.Count == 0)
                break;

            CreateMob(mobsLeft.GetRandom(null), _player, portPoint);
            // Spawns are spaced 1 to 4 seconds apart.
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 4f));
        }
        loading = null;
    }

    public void SendAllToShip()
    {
        foreach (var entityBase in existing)
        {
            if (entityBase is EntityTourist)
                ((EntityTourist)entityBase).BackToShip();
        }
        // With no tourists, no OnBack will ever arrive, so the event is raised at once.
        if (existing.Count == 0 && AllOnTheBoat != null)
            AllOnTheBoat.Execute();
    }
}
