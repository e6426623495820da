// Stand-in for PoolManager (Path-o-logical Games, the game's global copy): named pools that really reuse spawned instances.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames { internal static class __Namespace { } }

public static class PoolManager
{
    public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public class SpawnPoolsDict : Dictionary<string, SpawnPool>
{
    public SpawnPool Create(string poolName) { return new GameObject(poolName).AddComponent<SpawnPool>(); }
}

public class SpawnPool : MonoBehaviour
{
    public string poolName = "";
    public bool dontReparent;
    public List<PrefabPool> perPrefabPoolOptions = new List<PrefabPool>();
    public readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();
    public readonly Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();

    void Awake()
    {
        if (string.IsNullOrEmpty(poolName)) poolName = name;
        PoolManager.Pools[poolName] = this;
        foreach (var p in perPrefabPoolOptions) CreatePrefabPool(p);
    }

    void OnDestroy()
    {
        SpawnPool p;
        if (PoolManager.Pools.TryGetValue(poolName, out p) && ReferenceEquals(p, this)) PoolManager.Pools.Remove(poolName);
    }

    public PrefabPool GetPrefabPool(GameObject prefab)
    {
        foreach (var p in prefabPools.Values) if (p.prefab.gameObject == prefab) return p;
        return null;
    }

    public void CreatePrefabPool(PrefabPool pool)
    {
        pool.spawnPool = this;
        prefabs[pool.prefab.name] = pool.prefab;
        prefabPools[pool.prefab.name] = pool;
        for (var i = pool.preloadAmount; i > 0; i--)
        {
            var t = Instantiate(pool.prefab, transform, true);
            t.gameObject.SetActive(false);
            pool.despawned.Add(t);
        }
    }

    public Transform Spawn(string prefabName) { return Spawn(prefabs[prefabName]); }
    public Transform Spawn(Transform prefab) { return Spawn(prefab, prefab.position, prefab.rotation); }
    public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
    {
        PrefabPool pool;
        if (!prefabPools.TryGetValue(prefab.name, out pool)) CreatePrefabPool(pool = new PrefabPool(prefab));
        return pool.SpawnInstance(pos, rot);
    }

    PrefabPool Owner(Transform instance)
    {
        foreach (var p in prefabPools.Values) if (p.spawned.Contains(instance)) return p;
        return null;
    }

    public bool IsSpawned(Transform instance) { return Owner(instance) != null; }

    public void Despawn(Transform instance) { Despawn(instance, dontReparent ? instance.parent : transform); }
    public void Despawn(Transform instance, float seconds) { StartCoroutine(DespawnLater(instance, seconds)); }
    public void Despawn(Transform instance, Transform parent)
    {
        var pool = Owner(instance);
        if (pool == null)
        {
            Debug.LogWarning(poolName + ": " + (instance ? instance.name : "null") + " was not spawned by this pool.");
            return;
        }
        pool.spawned.Remove(instance);
        instance.gameObject.BroadcastMessage("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
        instance.gameObject.SetActive(false);
        instance.SetParent(parent);
        pool.despawned.Add(instance);
    }

    IEnumerator DespawnLater(Transform instance, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        if (IsSpawned(instance)) Despawn(instance);
    }
}

public class PrefabPool
{
    public Transform prefab;
    public int preloadAmount = 1;
    internal SpawnPool spawnPool;
    internal readonly List<Transform> spawned = new List<Transform>();
    internal readonly List<Transform> despawned = new List<Transform>();

    public PrefabPool(Transform prefab) { this.prefab = prefab; }

    /// <summary>
    /// No instance limit applies: when nothing is despawned a new copy is instantiated, whereas
    /// PoolManager's PrefabPool can cap instances through limitInstances.
    /// </summary>
    public Transform SpawnInstance(Vector3 pos, Quaternion rot)
    {
        despawned.RemoveAll(t => !t);
        Transform inst;
        if (despawned.Count > 0)
        {
            inst = despawned[despawned.Count - 1];
            despawned.RemoveAt(despawned.Count - 1);
        }
        else inst = Object.Instantiate(prefab);
        if (!spawnPool.dontReparent) inst.SetParent(spawnPool.transform);
        inst.position = pos;
        inst.rotation = rot;
        inst.gameObject.SetActive(true);
        spawned.Add(inst);
        inst.gameObject.BroadcastMessage("OnSpawned", spawnPool, SendMessageOptions.DontRequireReceiver);
        return inst;
    }
}
