/*
 * Bar that shows a 0..1 value by resizing a RectTransform's sizeDelta, either at once or animated
 * through SetAnimated. It needs the image's full size, taken on first use. If layout has not yet
 * given the image a size, Init tries again on the next frame and then applies the latest value.
 */
using Mimenia.SDK;
using System.Collections;
using UnityEngine;

public class MainSlider : MonoBehaviour
{
    [SerializeField, HideInInspector]
    bool isInitialized;
    [SerializeField, HideInInspector]
    float width;
    [SerializeField, HideInInspector]
    float height;
    [SerializeField, HideInInspector]
    bool isStretchedX;
    [SerializeField, HideInInspector]
    bool isStretchedY;

    public RectTransform Image;

    float fillAmount;

    Coroutine initTimeoutRoutine;

    void Init()
    {
        width = Image.rect.width;
        height = Image.rect.height;

        // On a stretched axis, sizeDelta is an offset from the anchors, so a full bar is 0 and an
        // empty bar is -width.
        isStretchedX = (Image.anchorMin.x != Image.anchorMax.x);
        isStretchedY = (Image.anchorMin.y != Image.anchorMax.y);

        if (width > 0 && height > 0)
        {
            isInitialized = true;
            value = fillAmount;
        }
        else if (initTimeoutRoutine == null && isActiveAndEnabled)
            initTimeoutRoutine = StartCoroutine(InitTimeout());
    }

    private void OnDisable()
    {
        this.StopCoroutine(ref initTimeoutRoutine);
    }

    IEnumerator InitTimeout()
    {
        yield return null;
        initTimeoutRoutine = null;
        Init();
    }

    public float value
    {
        set
        {
            fillAmount = Mathf.Clamp01(value);

            if (!isInitialized)
                Init();

            // Example: width 200 and fill 0.25 give sizeDelta.x 50 when the anchors meet, or -150
            // when the axis is stretched.
            Image.sizeDelta = new Vector2(isStretchedX ? width * (fillAmount - 1f) : width * fillAmount, isStretchedY ? 0 : height);
        }
    }

    Coroutine routine;
    public void SetAnimated(float _value, float _time, Easing.EaseFunction _easeFunction = null)
    {
        if (routine != null)
            StopCoroutine(routine);

        routine = this.StartCoroutineSafe(AnimEnum(_value, _time, _easeFunction ?? Easing.linear));

        // If StartCoroutineSafe returned no coroutine, the bar jumps straight to the target value.
        if (routine == null)
            value = _value;
    }

    IEnumerator AnimEnum(float _value, float _time, Easing.EaseFunction _easeFunction)
    {
        float t = 0;
        // A _time of 0 makes step infinite, so the loop runs one frame and then the final value is
        // set.
        float step = 1f / _time;
        float startValue = fillAmount;

        while (t < 1)
        {
            value = _easeFunction(startValue, _value, t);

            t += Time.deltaTime * step;
            yield return null;
        }

        value = _value;
        routine = null;
    }
}
