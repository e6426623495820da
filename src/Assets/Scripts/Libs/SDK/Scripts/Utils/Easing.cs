/*
 * Easing functions that share the EaseFunction shape: each computes a factor k from _t and returns
 * _from + (_to - _from) * k. _t is not clamped. Most curves give k = 0 at _t = 0 and k = 1 at _t =
 * 1. Expo only comes close to both ends, and Back goes past them in between.
 */
using UnityEngine;

// easing curves: the value between _from and _to at _t (0..1)
public static class Easing
{
    public delegate float EaseFunction(float _from, float _to, float _t);

    public static float linear(float _from, float _to, float _t)
    {
        return _from + (_to - _from) * _t;
    }

    public static float easeInSine(float _from, float _to, float _t)
    {
        return _from + (_to - _from) * (1f - Mathf.Cos(_t * Mathf.PI * 0.5f));
    }

    public static float easeOutSine(float _from, float _to, float _t)
    {
        return _from + (_to - _from) * Mathf.Sin(_t * Mathf.PI * 0.5f);
    }

    public static float easeInOutSine(float _from, float _to, float _t)
    {
        return _from + (_to - _from) * 0.5f * (1f - Mathf.Cos(Mathf.PI * _t));
    }

    public static float easeInOutQuad(float _from, float _to, float _t)
    {
        // Two parabolas that meet at _t = 0.5, where both give 0.5; _t = 0.25 gives 2*0.0625 =
        // 0.125.
        float _k = _t < 0.5f ? 2f * _t * _t : 1f - 2f * (1f - _t) * (1f - _t);
        return _from + (_to - _from) * _k;
    }

    public static float easeInOutExpo(float _from, float _to, float _t)
    {
        // Exponential halves that meet at _t = 0.5, giving 1 - 0.5*2^0 = 0.5. The ends are
        // 0.5*2^-10 and 1 - 0.5*2^-10, not exactly 0 and 1.
        float _k = _t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * _t - 10f) : 1f - 0.5f * Mathf.Pow(2f, 10f - 20f * _t);
        return _from + (_to - _from) * _k;
    }

    public static float easeInOutCirc(float _from, float _to, float _t)
    {
        float _s = 2f * _t;
        // _s maps each half onto a quarter circle. This needs _t in 0..1, because outside it the
        // root's argument is negative.
        float _k = _t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - _s * _s)) : 0.5f * (1f + Mathf.Sqrt(1f - (_s - 2f) * (_s - 2f)));
        return _from + (_to - _from) * _k;
    }

    public static float easeInOutBack(float _from, float _to, float _t)
    {
        // The overshoot constant is scaled by 1.525 for the in-out form: k dips below 0 early
        // (about -0.04 at _t = 0.1) and passes 1 near the end.
        const float overshoot = 1.70158f * 1.525f;
        float _s = 2f * _t;
        float _k = _t < 0.5f
            ? 0.5f * _s * _s * ((overshoot + 1f) * _s - overshoot)
            : 0.5f * ((_s - 2f) * (_s - 2f) * ((overshoot + 1f) * (_s - 2f) + overshoot) + 2f);
        return _from + (_to - _from) * _k;
    }

    public static float easeOutBounce(float _from, float _to, float _t)
    {
        float _k;
        // Four parabolic arcs. Each branch after the first subtracts its arc centre from _t, so k
        // touches 1 at each boundary and dips to 0.75, 0.9375 and 0.984375 in between. For
        // example, _t = 0.5 gives 0.5 - 0.5455 = -0.0455, and 7.5625*0.00207 + 0.75 ≈ 0.766.
        if (_t < 1f / 2.75f)
            _k = 7.5625f * _t * _t;
        else if (_t < 2f / 2.75f)
            _k = 7.5625f * (_t -= 1.5f / 2.75f) * _t + 0.75f;
        else if (_t < 2.5f / 2.75f)
            _k = 7.5625f * (_t -= 2.25f / 2.75f) * _t + 0.9375f;
        else
            _k = 7.5625f * (_t -= 2.625f / 2.75f) * _t + 0.984375f;
        return _from + (_to - _from) * _k;
    }
}
