/*
 * Shows progress as the fill amount of an image; Set and curPorgress both write that value, which
 * Unity clamps to 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBubble : Bubble
{
    [SerializeField]
    private Image progress;

    public void Set(float progress, Sprite icon = null)
    {
        this.progress.fillAmount = progress;
    }

    public float curPorgress
    {
        get
        {
            return progress.fillAmount;
        }
        set
        {
            progress.fillAmount = value;
        }
    }
}
