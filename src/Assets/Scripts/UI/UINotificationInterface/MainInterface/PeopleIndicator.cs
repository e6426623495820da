/*
 * Tweens the indicator's colour over half a second, then asks the main interface to refresh its
 * population values.
 */
using UnityEngine;

public class PeopleIndicator : ResourceIndicator
{
    public void StartTween(Color color)
    {
        TweenColor tweenColor = TweenColor.Begin(gameObject, 0.5f, color);
        tweenColor.onFinished.Clear();
        tweenColor.onFinished.Add(new EventDelegate(() => {
            UIMainInterface.MainInterface.Population_OnValuesGlobalChanged();
        }));
    }
}
