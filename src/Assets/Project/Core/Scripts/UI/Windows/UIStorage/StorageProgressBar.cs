/*
 * Draws the storage fill as a count label plus an arrow that slides along the x axis between min
 * and max. Progress is kept in 0..1. It is set either at once with calcProgress or step by step
 * with the CalcCorotuineProgress coroutine. Both routes go through the progress property, and that
 * property moves the arrow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StorageProgressBar : MonoBehaviour
{

    [SerializeField]
    private Text count;
    [SerializeField]
    private Transform arrow;

    /// <summary>
    /// Local x positions of the arrow at 0% and 100% fill.
    /// </summary>
    public float min;
    public float max;

    private float mProgress = 0;
    private float progressWidth;

    void Awake()
    {
        // Caches the length of the track. The progress setter calls Awake again while this is
        // zero, so values set before Awake still place the arrow correctly.
        progressWidth = max - min;
    }

    /// <summary>
    /// Установка текущего прогресса
    /// </summary>
    /// <param name="current"></param>
    /// <param name="capacity"></param>
    public void calcProgress(int current, int capacity)
    {
        progress = Mathf.Clamp(0, (float)current / capacity, 1);
        count.text = current + "/" + capacity;
    }

    /// <summary>
    /// Установка текущего и плавное заполнение
    /// </summary>
    /// <param name="current"></param>
    /// <param name="capacity"></param>
    public IEnumerator CalcCorotuineProgress(int current, int capacity)
    {
        count.text = current + "/" + capacity;
        var max = Mathf.Clamp((float)current / capacity, 0, 1);
        // Each step moves the bar by 1/(10*capacity), which is a tenth of one slot. With capacity
        // 50 the step is 0.002, and each step waits 0.01 s.
        var step = 1f / (10 * capacity);

        if (progress > max)
        {
            // Moves toward the target until it reaches or passes it. It can stop up to one step
            // beyond the target, within the 0..1 limits.
            while (progress > max)
            {
                progress -= step;
                yield return new WaitForSeconds(0.01f);
            }
            yield return null;
        }
        else
        {
            while (progress < max)
            {
                progress += step;
                yield return new WaitForSeconds(0.01f);
            }
            yield return null;
        }
    }

    // Current progress (from 0 to 1)

    public float progress
    {
        get { return mProgress; }
        set
        {
            if (progressWidth == 0)
            {
                Awake();
            }

            // Holds the value to 0..1, so stepping past either end cannot push the arrow off the
            // track.
            mProgress = (value > 1f) ? 1f : (value < 0f) ? 0f : value;

            if (arrow != null)
            {
                // The arrow's x is min plus progress times the track length. With min -100, max
                // 100 and progress 0.25, x is -100 + 0.25*200 = -50. The y position is kept, and z
                // becomes 0.
                arrow.localPosition = new Vector3(
                                                  mProgress * progressWidth + min,
                                                  arrow.localPosition.y);
            }
        }
    }

}
