/*
 * Spawns the pooled effect named EffectName from the "particles" pool at target positions, plays
 * all its particle systems, and schedules the effect to return to the pool after four seconds.
 */
using UnityEngine;

public class TutorialActionPlayEffect : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Visual/PlayEffect";

    public bool OnAllTargets = false;
    public string EffectName = "Puff";

    protected override string Autoname()
    {
        return "PlayEffect: " + EffectName;
    }

    protected override void Begin()
    {
        if (!OnAllTargets)
        {
            // Without OnAllTargets, a single effect plays at the first scene target, or at the
            // first UI target when there are no scene targets; with no targets at all, nothing
            // plays.
            if (Owner.Targets.Count > 0 || Owner.UITargets.Count > 0)
            {
                Vector3 position = Owner.Targets.Count > 0 ? Owner.Targets[0].ViewObjectWorldPosition : Owner.UITargets[0].transform.position;
                PlayEffect(position);
            }
        }
        else
        {
            foreach (var target in Owner.Targets)
            {
                PlayEffect(target.ViewObjectWorldPosition);
            }

            foreach (var target in Owner.UITargets)
            {
                PlayEffect(target.transform.position);
            }
        }

        Complete();
    }

    private void PlayEffect(Vector3 _position)
    {
        SpawnPool pool = PoolManager.Pools["particles"];
        Transform tr = pool.Spawn(EffectName);
        tr.transform.position = _position;
        // Passing true includes inactive children, so disabled systems also play.
        ParticleSystem[] particles = tr.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var ps in particles)
        {
            ps.Play();
        }

        pool.Despawn(tr, 4.0f);
    }
}
