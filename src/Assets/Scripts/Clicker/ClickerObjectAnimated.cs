/*
 * Drives a clickable object through Animator states. An optional spawn clip plays on init. While
 * the object is enabled, a coroutine plays a random idle clip every few seconds. On collection a
 * random click clip plays when one exists, and the base collection follows after DestroyTimeout.
 * ExecuteInEditMode makes Awake and the enable hooks run outside play mode too.
 */
using System;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class ClickerObjectAnimated : ClickerObject
{
    [SerializeField, HideInInspector]
    private Animator mechanim;
    [Tooltip("Время ожидания между сменами анимаций простоя. Нахоидтся случайное значение в указанном промежутке.")]
    public FloatPair AnimationChangeTimer = new FloatPair(3.0f, 5.0f);
    [Tooltip("Время перед уничтожением сущности после клика на неё")]
    public float DestroyTimeout = 1.0f;
    public string SpawnAnims = string.Empty;
    public string[] IdleAnims = new string[] { "Idle" };
    public string[] ClickAnims = new string[] { "Click" };
    [SerializeField, HideInInspector]
    protected override void Awake()
    {
        base.Awake();
        if (mechanim == null)
        {
            mechanim = GetComponentInChildren<Animator>();
        }
    }
    protected override void OnInit()
    {
        base.OnInit();
        // An empty SpawnAnims skips the spawn clip and leaves the Animator in its default state.
        if (mechanim != null && SpawnAnims != string.Empty)
        {
            mechanim.Play(SpawnAnims);
        }
    }
    protected override void OnCollected()
    {
        IsClickable = false;
        // Stops the idle loop so it cannot replace the click clip.
        StopAllCoroutines();
        if (mechanim != null)
        {
            if (ClickAnims.Length > 0)
            {
                mechanim.Play(ClickAnims.GetRandom());
            }
            // Base collection is delayed by DestroyTimeout even when ClickAnims is empty, as long
            // as an Animator exists.
            this.CallTimeout(base.OnCollected, DestroyTimeout);
        }
        else
        {
            base.OnCollected();
        }
    }
    IEnumerator Animator()
    {
        yield return new WaitForEndOfFrame();
        while (true)
        {
            // Waits a random time between the pair's bounds, for example between 3 and 5 seconds
            // with the defaults.
            yield return new WaitForSeconds(UnityEngine.Random.Range(AnimationChangeTimer.Left, AnimationChangeTimer.Right));
            if (mechanim != null)
            {
                mechanim.Play(IdleAnims.GetRandom());
            }
        }
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        if (IdleAnims.Length > 0)
        {
            StartCoroutine(Animator());
        }
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
    }
    protected override void Reset()
    {
        base.Reset();
        mechanim = GetComponentInChildren<Animator>();
    }
}
