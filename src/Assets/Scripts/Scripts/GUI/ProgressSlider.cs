/*
 * Drives a fill bar by scaling a RectTransform along x with a value clamped to 0..1. A coroutine
 * moves that value toward current/capacity in small timed steps instead of jumping to it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class ProgressSlider : MonoBehaviour
    {

        public RectTransform fillRect;
        private float width = 0;

        public float maxWidth = 100f;

        public float value
        {
            get => width;
            set
            {
                // Clamping to 0..1 keeps the stepping loops below from pushing the fill scale
                // negative or past full.
                width = value <= 0 ? 0 : value>1 ? 1 : value;
                fillRect.localScale = new Vector3(width, fillRect.transform.localScale.y, fillRect.transform.localScale.z);
            }
        }

        public IEnumerator CalcCorotuineProgress(float current, float capacity)
        {
            float max = Mathf.Clamp(current / capacity, 0, 1);
            // The step shrinks as capacity grows: capacity 5 gives 0.02 per 0.01 s tick, so a full
            // bar takes about 50 ticks. The last step may overshoot max and is limited only by the
            // 0..1 clamp.
            float step = 1f / (10 * capacity);
            if (value > max)
            {
                while (value > max)
                {
                    value -= step;
                    yield return new WaitForSeconds(0.01f);
                }
                yield return null;
            }
            else
            {
                while (value < max)
                {
                    value += step;
                    yield return new WaitForSeconds(0.01f);
                }
                yield return null;
            }
        }
    }
}
