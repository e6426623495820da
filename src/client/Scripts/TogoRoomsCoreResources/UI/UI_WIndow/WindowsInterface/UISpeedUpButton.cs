/*
 * Tracks the currently enabled speed-up button globally, raising show and hide callbacks, and
 * tells whether a job's entity is among the targets of the window holding that button.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;

public class UISpeedUpButton : MonoBehaviour
{
    public static Action OnShow;
    public static Action OnHide;
    public static Component Current { get; private set; }

    void OnEnable()
    {
        Current = this;
        if (OnShow != null)
            OnShow();
    }

    void OnDisable()
    {
        if (Current == this)
            Current = null;
        if (OnHide != null)
            OnHide();
    }

    public static bool GotTarget(ComponentJobQueueData _job)
    {
        // A missing job, an inactive button or a window without ITargetedWindow yields false.
        if (Current == null || _job == null || !Current.gameObject.activeInHierarchy)
            return false;
        var window = Current.GetComponentInParent<ITargetedWindow>();
        EntityBase[] targets = window != null ? window.GetTargets() : null;
        return targets != null && Array.IndexOf(targets, _job.Entity) >= 0;
    }
}
