/*
 * Animates a gift box made of a bottom part (TransformTarget from AnimJumping) and a separate lid,
 * Top, using the inherited JumpAnimation coroutines. Awake records the rest pose of the bottom and
 * the lid. SetIdle stops every coroutine and restores that pose, so OnEnable, SetJumping and
 * OpenUp each start from the same state. OpenUp squashes the bottom with scale tweens. It then
 * throws off a detached copy of the lid that has random spin, upward speed and gravity, and hides
 * the real lid until the next SetIdle.
 */
using System.Collections;
using UnityEngine;

public class Present : AnimJumping {
    public Transform Top;

    private Vector3 bottomStartPosition;
    private Vector3 topStartPosition;
    private Vector3 topStartScale;

    private Vector3 shadowStartPosition;
    private Vector3 shadowScale;

    protected override void Awake() {
        base.Awake();

        // The rest pose is read after base.Awake so that SetIdle can put it back later. Top must
        // be assigned in the inspector or this throws.
        bottomStartPosition = TransformTarget.localPosition;

        topStartPosition = Top.localPosition;
        topStartScale = Top.localScale;
    }

    public void SetIdle() {
        // This stops the base class's coroutines as well, so a jump that is still running cannot
        // keep moving the parts after the pose is restored.
        StopAllCoroutines();

        TransformTarget.localPosition = bottomStartPosition;
        TransformTarget.localScale = baseScale;

        Top.localPosition = topStartPosition;
        Top.localScale = topStartScale;
        // The lid is shown again here because OpenUp deactivates it.
        Top.gameObject.SetActive(true);
    }

    protected override void OnEnable() {
        SetIdle();
        base.OnEnable();

        // The lid hops 30% as high as the box. For example, a JumpHeight of 2 gives the lid a 0.6
        // unit hop on top of the bottom's motion.
        StartCoroutine(JumpAnimation(Top, Vector3.up * JumpHeight * 0.3f, true, topStartScale));
    }

    public void SetJumping() {
        SetIdle();

        // Unity refuses to start coroutines on an inactive object, so the jump is only started
        // while the box is active in the hierarchy.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(JumpAnimation(TransformTarget, (JumpInLocalSpace ? TransformTarget.up : Vector3.up) * JumpHeight, true, baseScale));
            StartCoroutine(JumpAnimation(Top, Vector3.up * JumpHeight * 0.3f, true, topStartScale));
        }
    }

    /// <summary>
    /// Returns the coroutine so a caller can yield on the opening. Returns null when the box is
    /// inactive and nothing was started.
    /// </summary>
    public Coroutine OpenUp() {
        SetIdle();

        if (gameObject.activeInHierarchy) {
            return StartCoroutine(ROpenUp());
        }

        return null;
    }

    protected IEnumerator ROpenUp() {
        var bottomScale = TransformTarget.transform.localScale;

        var twn = TweenScaleMulti.Begin(TransformTarget.gameObject, 0.4f, bottomScale
            , Vector3.one, new Vector3(1.1f, 0.75f, 1.1f));
        // The first squash lasts 0.4 s, and polling the tween's enabled flag waits until it has
        // finished.
        while (twn.enabled) {
            yield return null;
        }

        // This rebound tween is not awaited, so the lid is thrown off while the bottom is still
        // wobbling.
        TweenScaleMulti.Begin(TransformTarget.gameObject, 0.1f, bottomScale
            , new Vector3(1.1f, 0.85f, 1.1f), new Vector3(0.95f, 1.1f, 0.95f), Vector3.one);

        var topCopy = Instantiate(Top.gameObject);
        var topTransform = topCopy.transform;
        // The copy is parented to Top with its local transform reset, so it matches the lid's
        // world pose. Unparenting with worldPositionStays true then keeps that pose while freeing
        // it from the box.
        topTransform.SetParent(Top, false);

        topTransform.localPosition = Vector3.zero;
        topTransform.localScale = Vector3.one;
        topTransform.localRotation = Quaternion.identity;
        topTransform.SetParent(null, true);

        var prt = topCopy.AddComponent<ObjectParticle>();
        prt.UseBounce = true;
        prt.Life = Random.Range(1.3f, 2f);
        prt.AngleSpeed = new Vector3(0f, 0f, Random.Range(-270f, 270f));
        prt.Speed = Vector3.up * 6f + new Vector3(2f, 0f, 2f).RandomXZ(-1f, 1f);
        prt.Gravity = Vector3.down * 9.81f;

        // The real lid stays hidden until SetIdle reactivates it.
        Top.gameObject.SetActive(false);
    }
}
