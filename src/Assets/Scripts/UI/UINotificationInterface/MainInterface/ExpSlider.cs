/*
 * Experience bar; its value is clamped to 0..1 (for example 1.4 becomes 1) and copied to the image
 * fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpSlider : MonoBehaviour
{
    public Image fillImage;
    float fillAmount;
    
    public float value
    {
        get { return fillAmount; }
        set {
            fillAmount = value <= 0 ? 0 : value > 1 ? 1 : value;
            fillImage.fillAmount = fillAmount;
        }
    }
}
