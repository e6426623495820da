/*
 * A pooled particle effect that starts expiring when spawned and despawns once all its particles
 * have died, checked every half second. SetTarget makes it copy a transform's position each frame,
 * using either the target's rotation or a fixed inspector rotation. It despawns when the target is
 * gone or inactive. OnDespawned clears the particles and resets alive and target for reuse.
 */
using System.Collections;
using UnityEngine;

public class SpawnableShuriken : SpawnableProp
{
    public ParticleSystem particleSystem { get; protected set; }
    protected bool alive = false;

    protected Transform target = null;

    [SerializeField]
    protected bool constrainSpecificRotation = false;
    [SerializeField]
    protected Vector3 targetRotationEulers = Vector3.zero;
    protected Quaternion targetRotation;

    protected override void Awake()
    {
        base.Awake();

        // Uses the particle system on this object, or on the first child if there is none.
        particleSystem   = GetComponent<ParticleSystem>() ? GetComponent<ParticleSystem>() : transform.GetChild(0).GetComponent<ParticleSystem>();

        // The Euler angles are converted once, so later changes to targetRotationEulers have no
        // effect on this instance.
        targetRotation   = Quaternion.Euler(targetRotationEulers);
    }

    protected override void OnSpawned(SpawnPool spawnPool)
    {
        base.OnSpawned(spawnPool);

        alive = true;

        StartCoroutine(ExpireRoutine());
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();

        if (particleSystem)
            particleSystem.Clear(true);

        alive = false;
        target = null;
    }

    public void SetTarget(Transform target)
    {
        this.target = target;

        StartCoroutine(FollowTarget());
    }

    protected virtual IEnumerator FollowTarget()
    {
        // The loop also ends once alive is reset by OnDespawned.
        while (alive && target && target.gameObject.activeInHierarchy)
        {
            transform.position = target.position;
            transform.rotation = constrainSpecificRotation ? targetRotation : target.rotation;
            yield return null;
        }

        Despawn();

        yield break;
    }

    protected override IEnumerator DurationRoutine()
    {
        while (particleSystem.IsAlive(true))
        {
            yield return new WaitForSeconds(0.5f);
        }

        yield break;
    }
}
