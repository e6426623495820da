/*
 * Emits a burst of particles and pulls them each frame toward a target Transform or a fixed point,
 * then returns the object through Despawn. Set configures the system and starts EmissionRoutine,
 * which emits one particle at a time with curve-controlled delays. When there is a target, Set
 * also starts AttractionRoutine. The two coroutines share emissionRoutineDone and intentionAmount.
 * The attraction loop uses them to tell how many particles have vanished since the last frame,
 * raising onParticleHit once for each and onLastParticleHit once at the end.
 */
using UnityEngine;
using System.Collections;

public class AttractedParticles : SpawnableProp
{
    public delegate void EventHandler();
    
    [SerializeField] private AnimationCurve emissionDelayCurve;
    [SerializeField] private AnimationCurve attractionPowerCurve;
    [SerializeField] private AnimationCurve amountToParticleCount;

    public float StartSizeDefault { get; private set; }
    public ParticleSystem ParticleSystem { get; private set; }
    
    private EventHandler onParticleHit;
    private EventHandler onLastParticleHit;
    private EventHandler onParticleSpawn;
    
    private Transform target;
    private Vector3 targetPosition;
    /// <summary>
    /// Follows the Transform when there is one, otherwise the stored point.
    /// </summary>
    private Vector3 position { get { return target != null ? target.position : targetPosition; } }

    private bool emissionRoutineDone = false;
    /// <summary>
    /// Running count of particles emitted but not yet reported as hits.
    /// </summary>
    private int intentionAmount = 0;
    
    

    protected override void Awake()
    {
        base.Awake();
        ParticleSystem = GetComponent<ParticleSystem>();
        // The base size is kept so that every Set scales from it rather than from an earlier
        // scaled size.
        StartSizeDefault = ParticleSystem.startSize;
    }

    /// <summary>
    /// Setups the system.
    /// </summary>
    /// <returns>The amount of spawned particles</returns>
    public int Set(Transform target = null, Vector3 targetPosition = new Vector3(), int amount = 10, EventHandler onParticleHit = null, EventHandler onLastParticleHit = null, EventHandler onParticleSpawn = null,
        float sizeMult = 1, float _particleMultiplier = 1, bool isExp = false)
    {
        this.target = target;
        this.targetPosition = targetPosition;
        this.onParticleHit = onParticleHit;
        this.onLastParticleHit = onLastParticleHit;
        this.onParticleSpawn = onParticleSpawn;
        
        ParticleSystem.startSize = StartSizeDefault * sizeMult;
        // The lifetime is picked from the requested amount: 0 or 1 particles live 0.8 s for
        // experience and 2.5 s otherwise, and larger bursts live 1 s.
        ParticleSystem.startLifetime = amount < 2 ? (isExp ? 0.8f : 2.5f) : 1;
        // A zero vector counts as "no fixed point", and the particles then fall under gravity.
        if (targetPosition == new Vector3())
        {
            ParticleSystem.gravityModifier = 1;
        }

        ParticleSystem.Clear();
        
        int adjAmount = amount;
        // Amounts above 10 are clamped to 2000 and mapped through the curve. For example, 1000
        // gives 0.5; if the curve returns 40 there and the multiplier is 2, 80 particles are
        // emitted. The result is never below 1.
        if (amount > 10)
        {
            if (amount > 2000)
            {
                amount = 2000;
            }
            float lerp = Mathf.InverseLerp(0, 2000, amount);
            adjAmount = Mathf.Max(1, Mathf.CeilToInt(amountToParticleCount.Evaluate(lerp) * _particleMultiplier));
        }
        StartCoroutine(EmissionRoutine(adjAmount));

        // Without a target or a non-zero point the particles are only emitted and never attracted.
        // In that case nothing in this class calls Despawn.
        if (target != null || targetPosition != new Vector3())
        {
            StartCoroutine(AttractionRoutine());
        }

        return adjAmount;
    }

    private IEnumerator EmissionRoutine(int amount)
    {
        emissionRoutineDone = false;
        intentionAmount = 0;
        
        // Waits one frame so that Set can finish and the attraction routine can start before the
        // first particle appears.
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < amount; i++)
        {
            ParticleSystem.Emit(1);
            if (onParticleSpawn != null)
            {
                onParticleSpawn();
            }
            intentionAmount++;
            
            // The curve scales the gap between emissions from 0 to 0.05 s. Gaps of 0.002 s or less
            // are skipped, so several particles can come out in the same frame.
            float delay = Mathf.Lerp(0, 0.05f, emissionDelayCurve.Evaluate((float) i / amount));
            if (delay > 0.002f)
            {
                yield return new WaitForSeconds(delay);
            }
        }

        emissionRoutineDone = true;
    }

    private IEnumerator AttractionRoutine()
    {
        // Only a point with no Transform is fixed. For a Transform, its screen position is taken
        // once here and reused every frame.
        bool fixedPos = target == null && targetPosition != new Vector3();
        Vector3 posScreen = Vector3.zero;
        if (!fixedPos)
        {
            posScreen = DropContainer.GetScreenPoint(target);
        }
        // Keeps running while particles are alive or emission is still going.
        while (ParticleSystem.IsAlive() || !emissionRoutineDone)
        {
            // Stops attracting as soon as the target is hidden, and goes straight to the final
            // callbacks.
            if (target != null && !target.gameObject.activeInHierarchy)
            {
                break;
            }
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ParticleSystem.particleCount + 1];
            int particlesAmount = ParticleSystem.GetParticles(particles);
            if (emissionRoutineDone)
            {
                bool cont = false;
                for (int i = 0; i < particles.Length; i++)
                {
                    if (particles[i].remainingLifetime > 0)
                    {
                        cont = true;
                        break;
                    }
                }
                if (!cont)
                {
                    break;
                }
            }
            Vector3 pos;
            if (!fixedPos)
            {
                // Casts a ray from the active camera through the stored screen point and aims 100
                // units along it, in the system's local space.
                var ray = GameCamera.CameraActive.ScreenPointToRay(posScreen);
                pos = transform.InverseTransformPoint(ray.GetPoint(100));
            }
            else
            {
                pos = transform.InverseTransformPoint(targetPosition);
            }
            for (int i = 0; i < particlesAmount; i++)
            {
                // Progress runs from about 0.1 at birth to about 1.1 at death, so the pull grows
                // as a particle ages.
                float progress = 1.1f - particles[i].remainingLifetime / particles[i].startLifetime;
                particles[i].position = Vector3.Lerp(particles[i].position, pos, attractionPowerCurve.Evaluate(progress));
            }
            if (onParticleHit != null)
            {
                // Particles that were emitted but are gone now are counted as hits. For example,
                // 12 emitted with 9 alive gives 3 calls, and the count resets to 9.
                int hits = intentionAmount - particlesAmount;
                intentionAmount = particlesAmount;
                for (int i = 0; i < hits; i++)
                {
                    onParticleHit();
                }
            }
            ParticleSystem.SetParticles(particles, particlesAmount);
            yield return new WaitForEndOfFrame();
        }
        if (onParticleHit != null)
        {
            // Reports one fewer than the remaining gap, then onLastParticleHit is raised once
            // below.
            int hits = intentionAmount - ParticleSystem.GetParticles(new ParticleSystem.Particle[ParticleSystem.particleCount + 1]) - 1;
            for (int i = 0; i < hits; i++)
            {
                onParticleHit();
            }
        }
        if (onLastParticleHit != null)
        {
            onLastParticleHit();
        }
        // Waits for the system and its children to finish before the object goes back through
        // Despawn.
        while (ParticleSystem.IsAlive(true))
        {
            yield return null;
        }
        Despawn();
    }
}
