/*
 * Tutorial pointer that bobs its first child forever, blending scale, position and colour along a
 * curve and reversing direction each time a pass ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialArrow : FloatingElement
{
    #region Variables

    private FloatLinearTweener tweener;

    [SerializeField] private AnimationCurve tweenerCurve;

    [SerializeField]
    private Color fromColor;

    [SerializeField]
    private Color toColor;

    [SerializeField]
    private Vector3 fromScale = new Vector3(0.9f, 1.1f, 1);

    [SerializeField]
    private Vector3 toScale = new Vector3(1.1f, 0.9f, 1);

    [SerializeField]
    private Vector3 fromPosition = new Vector3(0, -20, 0);

    [SerializeField]
    private Vector3 toPosition = new Vector3(0, 20, 0);

    #endregion

    #region Functions

    protected override void OnEnable()
    {
        base.OnEnable();
        // Each enable adds a fresh tween component, so the one from an earlier enable is destroyed
        // first.
        if (tweener) Destroy(tweener);
        
        SetupTweener();
        tweener.PlayForward();
    }

    private void SetupTweener()
    {
        var target = transform.GetChild(0);
        var image = target.gameObject.GetComponent<Image>();

        tweener = target.gameObject.AddComponent<FloatLinearTweener>();
        tweener.Set(0, 0, 1, 3, 3, value =>
        {
            // The raw 0-to-1 value is reshaped by tweenerCurve before it drives all three blends.
            value = tweenerCurve.Evaluate(value);
            target.localScale = Vector3.Lerp(fromScale, toScale, value);
            target.localPosition = Vector3.Lerp(fromPosition, toPosition, value);
            image.color = Color.Lerp(fromColor, toColor, value);
        }, a =>
        {
            // The finish callback flips the direction, turning the tween into an endless
            // ping-pong.
            if (tweener.direction) tweener.PlayReverse();
            else tweener.PlayForward();
        });
    }

    #endregion
}
