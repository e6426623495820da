/*
 * Countdown bar: the fill grows as the remaining seconds fall (max 60 with 15 left gives 0.75),
 * and the label shows the seconds through SecToTime.
 */
using UnityEngine;
using Mimenia.SDK.Tools;

public class UITimeSlider : UIValueSlider
{
    protected override void SetValue(int _value)
    {
        float normalized = Mathf.Clamp01((float)(maxValue - _value) / maxValue);
        slider.value = normalized;
        countText.text = _value.SecToTime();
    }
}
