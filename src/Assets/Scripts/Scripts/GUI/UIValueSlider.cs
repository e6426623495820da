/*
 * Animated number display. Assigning Value sets a target and restarts a coroutine that, after an
 * optional delay, counts the shown figure toward the target in fixed 0.015 s steps, writing each
 * figure through SetValue. SetValue fills the slider and label from the figure and maxValue.
 * Subclasses override SetValue for other formats and AnimationFinish to react when the count ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using Mimenia.SDK;

public class UIValueSlider : MonoBehaviour
{
    [SerializeField]
    protected Text countText;
    [SerializeField]
    protected MainSlider slider;

    [SerializeField] private float timeout;
    [SerializeField] private float durationAddMultiplier;

    private const float UPDATE_DELTA_TIME = 0.015f;

    /// <summary>
    /// Target of the running animation. cCount is the figure currently shown; an interrupted
    /// animation leaves it mid-way, so the next one continues from there without a jump.
    /// </summary>
    protected int newval;
    protected int cCount;

    protected int maxValue;

    public bool showAsPercentage;

    protected virtual void AnimationFinish()
    {        
        StopAllCoroutines();
    }

    public virtual int Value {
        get {
            return cCount;
        }
        set {
            newval = value;
            StopAllCoroutines();
            StartCoroutine(UpdateAnimation());
        }
    }

    public void SetWithoutAnimation(int newCount, int maxValue)
    {
        this.maxValue = maxValue;
        cCount = newCount;
        SetValue(newCount);
    }

    /// <summary>
    /// Larger jumps get longer animations, capped at half a second before durationAddMultiplier is
    /// applied.
    /// </summary>
    private float AnimationDurationByCount(int countToUpdate)
    {
        if (countToUpdate < 1000)
            return 0.15f;
        if (countToUpdate < 10000)
            return 0.25f;
        return 0.5f;
    }

    IEnumerator UpdateAnimation()
    {
        float progress = 0;
        float startValue = cCount;
        float endValue = newval;

        float duration = AnimationDurationByCount(Mathf.Abs(cCount - newval)) * (1 + durationAddMultiplier);

        yield return new WaitForEndOfFrame();
        if(timeout > 0)yield return new WaitForSeconds(timeout);

        while (progress <= 1)
        {
            // Example: a jump of 500 with multiplier 0 gives 0.15 s, so progress rises 0.1 per
            // step over about 11 steps. Lerp clamps the overshoot on the last step, so the count
            // lands exactly on the target.
            progress += UPDATE_DELTA_TIME / duration;
            cCount = (int)Mathf.Lerp(startValue, endValue, progress);
            // Negative figures are shown as 0.
            cCount = cCount < 0 ? 0 : cCount;
            SetValue(cCount);
            yield return new WaitForSeconds(UPDATE_DELTA_TIME);
        }   
        
        AnimationFinish();
    }

    protected virtual void SetValue(int _value)
    {
        // With no positive maximum, the slider shows full and the label shows the bare value.
        if (maxValue > 0)
        {
            float normalized = (float)_value / maxValue;
            if (slider != null) slider.value = normalized;
            if (showAsPercentage) 
                countText.text = (normalized * 100f).ToString("F1") + "%";
            else
                countText.text = _value + "/" + maxValue;
        }
        else
        {
            if (slider != null) slider.value = 1;
            countText.text = _value.ToString();
        }
    }
}
