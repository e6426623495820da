/*
 * Tweens a single float linearly between from and to on the Tweener coroutine. Each frame value
 * moves by speed per second towards the target, is clamped at the target, and is passed to
 * onApplyValue. Forward and reverse keep separate speeds, which are copied into speed when play
 * starts.
 */
using System;
using UnityEngine;

public class FloatLinearTweener : Tweener
{
    public delegate void EventHandler(float value);

    public float value = 0f;
    public float from = 0f;
    public float to;
    public float speed;
    public float forwardSpeed;
    public float reverseSpeed;

    public EventHandler onApplyValue;

    /// <summary>
    /// Set only stores its settings: it neither applies the value nor starts a tween, and it
    /// replaces any previous onFinished listener.
    /// </summary>
    public void Set(float value = 0f, float from = 0f, float to = 1f, float forwardSpeed = 1f, float reverseSpeed = 1, EventHandler onApplyValue = null, Tweener.EventHandler onFinished = null)
    {
        this.value = value;
        this.from = from;
        this.to = to;
        this.forwardSpeed = forwardSpeed;
        this.reverseSpeed = reverseSpeed;
        this.onApplyValue = onApplyValue;

        this.onFinished = onFinished;
    }

    #region Common Functions

    public override void ResetToBeginning()
    {
        base.ResetToBeginning();

        value = from;

        ApplyValue();
    }

    public override void SetToFinished()
    {
        base.SetToFinished();

        value = to;
        ApplyValue();
    }

    public override void PlayForward()
    {
        // Speed is set before the base starts the routine; if a tween is already running, a change
        // of direction also changes its speed.
        speed = forwardSpeed;
        base.PlayForward();
    }

    public override void PlayReverse()
    {
        speed = reverseSpeed;
        base.PlayReverse();
    }

    #endregion


    #region Function To Tween

    protected override bool TweenForward()
    {
        return Tween(to);
    }

    protected override bool TweenReverse()
    {
        return Tween(from);
    }

    bool Tween(float target)
    {
        // Example: value 0.9, target 1, speed 1 and a 0.2 s frame give 1.1, which is clamped to 1,
        // so the step reports completion.
        if (value < target)
        {
            value += Time.deltaTime * speed;

            if (value > target)
            {
                value = target;
            }
        }
        else if (value > target)
        {
            value -= Time.deltaTime * speed;

            if (value < target)
            {
                value = target;
            }
        }

        ApplyValue();

        // The exact comparison holds because clamping assigns the target itself; with a speed of
        // zero, the target is never reached.
        return target == value;
    }

    #endregion

    public override void ApplyValue()
    {
        if (onApplyValue != null)
        {
            onApplyValue(value);
        }
    }
}
