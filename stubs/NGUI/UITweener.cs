// Stand-in for NGUI tweens: UITweener, the base that interpolates over the frame loop's time and calls onFinished when a run ends; EventDelegate.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Forward = 1 }
}

public class EventDelegate
{
    public delegate void Callback();

    public bool oneShot;
    readonly Callback callback;

    public EventDelegate(Callback call) { callback = call; }

    public void Execute() { if (callback != null) callback(); }
}

public abstract class UITweener : MonoBehaviour
{
    /// <summary>
    /// Only three curves exist; NGUI also has EaseIn, EaseOut and BounceOut.
    /// </summary>
    public enum Method { Linear, EaseInOut, BounceIn }

    public Method method = Method.Linear;
    public float duration = 1f;
    public float delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    bool forward = true, started;
    float factor, startTime;

    public AnimationOrTween.Direction direction { get { return forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse; } }
    public Transform cachedTransform { get { return transform; } }

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        var comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.started = false;
        comp.duration = duration;
        comp.factor = 0f;
        comp.forward = true;
        comp.enabled = true;
        return comp;
    }

    public void SetOnFinished(EventDelegate del) { onFinished = new List<EventDelegate> { del }; }
    public void SetOnFinished(EventDelegate.Callback del) { SetOnFinished(new EventDelegate(del)); }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    void Play(bool forward)
    {
        this.forward = forward;
        if (!enabled)
        {
            enabled = true;
            started = false;
        }
        Update();
    }

    public void ResetToBeginning()
    {
        started = false;
        factor = forward ? 0f : 1f;
        Sample(factor, false);
    }

    void Update()
    {
        var dt = started ? Time.deltaTime : 0f;
        if (!started)
        {
            started = true;
            startTime = Time.time + delay;
        }
        if (Time.time < startTime) return;
        // Each run plays once in scaled time; NGUI's Loop and PingPong styles and its
        // ignoreTimeScale option have no counterpart here.
        factor += duration > 0f ? dt / duration * (forward ? 1f : -1f) : (forward ? 1f : -1f);
        if (forward ? factor < 1f : factor > 0f)
        {
            Sample(factor, false);
            return;
        }
        factor = forward ? 1f : 0f;
        Sample(factor, true);
        enabled = false;
        if (onFinished == null) return;
        var list = onFinished;
        foreach (var d in list.ToArray())
        {
            if (d.oneShot) list.Remove(d);
            d.Execute();
        }
    }

    void Sample(float t, bool isFinished)
    {
        t = Mathf.Clamp01(t);
        if (method == Method.EaseInOut) t = t * t * (3f - 2f * t);
        else if (method == Method.BounceIn) t = Mathf.Abs(Mathf.Sin(t * Mathf.PI * 2.5f)) * t;
        OnUpdate(t, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}
