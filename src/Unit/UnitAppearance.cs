/*
 * Wraps a unit's Animator behind the calls Unit makes: OnMove while moving, OnStop when movement
 * ends, and TriggerState to play a state by name or hash. Subclasses decide facing through
 * Reverted and TurnToward. After a stop, one of the IdleAnimationStates plays and a coroutine
 * feeds a random value to the animator each second until movement resumes. An older serialized
 * string list of idle states is converted into AnimationState entries after deserialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class UnitAppearance : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// An animator state name paired with a facing and an extra delay, used when Unit plays it at a
    /// path position. It converts implicitly to the name or its hash.
    /// </summary>
    [Serializable]
    public class AnimationState
    {
        [Tooltip("Фиксированый поворот для указанной анимации")]
        public FlipState FlipState;
        [Tooltip("Дополнительное время в секундах до смены на следующую анимацию/передвижение")]
		public float DurationOffset;
        [Tooltip("Имя анимации")]
		public StringHashed AnimationName = "Idle";
        public AnimationState()
        {
        }
        public AnimationState(StringHashed _name, FlipState _state = FlipState.Unchanged, float _durationOffset = 0f)
        {
            AnimationName = _name;
            FlipState = _state;
            DurationOffset = _durationOffset;
        }
        public string Value { get { return AnimationName.Value; } }
        public int Hash { get { return AnimationName.Hash; } }
        public static implicit operator string(AnimationState _value)
        {
            return _value.AnimationName.Value;
        }
        public static implicit operator int(AnimationState _value)
        {
            return _value.AnimationName.Hash;
        }
        public static explicit operator AnimationState(string _value)
        {
            return new AnimationState(_value);
        }
        public override string ToString()
        {
            return AnimationName;
        }
    }
    public List<AnimationState> IdleAnimationStates { get { return _idleAnimationStates; } }
    [SerializeField] List<AnimationState> _idleAnimationStates = new List<AnimationState>();
    [Obsolete("Use TriggerState instead")]
    public void PlayCustomAnimation(string _name)
    {
        TriggerState(_name);
    }
    /// <summary>
    /// Older serialized form of the idle list, hidden in the inspector and read only by
    /// OnAfterDeserialize.
    /// </summary>
    [SerializeField, HideInInspector] List<string> idleAnimationStates = new List<string>();
    public enum FlipState : byte
    {
        Unchanged,
        Right,
        Left
    }
    [FormerlySerializedAs("animator")]
	public Animator Animator;
    public Transform ScalingNode;
    public abstract bool Reverted { get; set; }
    public bool CallWithTriggers;
    public StringHashed OnPauseAnimation;
    protected Transform trans;
    public bool IsMoving;
    Coroutine randomUpdater;

    public bool IsAnimatorReady { get { return Animator != null && Animator.isInitialized; } }
    /// <summary>
    /// Prefers an Animator on this GameObject, then searches children, including inactive ones.
    /// ScalingNode defaults to this transform.
    /// </summary>
    protected virtual void Awake()
    {
        Animator = GetComponent<Animator>();
        if (!Animator)
        {
            Animator = GetComponentInChildren<Animator>(true);
		}
        if(Animator != null)
        {
			Animator.logWarnings = false;
		}
		trans = transform;
        if (!ScalingNode)
        {
            ScalingNode = trans;
        }
    }
    public abstract void TurnToward(Vector3 _position);
    public virtual void TurnToPlayer()
    {
        TurnToward(trans.position + Vector3.one);
    }
    /// <summary>
    /// Does nothing until the Animator is initialized. In trigger mode the hash is set as a
    /// trigger; otherwise the state is played only if layer 0 has it, so unknown names are ignored.
    /// </summary>
    public virtual void TriggerState(int _animNameHash)
    {
        if (!IsAnimatorReady)
        {
            return;
        }
        if (CallWithTriggers)
        {
            Animator.SetTrigger(_animNameHash);
        }
        else if (Animator.HasState(0, _animNameHash))
        {
            Animator.Play(_animNameHash);
        }
    }
    public virtual void TriggerState(string _animName)
    {
        TriggerState(Animator.StringToHash(_animName));
    }
    /// <summary>
    /// Instantiates the prefab under _appearanceNode at its local origin and starts a scale tween.
    /// It returns the prefab root's UnitAppearance, which is null if the root has none.
    /// </summary>
    public static UnitAppearance Spawn(Transform _appearanceNode, Transform _appearancePrefab)
    {
        var appearance = (Transform)Instantiate(_appearancePrefab);
        appearance.parent = _appearanceNode;
        appearance.localPosition = Vector3.zero;
        TweenScaleMulti.Begin(appearance.gameObject, .75f, appearance.transform.localScale, Vector3.one * .05f, Vector3.one * 1.1f, Vector3.one);
        return appearance.GetComponent<UnitAppearance>();
    }
    /// <summary>
    /// Unity's overloaded null check also catches destroyed objects.
    /// </summary>
    public static void Despawn(UnitAppearance _appearance)
    {
        if (!_appearance)
        {
            return;
        }
        Destroy(_appearance.gameObject);
    }
    /// <summary>
    /// The base ignores position. speed is clamped to 0.1..2.5 before it goes to the animator, e.g.
    /// 4 becomes 2.5.
    /// </summary>
    public virtual void OnMove(Vector3 position, float speed = 1f)
    {
        IsMoving = true;
        TriggerState(Hash.idMove);
        if (IsAnimatorReady)
        {
            Animator.SetFloat("speed", Mathf.Clamp(speed, 0.1f, 2.5f));
        }
    }
    /// <summary>
    /// Picks a random idle state and starts the random updater only when idle states exist and the
    /// Animator is ready.
    /// </summary>
    public virtual void OnStop()
    {
        IsMoving = false;
        if (CallWithTriggers)
        {
            Animator.ResetTrigger(Hash.idMove);
        }
        if (IsAnimatorReady && IdleAnimationStates.Count > 0)
        {
            StartRandomUpdater();
            TriggerState(IdleAnimationStates.GetRandom().Hash);
        }
    }
    public void StartRandomUpdater()
    {
        if (!IsAnimatorReady)
        {
            return;
        }
        if (randomUpdater != null)
        {
            StopCoroutine(randomUpdater);
        }
        randomUpdater = StartCoroutine(randomUpdateRoutine());
    }
    /// <summary>
    /// The do-while writes at least one value even if movement has already resumed. The loop ends
    /// at the first one-second check that finds IsMoving set.
    /// </summary>
    IEnumerator randomUpdateRoutine()
    {
        do
        {
            Animator.SetFloat(Hash.random, UnityEngine.Random.value);
            yield return new WaitForSeconds(1f);
        }
        while (!IsMoving);
        randomUpdater = null;
    }
    public virtual void OnPause()
    {
        if (string.IsNullOrEmpty(OnPauseAnimation.Value))
        {
            return;
        }
        Animator.Play(OnPauseAnimation.Hash);
    }
    public float CurrentAnimationTime()
    {
        if (!Animator)
        {
            return 0;
        }
        return Animator.GetCurrentAnimatorStateInfo(0).length;
    }
    /// <summary>
    /// Remaining time is length * (1 - normalizedTime), so a 2 s state at 0.25 has 1.5 s left.
    /// Without an Animator it returns 0.
    /// </summary>
    public float CurrentAnimationTimeLeft()
    {
        if (!Animator)
        {
            return 0;
        }
        var state = Animator.GetCurrentAnimatorStateInfo(0);
        return state.length * (1f - state.normalizedTime);
    }
    /// <summary>
    /// The plain wait skips one frame, then waits out the current state's remaining time. The
    /// precise wait polls every frame until layer 0 reports a different state, so it never ends
    /// while the same state keeps playing.
    /// </summary>
    public Coroutine WaitForAnim(bool _precise = false)
    {
        return StartCoroutine(_precise ? RWaitForAnimPrecise() : RWaitForAnim());
    }
    IEnumerator RWaitForAnim()
    {
        yield return null;
        var info = Animator.GetCurrentAnimatorStateInfo(0);
        yield return new WaitForSeconds(info.length * (1f - info.normalizedTime));
    }
    IEnumerator RWaitForAnimPrecise()
    {
        var info = Animator.GetCurrentAnimatorStateInfo(0);
        var animName = info.shortNameHash;
        while (animName == Animator.GetCurrentAnimatorStateInfo(0).shortNameHash)
        {
            yield return null;
        }
    }
    float _speed;
    public float speed
    {
        get { return _speed; }
        set
        {
            _speed = value;
            Animator.SetFloat(Hash.idSpeed, _speed);
        }
    }
    void OnValidate()
    {
        var resetter = GetComponent<AnimatorResetter>();
        if (resetter == null)
        {
            gameObject.AddComponent<AnimatorResetter>();
        }
    }
    /// <summary>
    /// Restarts a loop on _owner that plays random idle states from _unit. It only stops the old
    /// loop when the unit is missing or has no idle states.
    /// </summary>
    public static void StartAnimationLoop(UnitAppearance _unit, MonoBehaviour _owner, ref Coroutine _routine)
    {
        _owner.StopCoroutine(ref _routine);
        if (_unit == null || _unit.IdleAnimationStates.Count == 0)
        {
            return;
        }
        var anim = _unit.Animator;
        if (anim != null)
        {
            _owner.StartCoroutine(UpdateAnimation(anim, _unit.IdleAnimationStates), ref _routine);
        }
    }
    static IEnumerator UpdateAnimation(Animator _animator, List<AnimationState> _animations)
    {
        while (true)
        {
            var currentState = _animations.GetRandom();
            _animator.Play(currentState.Hash);
            // Waits a frame so the state info reflects the state just played before its remaining
            // time is read.
            yield return null;
            var state = _animator.GetCurrentAnimatorStateInfo(0);
            yield return new WaitForSeconds(state.length * (1f - state.normalizedTime) + currentState.DurationOffset);
        }
    }
    public void OnBeforeSerialize()
    {
    }
    /// <summary>
    /// Moves entries from the legacy string list into _idleAnimationStates, replacing its contents,
    /// then drops the legacy list.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (idleAnimationStates.Count > 0)
        {
            _idleAnimationStates.Clear();
            foreach (var state in idleAnimationStates)
            {
                _idleAnimationStates.Add(new AnimationState(state));
            }
            idleAnimationStates = null;
        }
    }
}
