/*
 * Animates a resource counter display. SetTargetValue takes the number currently shown as the
 * start and sets how many steps remain, jumping straight to the target when there are none. Each
 * ValueTweenProgress call then advances one step, updating the text and any UIItemCountSlider on
 * the same object. The pulse helpers tween the target's scale, and FinalPulseAnimation repeats the
 * final pulse every 0.3 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ResourceIndicator : MonoBehaviour
{
    public Transform target;
    [SerializeField]
    protected Text valueText;

    int value;
    int targetValue;
    int steps;

    public void AnimationStart()
    {
        SetAnimatorState(true);
    }

    public void AnimationEnd()
    {
        SetAnimatorState(false);
    }

    void SetAnimatorState(bool _active)
    {
        var animator = GetComponent<Animator>();
        if (animator != null)
            animator.SetBool("Active", _active);
    }

    public void Pulse()
    {
        TweenScaleMulti.Begin(target.gameObject, 0.2f, Vector3.one, Vector3.one * 1.1f, Vector3.one);
    }

    public void FinalPulse()
    {
        TweenScaleMulti.Begin(target.gameObject, 0.3f, Vector3.one, Vector3.one * 1.3f, Vector3.one * 0.9f, Vector3.one);
    }

    public void FinalPulseAnimation(int _count = 1)
    {
        StartCoroutine(FinalPulseRoutine(_count));
    }

    IEnumerator FinalPulseRoutine(int _count)
    {
        for (int i = 0; i < _count; i++)
        {
            FinalPulse();
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void SetTargetValue(int _value, int _delay)
    {
        if (valueText != null)
            int.TryParse(valueText.text, out value);
        targetValue = _value;
        steps = _delay;
        if (steps <= 0)
            ShowValue(targetValue);
    }

    public void ValueTweenProgress()
    {
        if (steps <= 0)
            return;
        // Each step covers an even share of the remaining gap using integer division. For example,
        // going from 0 to 10 over 3 steps shows 3, then 6, then 10.
        ShowValue(value + (targetValue - value) / steps);
        steps--;
    }

    void ShowValue(int _value)
    {
        value = _value;
        if (valueText != null)
            valueText.text = value.ToString();
        var slider = GetComponent<Mimenia.SDK.GUI.UIItemCountSlider>();
        if (slider != null)
            slider.Value = value;
    }
}
