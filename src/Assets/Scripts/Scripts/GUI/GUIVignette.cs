/*
 * Fades a full-screen canvas group in or out through static Show and Hide. These act on the last
 * instance to run Awake and do nothing when there is none.
 */
using System.Collections;
using UnityEngine;

public class GUIVignette : MonoBehaviour
{
    static GUIVignette instance;

    [SerializeField]
    private CanvasGroup group;

    void Awake()
    {
        instance = this;
    }

    public static void Show(float _speed)
    {
        Fade(1f, _speed);
    }

    public static void Hide(float _speed)
    {
        Fade(0f, _speed);
    }

    static void Fade(float _alpha, float _speed)
    {
        if (instance == null)
            return;
        // Stopping the running fade first keeps two routines from changing alpha at the same time.
        instance.StopAllCoroutines();
        instance.gameObject.SetActive(true);
        instance.StartCoroutine(instance.FadeRoutine(_alpha, _speed));
    }

    IEnumerator FadeRoutine(float _alpha, float _speed)
    {
        while (group.alpha != _alpha)
        {
            // Speed is alpha per second, so a speed of 2 takes half a second to go from 0 to 1.
            float step = _speed * Time.deltaTime;
            group.alpha = group.alpha < _alpha ? Mathf.Min(group.alpha + step, _alpha) : Mathf.Max(group.alpha - step, _alpha);
            yield return null;
        }
        // Only a fade that ends at zero leaves the object inactive.
        gameObject.SetActive(_alpha > 0f);
    }
}
