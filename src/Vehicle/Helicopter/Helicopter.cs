/*
 * Flies the helicopter along its path with tilt, spinning propellers, rotor particles and a
 * looping sound. Awake publishes a static Loaded flag and fires OnLoaded for listeners waiting on
 * it. PathBegin spins the propellers up and times the sound. PathDone resets the speed, spins them
 * down and calls the base PathDone only after a leg with IsGoingBack false. SpeedUp jumps it to a
 * point near the end of a shortened path at a higher speed. OnMove and the PathDone overload
 * override how the base applies rotation, flipping it 180 degrees on reversed paths.
 */
using Mimenia.SDK.GUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Helicopter : Vehicle
{
    [Serializable]
    private class PropellerInfo
    {
        public Transform Target;
        public Vector3 RotationMultiplier;

        public PropellerInfo()
        {

        }

        public PropellerInfo(Transform _target, Vector3 _rotationMultiplier)
        {
            Target = _target;
            RotationMultiplier = _rotationMultiplier;
        }
    }

    public static Action OnLoaded;

    [Header("Propeller")]
    [SerializeField] private PropellerInfo[] propellers;
    [SerializeField] private ParticleSystem[] propellersParticles;
    private FloatLinearTweener propellerSpeedTweener;
    private Coroutine audioRoutine;

    public float defaultSpeed = 5.0f;
    public float speedUpSpeed = 10.0f;

    public static bool Loaded { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // The rotation is then set by OnMove and the PathDone overload below.
        FixedRotation = true;
        Loaded = true;
        if (OnLoaded != null)
        {
            OnLoaded.Execute();
        }
        pathEasing = EaseFunc;
    }

    private float EaseFunc(float _start, float _end, float _value)
    {
        float value;
        if (IsGoingBack)
        {
            value = Easing.easeInSine(_start, _end, _value);
        }
        else
        {
            value = Easing.easeOutSine(_start, _end, _value);
        }
        value = Mathf.Lerp(value, _value, 0.3f);
        return value;
    }

    protected override void Start()
    {
        if (path != null)
        {
            transform.position = path[0];
        }
    }

    protected override void PathDone()
    {
        speed = defaultSpeed;
        ToggleTilt(false);
        TogglePropeller(false);
        TogglePropellerEffect(false);
        ToggleWiggle(false);
        available = !IsGoingBack;
        if (available)
        {
            base.PathDone();
        }
        if (audioRoutine != null)
        {
            this.StopCoroutine(audioRoutine);
        }
        AudioController.Stop("helicopter");
    }

    protected override void PathBegin()
    {
        base.PathBegin();
        ToggleTilt(true);
        ToggleWiggle(false);
        TogglePropeller(true);
        if (audioRoutine != null)
        {
            this.StopCoroutine(audioRoutine);
        }
        // The return leg plays 12 s of sound after a 2 s delay, and the outbound leg plays 20 s
        // after a 4 s delay. The previous routine is stopped first so two timers never stop each
        // other's sound.
        audioRoutine = this.StartCoroutine(IsGoingBack ? PlayAudio(12f, 2f) : PlayAudio(20f, 4f));
    }

    private IEnumerator PlayAudio(float length = 10f, float delay = 0f)
    {
        // Skips the sound entirely when the speed differs from the default, as after SpeedUp.
        // PathDone sets it back to the default.
        if (speed != defaultSpeed)
        {
            yield break;
        }
        AudioController.Stop("helicopter");
        AudioController.Play("helicopter", transform, 0.8f, delay);
        yield return new WaitForSeconds(length);
        AudioController.Stop("helicopter");
    }

    protected override void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
    {
        if (IsPathReversed)
        {
            _nodeRotation *= Quaternion.Euler(0, 180, 0);
        }
        // Turns toward the node rotation by a fraction of the remaining angle each frame. The rate
        // is 3 × deltaTime below speedUpSpeed and 10 × deltaTime at or above it. Example: at 0.02
        // s that is 0.06 or 0.2.
        _trans.rotation = Quaternion.LerpUnclamped(_trans.rotation, _nodeRotation, (speed < speedUpSpeed ? 3.0f : 10f) * Time.deltaTime);
    }

    protected override void PathDone(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
    {
        // Snaps to the final local position and node rotation, adding the same 180-degree flip as
        // OnMove on reversed paths.
        _trans.localPosition = _positionCurrent;
        _trans.rotation = _nodeRotation;
        if (IsPathReversed)
        {
            _trans.Rotate(0, 180, 0);
        }
    }

    private void OnTap()
    {
        if (!available)
        {
            return;
        }
        GUIManager.Instance.OpenWindow<UICarQuests>();
    }

    public void SpeedUp(EventHandler onReturn = null, float _customSpeed = -1f)
    {
        // A non-null handler is added to onReturn so it runs when the helicopter returns.
        onReturnOnce = onReturn;
        if (onReturnOnce != null)
        {
            this.onReturn += onReturnOnce;
        }
        available = false;
        // Needs at least 8 nodes. The helicopter is placed at node count − 8.
        transform.position = path[path.count - 8];
        IsGoingBack = false;
        speed = _customSpeed > 0f ? _customSpeed : speedUpSpeed;
        List<Transform> list = new List<Transform>();
        list.AddRange(path.nodes);
        // Keeps only the last Length − 14 nodes. Example: 30 nodes leave nodes 14 to 29, so the
        // new path starts before the node it was placed at. With 14 or fewer nodes the list ends
        // empty.
        while (list.Count > path.nodes.Length - 14)
        {
            list.RemoveAt(0);
        }
        Set(list.ToArray());
        ReturnTime = -1L;
    }

    private void SetupTweener()
    {
        // Reuses an existing tweener component rather than adding a second one.
        if (propellerSpeedTweener == null)
        {
            propellerSpeedTweener = gameObject.AddComponent<FloatLinearTweener>();
        }
        // When the callback receives false, PropellerRoutine is stopped, leaving the spin-down to
        // the reverse tween.
        propellerSpeedTweener.Set(0, 0, 1, 0.85f, 0.5f, null, (bool direction) =>
        {
            if (!direction)
            {
                this.StopCoroutine("PropellerRoutine");
            }
        });
    }

    /// <summary>
    /// Outbound, the rotor particles start at once and the tween jumps to 0.9 with no wait. On the
    /// return leg the particles wait for the tween to reach 0.5, and the routine ends only at 0.7.
    /// </summary>
    protected override IEnumerator StartPathPrepareRoutine()
    {
        if (!IsGoingBack)
        {
            TogglePropellerEffect(true);
            propellerSpeedTweener.value = 0.9f;
            yield break;
        }
        while (propellerSpeedTweener.value < 0.5f)
        {
            yield return null;
        }
        TogglePropellerEffect(true);
        while (propellerSpeedTweener.value < 0.7f)
        {
            yield return null;
        }
    }

    private void TogglePropeller(bool active)
    {
        if (propellerSpeedTweener == null)
        {
            SetupTweener();
        }
        if (active)
        {
            this.StopCoroutine("PropellerRoutine");
            this.StartCoroutine("PropellerRoutine");
            propellerSpeedTweener.PlayForward();
        }
        else
        {
            propellerSpeedTweener.PlayReverse();
        }
    }

    /// <summary>
    /// Toggles the propeller effect.
    /// </summary>
    /// <param name="active">Whether to play or stop the effect.</param>
    private void TogglePropellerEffect(bool active)
    {
        if (active)
        {
            foreach (var item in propellersParticles)
            {
                item.Play();
            }
        }
        else
        {
            foreach (var item in propellersParticles)
            {
                item.Stop();
            }
        }
    }

    private IEnumerator PropellerRoutine()
    {
        while (true)
        {
            for (int i = propellers.Length - 1; i >= 0; i--)
            {
                var temp = propellers[i];
                // Each frame rotates a target by RotationMultiplier × deltaTime × easeInOutQuad of
                // the tween value. Example: (0, 720, 0) × 0.02 at full value gives 14.4 degrees
                // about y.
                temp.Target.Rotate(temp.RotationMultiplier * Time.deltaTime * Easing.easeInOutQuad(0, 1, propellerSpeedTweener.value));
            }
            yield return null;
        }
    }

}
