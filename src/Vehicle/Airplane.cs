/*
 * Drives the port airplane along its path and handles taps on it. Init stores the port entity and
 * starts the base movement only once the player's level reaches the port's level; TryCall repeats
 * that check later. PathBegin and PathDone switch the trail, the propeller spin, the wiggle and
 * the particle coroutine on and off as a set. The propeller spin comes from PropellerRoutine
 * scaled by a tweener value, and stopping it is left to the tweener's callback. Tapping while
 * available either lets the port handle the selection or opens its timer window.
 */
using Mimenia.SDK.GUI;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class Airplane : Vehicle, IEventSystemHandler, IEntityView, IClickable
{
    public static Airplane instance;

    [SerializeField] protected GameObject trail;
    public ParticleSystem particle;
    private EntityPortPlane entityPortPlane;
    public ClickerObject RewardPrefab;

    [Header("Propeller")]
    [SerializeField] private Transform[] propellers;
    [SerializeField] private ParticleSystem[] propellersParticles;
    public float propellerSpeed = 900f;
    private FloatLinearTweener propellerSpeedTweener;
    private bool propellerRoutineDone = true;
    private Coroutine particleRoutine;

    /// <summary>
    /// Started by PathBegin, which has just activated the particle; the first yield keeps it on for
    /// one frame. After that, each frame shows it only while 28 &lt; z &lt; 37 and y &lt; 2.5, and
    /// calls SetActive only when that state changes.
    /// </summary>
    private IEnumerator CheckParticleActive()
    {
        yield return null;
        bool en;
        while (true)
        {
            en = transform.position.z > 28f && transform.position.z < 37f && transform.position.y < 2.5f;
            if (particle.gameObject.activeSelf != en)
            {
                particle.gameObject.SetActive(en);
            }
            yield return null;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        pathEasing = EaseFunc;
    }

    /// <summary>
    /// Returns 75% of the sine-eased value and 25% of the raw linear progress, so the path is never
    /// fully eased. Example: eased 0.7 and _value 0.5 give 0.7 + 0.25 × (0.5 − 0.7) = 0.65. The
    /// curve eases in when going back and eases out otherwise.
    /// </summary>
    private float EaseFunc(float _start, float _end, float _value)
    {
        float value;
        if (IsGoingBack)
        {
            value = Easing.easeInSine(_start, _end, _value);
        }
        else
        {
            value = Easing.easeOutSine(_start, _end, _value);
        }
        value = Mathf.Lerp(value, _value, 0.25f);
        return value;
    }

    /// <summary>
    /// Does not call base.Start, so the base Start is reached only through Init or TryCall.
    /// OnDestroy removes the static subscription so a destroyed plane is not called on later loads.
    /// </summary>
    protected override void Start()
    {
        Mimenia.SDK.Player.OnLoaded += OnLoad;
    }

    private void OnDestroy()
    {
        Mimenia.SDK.Player.OnLoaded -= OnLoad;
    }

    /// <summary>
    /// Calls the base PathBegin directly, so tilt and the particle-window coroutine are not started
    /// here. Trail, propeller and wiggle are set by hand instead. Like the other snaps, it needs at
    /// least two path nodes.
    /// </summary>
    public void MoveToStartPosition()
    {
        this.StopCoroutine("StartPathRoutine");
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
        available = false;
        base.PathBegin();
        trail.SetActive(true);
        TogglePropeller(true);
        ToggleWiggle(false);
    }

    /// <summary>
    /// Sets available to true, but PathDone then recomputes it as !IsGoingBack.
    /// </summary>
    public void MoveToEndPosition()
    {
        this.StopCoroutine("StartPathRoutine");
        transform.position = path[path.nodes.Length - 1];
        transform.rotation = Quaternion.LookRotation(path[path.nodes.Length - 1] - path[path.nodes.Length - 2]);
        available = true;
        PathDone();
    }

    public void TryCall()
    {
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
        available = false;
        // Only the base Start is gated by level; the placement above always happens.
        if (Mimenia.SDK.Player.Current.level >= entityPortPlane.Level)
        {
            base.Start();
        }
    }

    public void Init(Mimenia.SDK.Entities.EntityBase _base, EntityData _data)
    {
        // A base entity that is not an EntityPortPlane leaves the field null and returns without
        // starting movement.
        entityPortPlane = _base as EntityPortPlane;
        if (entityPortPlane == null)
        {
            return;
        }
        if (Mimenia.SDK.Player.Current.level >= entityPortPlane.Level)
        {
            base.Start();
        }
    }

    protected void OnLoad(Mimenia.SDK.Player player, bool first)
    {
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
        available = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        propellerRoutineDone = true;
    }

    protected override void PathBegin()
    {
        base.PathBegin();
        ToggleTilt(true);
        trail.SetActive(true);
        TogglePropeller(true);
        ToggleWiggle(false);
        particle.gameObject.SetActive(true);
        if (particleRoutine != null)
        {
            this.StopCoroutine(particleRoutine);
        }
        particleRoutine = this.StartCoroutine(CheckParticleActive());
    }

    protected override void PathDone()
    {
        ToggleTilt(false);
        trail.SetActive(false);
        TogglePropeller(false);
        ToggleWiggle(true);
        if (particleRoutine != null)
        {
            this.StopCoroutine(particleRoutine);
            particleRoutine = null;
        }
        particle.gameObject.SetActive(false);
        // The outbound leg ends unavailable. Only the end of a leg with IsGoingBack false runs
        // OnReturn and re-enables the collider for taps.
        available = !IsGoingBack;
        if (available)
        {
            OnReturn();
            collider.enabled = true;
        }
    }

    public void OnTap()
    {
        if (!available || !Mimenia.SDK.Player.Active.IsCurrent())
        {
            return;
        }
        // When OnSelect returns false, the port's timer window opens instead.
        if (!entityPortPlane.OnSelect(Mimenia.SDK.Player.Current.IsCurrent()))
        {
            GUIManager.Instance.OpenWindow<UITouristsTimerWindow>(entityPortPlane);
        }
    }

    private void SetupTweener()
    {
        propellerSpeedTweener = gameObject.AddComponent<FloatLinearTweener>();
        // When the tweener invokes this callback with false, PropellerRoutine is stopped.
        // TogglePropeller(false) only plays the tween in reverse and leaves the stop to this
        // callback.
        propellerSpeedTweener.Set(0, 0, 1, 1, 1, null, (bool direction) =>
        {
            if (!direction)
            {
                this.StopCoroutine("PropellerRoutine");
            }
        });
    }

    private void TogglePropeller(bool active)
    {
        if (propellerSpeedTweener == null)
        {
            SetupTweener();
        }
        // Needs at least two entries in propellersParticles.
        propellersParticles[0].gameObject.SetActive(active);
        propellersParticles[1].gameObject.SetActive(active);
        if (active)
        {
            propellersParticles[0].Play();
            propellersParticles[1].Play();
            // Uses the name-based stop and start so that any earlier copy started by name is ended
            // before a new one runs.
            this.StopCoroutine("PropellerRoutine");
            this.StartCoroutine("PropellerRoutine");
            propellerSpeedTweener.PlayForward();
        }
        else
        {
            propellersParticles[0].Stop();
            propellersParticles[1].Stop();
            propellerSpeedTweener.PlayReverse();
            propellerRoutineDone = true;
        }
    }

    private IEnumerator PropellerRoutine()
    {
        propellerRoutineDone = false;
        // The array enumerator is reused and Reset after each pass. Each frame turns every
        // propeller about local z by deltaTime × Lerp(0, propellerSpeed, tween value). Example:
        // 0.02 s × 900 × 0.5 = 9 degrees.
        var en = propellers.GetEnumerator();
        while (true)
        {
            while (en.MoveNext())
            {
                (en.Current as Transform).Rotate(0f, 0f, Time.deltaTime * Mathf.Lerp(0, propellerSpeed, propellerSpeedTweener.value));
            }
            en.Reset();
            yield return null;
        }
    }

}
