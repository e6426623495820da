/*
 * Animated hand that fades in over the first target, sweeps across every target in order, fades
 * out and repeats. The loop runs as a coroutine started by name on enable or Show and stopped on
 * disable or Hide.
 */
using System.Collections;
using UnityEngine;

public class TutorialHand : FloatingElement
{
    #region Variables
    
    private UnityEngine.UI.Image img;
    private TweenAlpha tweener;

    #endregion

    #region Functions

    protected override void OnEnable()
    {
        base.OnEnable();
        img = GetComponent<UnityEngine.UI.Image>();
        if (tweener == null)
        {
            tweener = gameObject.AddComponent<TweenAlpha>();
            tweener.from = 0;
            tweener.to = 1;
            tweener.duration = 0.5f;
        }

        OnShow();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        OnHide();
    }

    protected override void OnShow()
    {
        StopCoroutine("Animate");
        // Coroutines cannot start on an inactive object, hence the check.
        if (gameObject.activeSelf)
            StartCoroutine("Animate");
    }

    protected override void OnHide()
    {
        StopCoroutine("Animate");
    }

    private IEnumerator Animate()
    {
        while (true)
        {
            img.sprite = Icons.hand.GetSprite();
            CurrentTarget = 0;
            tweener.PlayForward();
            yield return new WaitForEndOfFrame();
                
            while (tweener.enabled) yield return null;
// Pointing
            img.sprite = Icons.handPoint.GetSprite();
            {
                var time = -0.1f;
                // time starts at -0.1, which CurrentTarget clamps to 0, giving a short pause on
                // the first target; at 1.5 targets per second, three targets take about 1.5
                // seconds, ending at time 2.1.
                while (time <= Targets.Count - 0.9f)
                {
                    CurrentTarget = time;
                    time += Time.deltaTime * 1.5f;
                    yield return null;
                }
            }
// Come back
            img.sprite = Icons.hand.GetSprite();
            tweener.PlayReverse();

            while (tweener.enabled) yield return null;
        }
    }

    #endregion
}
