/*
 * Base for pooled objects. OnSpawned stores the pool that spawned the object. Despawn runs the
 * one-shot onDespawn callback, clears it, and returns the object to that pool. ExpireRoutine waits
 * for the overridable DurationRoutine, one frame by default, before despawning.
 */
using UnityEngine;
using System.Collections;
using TouchScript.Gestures;

public class SpawnableProp : MonoBehaviour
{
    public delegate void EventHandler();

    protected SpawnPool pool;

    protected Transform transform;
    protected GameObject gameObject;
    public EventHandler onDespawn = null;

    protected virtual void Awake()
    {
        transform = base.transform;
        gameObject = base.gameObject;
    }

    protected virtual void OnSpawned(SpawnPool pool)
    {
        this.pool = pool;
    }

    protected virtual void OnDespawned()
    {
    }

    public virtual void Despawn()
    {
        if (onDespawn != null)
        {
            onDespawn();
            // The callback is cleared so a reused pool instance does not fire a previous owner's
            // handler.
            onDespawn = null;
        }

        pool.Despawn(transform, pool.transform);
    }

    protected virtual IEnumerator ExpireRoutine()
    {
        yield return StartCoroutine(DurationRoutine());

        Despawn();
    }

    protected virtual IEnumerator DurationRoutine()
    {
        yield return null;
    }
}
