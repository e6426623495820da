/*
 * Moves the boat along its path with tilt and a wake particle. On each player load it is parked at
 * the last node, facing along the final segment, and marked available. Ending anywhere else with a
 * positive cooldown delays the base PathDone.
 */
using System.Collections;
using UnityEngine;

public class Boat : Vehicle
{
    public static Boat instance;
    private ParticleSystem particleSystem;
    [SerializeField] private float cooldown;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        particleSystem = GetComponentInChildren<ParticleSystem>();
    }

    protected override void Start()
    {
        Mimenia.SDK.Player.OnLoaded += OnLoad;
    }

    protected void OnLoad(Mimenia.SDK.Player player, bool first)
    {
        // Unity's null check catches a destroyed boat, which then drops its static subscription
        // because it has no OnDestroy.
        if (this == null)
        {
            Mimenia.SDK.Player.OnLoaded -= OnLoad;
            return;
        }
        this.StopCoroutine("StartPathRoutine");
        transform.position = path[path.nodes.Length - 1];
        transform.rotation = Quaternion.LookRotation(path[path.nodes.Length - 1] - path[path.nodes.Length - 2]);
        available = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ToggleWiggle(true);
    }

    protected override void PathBegin()
    {
        base.PathBegin();
        ToggleTilt(true);
        particleSystem.Play();
    }

    protected override void PathDone()
    {
        ToggleTilt(false);
        particleSystem.Stop();
        // Despite its name, this is true when the boat sits at the last node.
        bool sameAsStart = path.nodes[path.nodes.Length - 1].transform.position == transform.position;
        if (!sameAsStart && cooldown > 0f)
        {
            this.StopCoroutine("PathDoneRoutine");
            this.StartCoroutine("PathDoneRoutine");
        }
        else
        {
            base.PathDone();
        }
    }

    private IEnumerator PathDoneRoutine()
    {
        // Counts down in whole seconds, so the delay is the cooldown rounded up. Example: 2.5 goes
        // to 1.5, 0.5 and −0.5, which waits 3 seconds. Zero or negative waits none.
        float remaining = cooldown;
        while (remaining > 0f)
        {
            yield return new WaitForSeconds(1f);
            remaining -= 1f;
        }
        base.PathDone();
    }

    private void OnTap()
    {
        
    }

}
