/*
 * Drives the car's Animator directly. Move and idle clips are played by name for the current
 * vertical direction, and playback speed follows the distance to the target.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UnitAppearance2DCarMechanim : UnitAppearance2DCar
{
    public override void TriggerState(int _animNameHash)
    {
        Animator.speed = 1;
        base.TriggerState(_animNameHash);
    }
    public override void TriggerState(string _stateName)
    {
        Animator.speed = 1;
        base.TriggerState(_stateName);
    }
    public override void OnMove(Vector3 position, float speed = 1f)
    {
        if (!IsAnimatorReady)
        {
            return;
        }
        var path = position - trans.position;
        // Unit passes speed 1, so playback slows only within 1/60 unit of the target, e.g. 0.6 at
        // 0.01 units.
        Animator.speed = Mathf.Min(1f, 60f * path.magnitude / (speed > 0 ? speed : 3f));
        TurnToward(position);
        Animator.Play(IsDown ? AnimFwdMove.Hash : AnimBackMove.Hash);
    }
    public override void OnStop()
    {
        if (!IsAnimatorReady)
        {
            return;
        }
        Animator.speed = 1;
        Animator.Play(IsDown ? AnimFwdIdle.Hash : AnimBackIdle.Hash);
    }
}
