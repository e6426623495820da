/*
 * Plays a short pop-in scale tween whenever the object is enabled. The static DoScaling helper
 * turns 2D size keys into 3D ones and starts a TweenScaleMulti on the right root, choosing between
 * a Billboard child and the target itself.
 */
using UnityEngine;

public class PopOnEnable : MonoBehaviour {

    public Transform TransformTarget;

    private void Reset() {
        TransformTarget = transform;
    }

    /// <summary>
    /// Falls back to this object's own transform when no target was assigned.
    /// </summary>
    protected virtual void OnEnable() {
        if (TransformTarget == null) {
            TransformTarget = transform;
        }
        DoScaling(TransformTarget, 0.3f, new[] { Vector2.one * 0.2f, new Vector2(1.1f, 0.8f), new Vector2(0.95f, 1.1f), Vector2.one });
    }

    /// <summary>
    /// Returns null, with no tween started, when the target or the size list is null.
    /// </summary>
    public static TweenScaleMulti DoScaling(Transform _target, float _time, params Vector2[] _sizes)
    {
        if(_target == null || _sizes == null) {
            return null;
        }

        bool Is2DRoot;
        GameObject ScalingRoot;
        Vector3 baseScale;

        Billboard bb = _target.GetComponentInChildren<Billboard>();

        if (bb != null) {
            Is2DRoot = true;
            ScalingRoot = bb.gameObject;
            baseScale = ScalingRoot.transform.localScale.Abs();
        } else {
            Is2DRoot = false;
            ScalingRoot = _target.gameObject;
            baseScale = Vector3.one;
        }

        var sizes = new Vector3[_sizes.Length];
        // A flat Billboard root keeps z at 1. Any other root copies x into z, so a key of (1.1,
        // 0.8) becomes (1.1, 0.8, 1.1).
        for(int i = _sizes.Length - 1; i >= 0; i--) {
            var size = _sizes[i];
            sizes[i] = new Vector3(size.x, size.y, Is2DRoot ? 1 : size.x);
        }

        return TweenScaleMulti.Begin(ScalingRoot, _time,
            baseScale,
            sizes);
    }
}
