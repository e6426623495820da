/*
 * Shared behaviour for tappable world objects. The box collider follows IsClickable. Init runs a
 * spawn scale tween and only re-enables clicks when that tween finishes. Collection runs a squash
 * tween ending at zero scale and plays a particle puff at 0.5 s. It then removes the object after
 * one second: a pooled instance goes back to the "clickers" pool, any other object is destroyed.
 */
using UnityEngine;

public class ClickerObjectBase : MonoBehaviour
{
    [SerializeField]
    protected BoxCollider cldr;
    protected Vector3 initialScale = Vector3.one;
    private bool isClickable = true;
    public bool IsClickable
    {
        get { return isClickable; }
        set
        {
            // Disabling the collider stops a non-clickable object from being hit by clicks.
            isClickable = value;
            if (cldr != null)
            {
                cldr.enabled = value;
            }
        }
    }
    protected virtual void Awake()
    {
        gameObject.layer = LayersManager.clickerLayer;
        // Captured once in Awake and used as the starting scale of the spawn tween in OnInit.
        initialScale = transform.localScale;
        if (cldr != null)
        {
            cldr.enabled = isClickable;
        }
    }
    public virtual void Init()
    {
        OnInit();
    }
    protected virtual void OnInit()
    {
        IsClickable = false;
        TweenScaleMulti tween = TweenScaleMulti.Begin(gameObject, 0.3f, initialScale, Vector3.zero, Vector3.one * 1.1f, Vector3.one);
        tween.onFinished.Add(new EventDelegate(() => IsClickable = true));
    }
    protected virtual void OnCollected()
    {
        IsClickable = false;
        // Objects mirrored by a negative X scale keep their facing through every squash keyframe.
        float side = transform.localScale.x > 0 ? 1.0f : -1.0f;
        TweenScaleMulti.Begin(gameObject, 0.5f, transform.localScale, new Vector3(side, 1.0f, 1.0f), new Vector3(side * 1.2f, 0.9f, 1.2f), new Vector3(side * 1.15f, 0.95f, 1.15f), new Vector3(side * 1.1f, 1.1f, 1.1f), new Vector3(side, 1.0f, 1.0f), Vector3.zero);
        this.CallTimeout(this.PlayPuff, 0.5f);

        SpawnPool clickers = PoolManager.Pools["clickers"];
        if (clickers.IsSpawned(transform))
        {
            clickers.Despawn(transform, 1.0f);
        }
        else
        {
            Destroy(gameObject, 1.0f);
        }
    }
    protected void PlayPuff()
    {
        PlayPuff(transform.position);
    }
    public static Transform PlayPuff(Vector3 _position, string _effectName = "Puff")
    {
        SpawnPool pool = PoolManager.Pools["particles"];
        Transform particles = pool.Spawn(_effectName);
        particles.transform.position = _position;
        foreach (ParticleSystem ps in particles.GetComponentsInChildren<ParticleSystem>(true))
        {
            ps.Play();
        }
        // The spawned effect returns to the particles pool after four seconds, whatever its own
        // duration.
        pool.Despawn(particles, 4.0f);
        return particles;
    }
    protected virtual void Reset()
    {
        cldr = GetComponentInChildren<BoxCollider>();
        if (cldr == null) cldr = gameObject.AddComponent<BoxCollider>();
        cldr.isTrigger = true;
    }
}
