/*
 * Forwards state changes and parameter calls to the Animator found under an entity view.
 * OnViewEnable caches it, OnViewDisable clears it, and in between OnStateChanged maps a state
 * index through ComponentAnimatorSettings to a state name and plays it. Every call made while no
 * Animator is cached does nothing, or returns 0 or false where a value is expected.
 */
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class ComponentAnimatorData : ComponentDataBase<ComponentAnimator, ComponentAnimatorSettings>
	{
		Animator animator;
		
		public float AnimationLength {
			get
			{
                if (animator == null)
                    return 0;
                // Length of the current state on layer 0, the only layer read here.
                return animator.GetCurrentAnimatorStateInfo(0).length;
            }
		}

		public override void OnViewEnable(EntityView _viewObject)
		{
			base.OnViewEnable( _viewObject );

			// The true argument also searches inactive children, so an Animator on a disabled
			// child is still picked up.
			animator = _viewObject.GetComponentInChildren<Animator>(true);

		    if (animator != null)
		    {
		        animator.logWarnings = false;
		    }
		}

		public override void OnViewDisable()
		{
			base.OnViewDisable( );

			animator = null;			
		}
		public override void OnStateChanged(byte _stateIndex)
		{
		    if (animator == null)
		        return;

            // Settings is indexed by the state's Index value, not its list position; a missing
            // index yields no value and nothing is played.
            var state = Settings[_stateIndex];
		    if (!state.HasValue)
		        return;


		    SwitchToState(state.Value.Name);
		}

	    public void SwitchToState(string _animName)
	    {
            // Play is skipped when the Animator has no controller assigned.
            if (animator == null || animator.runtimeAnimatorController == null)
                return;

            animator.Play(_animName);
        }
        public void ResetTrigger(params string[] _trigger)
	    {
            if (animator != null)
            {
                for (int i = _trigger.Length - 1; i >= 0; i--)
                {
                    animator.ResetTrigger(_trigger[i]);
                }
            }
        }

	    public bool HasParameter(int _hash)
	    {
	        if (animator == null)
	            return false;

	        foreach (var p in animator.parameters)
	        {
                // Compares name hashes; the string overload below hashes with
                // Animator.StringToHash first, so both overloads agree.
                if (p.nameHash == _hash)
                    return true;

	        }

	        return false;
	    }
        public bool HasParameter(string _name)
	    {
	        return HasParameter(UnityEngine.Animator.StringToHash(_name));
	    }

	    public void SetTrigger(string _trigger)
	    {
            if (animator != null)
                animator.SetTrigger(_trigger);
        }
        public void SetTrigger(int _hash)
        {
            if (animator != null)
                animator.SetTrigger(_hash);
        }
        public void SetFloat(string _name, float _value)
        {
            if (animator != null)
                animator.SetFloat(_name, _value);
        }
        public void SetFloat(int _hash, float _value)
        {
            if (animator != null)
                animator.SetFloat(_hash, _value);
        }
        public void SetInteger(string _name, int _value)
        {
            if (animator != null)
                animator.SetInteger(_name, _value);
        }
        public void SetInteger(int _hash, int _value)
        {
            if (animator != null)
                animator.SetInteger(_hash, _value);
        }
        public void SetBool(string _name, bool _value)
        {
            if (animator != null)
                animator.SetBool(_name, _value);
        }
        public void SetBool(int _hash, bool _value)
        {
            if (animator != null)
                animator.SetBool(_hash, _value);
        }
    }
}
