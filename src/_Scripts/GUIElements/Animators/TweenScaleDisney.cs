/*
 * Loops a scale animation on a GameObject. Begin adds or reuses the component and restarts it,
 * Update walks from baseScale through the keys once per duration, and Stop disables it and
 * restores baseScale.
 */
using UnityEngine;

public class TweenScaleDisney : MonoBehaviour
{
    float duration;
    Vector3 baseScale;
    Vector3[] keys;
    float time;

    void Update()
    {
        time = (time + Time.deltaTime) % duration;
        // Example: duration 1, 4 keys, time 0.6 gives position 2.4, so index 2 lerps keys[1] to
        // keys[2] at 0.4; segment 0 starts from baseScale.
        float position = time / duration * keys.Length;
        int index = (int)position;
        Vector3 from = index == 0 ? baseScale : keys[index - 1];
        transform.localScale = Vector3.Lerp(from, keys[index], position - index);
    }

    public static TweenScaleDisney Begin(GameObject go, float duration, Vector3 baseScale, Vector3[] keys)
    {
        TweenScaleDisney tween = go.GetComponent<TweenScaleDisney>();
        if (tween == null)
            tween = go.AddComponent<TweenScaleDisney>();
        tween.duration = Mathf.Max(duration, 0.01f);
        tween.baseScale = baseScale;
        tween.keys = keys.Length > 0 ? keys : new[] { baseScale };
        tween.time = 0f;
        tween.enabled = true;
        return tween;
    }

    public static void Stop(GameObject go)
    {
        TweenScaleDisney tween = go.GetComponent<TweenScaleDisney>();
        if (tween == null || !tween.enabled)
            return;
        tween.enabled = false;
        go.transform.localScale = tween.baseScale;
    }
}
