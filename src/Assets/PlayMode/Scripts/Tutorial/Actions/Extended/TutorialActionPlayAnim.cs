/*
 * Drives the Animator found in the children of each scene and UI target, using AnimationName
 * hashed once per target. UsageMode decides whether that hash plays a state, fires a trigger, or
 * sets a bool to IsEnabled. Targets without an Animator only log a warning, null objects are
 * skipped, and the action completes after every target has been handled.
 */
using UnityEngine;

public class TutorialActionPlayAnim : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Visual/PlayAnim";

    public string AnimationName = "idle";

    public Mode UsageMode;

    /// <summary>
    /// Read only when UsageMode is Bool.
    /// </summary>
    [ConditionVisible("UsageMode", "Bool")]
    public bool IsEnabled = true;

    protected override string Autoname()
    {
        return "PlayAnim: " + AnimationName;
    }

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            PlayOn(target.ViewGameObject);
        }

        foreach (var target in Owner.UITargets)
        {
            PlayOn(target);
        }

        Complete();
    }

    private void PlayOn(GameObject _target)
    {
        if (_target == null)
            return;

        var anim = _target.GetComponentInChildren<Animator>();
        if (anim != null)
        {
            int animHash = Animator.StringToHash(AnimationName);
            switch (UsageMode)
            {
                case Mode.Animation:
                    // Only layer 0 is checked, so a state that exists only on another layer is
                    // reported as missing and is not played.
                    if(anim.HasState(0, animHash))
                        anim.Play(animHash);
                    else
                        Debug.LogWarning("Object " + _target.name + " does not have animaion with name " + AnimationName);
                    break;
                case Mode.Trigger:
                    anim.SetTrigger(animHash);
                    break;
                case Mode.Bool:
                    anim.SetBool(animHash, IsEnabled);
                    break;
            }

            return;
        }

        Debug.LogWarning("Object " + _target.name + " does not have MechAnim/Spine animator components!");
    }


    public enum Mode
    {
        Animation,
        Trigger,
        Bool,
    }
}
