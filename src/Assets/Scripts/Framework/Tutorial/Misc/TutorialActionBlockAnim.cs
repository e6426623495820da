/*
 * Turns on or off the first Animator found on each entity view and each UI target, according to
 * IsEnabled, then completes at once. Targets without an Animator only produce a warning.
 */
using System;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionBlockAnim : TutorialAction
{
    public const string Name = "Visual/AllowAnim";

    public bool IsEnabled = true;

    protected override string Autoname()
    {
        return "AllowAnim: " + IsEnabled;
    }

    protected override void Begin()
    {
        foreach (var obj in Owner.Targets)
        {
            PlayOn(obj.ViewGameObject);
        }
        foreach (var obj in Owner.UITargets)
        {
            PlayOn(obj);
        }

        Complete();
    }

    private void PlayOn(GameObject _target)
    {
        if (_target == null) return;

        // Only the first Animator in the object or its children is toggled.
        var animator = _target.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.enabled = IsEnabled;
            return;
        }

        Debug.LogWarning("Object " + _target.name + " does not have MechAnim/Spine animator components!");
    }
}
