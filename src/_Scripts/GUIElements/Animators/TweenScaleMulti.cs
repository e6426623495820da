/*
 * Scales through stages driven by UITweener's factor; Begin puts baseScale first, so the tween
 * starts there.
 */
using UnityEngine;

public class TweenScaleMulti : UITweener
{
    public Vector3[] Stages = new Vector3[0];

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (Stages.Length == 0)
            return;
        float position = Mathf.Clamp01(factor) * (Stages.Length - 1);
        // The cap at Length-2 lets factor 1 land on the last stage: 3 stages, factor 1 gives
        // position 2, index 1, lerp 1.
        int index = Mathf.Min((int)position, Mathf.Max(Stages.Length - 2, 0));
        cachedTransform.localScale = Stages.Length == 1 ? Stages[0] : Vector3.Lerp(Stages[index], Stages[index + 1], position - index);
    }

    public static TweenScaleMulti Begin(GameObject go, float duration, Vector3 baseScale, params Vector3[] keys)
    {
        TweenScaleMulti tween = Begin<TweenScaleMulti>(go, duration);
        tween.Stages = new Vector3[keys.Length + 1];
        tween.Stages[0] = baseScale;
        keys.CopyTo(tween.Stages, 1);
        return tween;
    }
}
