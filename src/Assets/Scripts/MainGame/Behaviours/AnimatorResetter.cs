/*
 * Puts a sprite hierarchy and its Animator back to a saved starting point when the object is
 * disabled, and resumes the Animator where it left off when the object is enabled again. On the
 * first OnEnable, a TransformState snapshot of the whole hierarchy is taken. On each OnDisable,
 * Init runs if needed, the snapshot is reapplied and the Animator is rebound. Then the non-trigger
 * parameters and each layer's current state are read into m_Parameters and m_LayerStates. The next
 * OnEnable writes those values back and evaluates the Animator once.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorResetter : MonoBehaviour 
{
	public Animator Animator;

	/// <summary>
	/// Taken once on the first OnEnable and never rebuilt. Apply pairs saved children with live
	/// children by index, so the hierarchy must keep at least as many children, in the same order.
	/// </summary>
	TransformState cache;

    /// <summary>
    /// Keyed by parameter name hash. Triggers are left out because the save and restore switches
    /// only handle bool, float and int.
    /// </summary>
    Dictionary<int, AnimatorParameterValue> m_Parameters;
    AnimatorLayerState[] m_LayerStates;

    /// <summary>
    /// Unity editor callback: fills the field with the first Animator found on this object or its
    /// children.
    /// </summary>
    void Reset()
    {
        Animator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// If the Animator is not initialized yet, this returns with m_Parameters still null. OnDisable
    /// then tries again on the next disable, and OnEnable skips the restore until then.
    /// </summary>
    void Init()
    {
        if (Animator == null)
        {
            Debug.LogError("Object " + this + " does not have an Animator inside");
        } else
        {
            if (!Animator.isInitialized)
                return;

            m_Parameters = new Dictionary<int, AnimatorParameterValue>();

            foreach (var par in Animator.parameters)
            {
                if (par.type != AnimatorControllerParameterType.Trigger)
                {
                    AnimatorParameterValue v = new AnimatorParameterValue();
                    v.m_Type = par.type;
                   
                    m_Parameters.Add(par.nameHash, v);
                }
            }

            // One slot per layer, so a controller with 2 layers gives slots 0 and 1, indexed like
            // the Animator's layers.
            m_LayerStates = new AnimatorLayerState[Animator.layerCount];
            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                m_LayerStates[i] = new AnimatorLayerState();
            }
        }
    }


    class TransformState
    {
        /// <summary>
        /// Set only on the root snapshot. Apply then leaves the root's own transform and active
        /// flag alone while still restoring every descendant.
        /// </summary>
        public bool SkipThis;
        Vector3 Position;
        Vector3 Scale;
        Quaternion Rotation;
        bool Enabled;

        bool gotRnd;
        Sprite UsedSprite;

        bool gotOrder;
        float Order;

        TransformState[] Substates;

        /// <summary>
        /// Captures this node recursively: local position, scale, rotation, activeSelf, and the
        /// sprite and sorting value when those components exist, plus one substate per child.
        /// </summary>
        public TransformState(Transform _trans)
        {
            Position = _trans.localPosition;
            Scale = _trans.localScale;
            Rotation = _trans.localRotation;
            Enabled = _trans.gameObject.activeSelf;

            var rnd = _trans.GetComponent<SpriteRenderer>();
            if (rnd != null)
            {
                gotRnd = true;
                UsedSprite = rnd.sprite;
            }

            var ord= _trans.GetComponent<AnimatableSortingOrder>();
            if (ord!= null)
            {
                gotOrder = true;
                Order = ord.sortingLayer;
            }

            Substates = new TransformState[_trans.childCount];
            // Substates[i] is built from GetChild(i), and Apply uses the same indices.
            for (int i = Substates.Length - 1; i >= 0; i--)
                Substates[i] = new TransformState(_trans.GetChild(i));
        }

        public void Apply(Transform _tran)
        {
            if (!SkipThis)
            {
                _tran.localPosition = Position;
                _tran.localScale = Scale;
                _tran.localRotation = Rotation;

                _tran.gameObject.SetActive(Enabled);

                // The sprite is restored only if a SpriteRenderer existed at capture time, and
                // only if one is still present now.
                if (gotRnd)
                {
                    var rnd = _tran.GetComponent<SpriteRenderer>();
                    if(rnd != null)
                        rnd.sprite = UsedSprite;
                }

                if (gotOrder)
                {
                    var ord = _tran.GetComponent<AnimatableSortingOrder>();
                    if(ord != null)
                        ord.sortingLayer = Order;
                }
            }

            for (int i = Substates.Length - 1; i >= 0; i--)
                Substates[i].Apply(_tran.GetChild(i));
        }
    }

    void OnEnable()
    {
        if (cache == null)
        {
            cache = new TransformState(transform);
            cache.SkipThis = true;
        }

        // m_Parameters stays null until an OnDisable has run Init successfully, so the first
        // enable restores nothing.
        if (Animator != null && m_Parameters != null)
        {
            foreach (KeyValuePair<int, AnimatorParameterValue> pair in m_Parameters)
            {
                switch (pair.Value.m_Type)
                {
                    case AnimatorControllerParameterType.Bool:
                        Animator.SetBool(pair.Key, pair.Value.m_Bool);
                        break;
                    case AnimatorControllerParameterType.Float:
                        Animator.SetFloat(pair.Key, pair.Value.m_Float);
                        break;
                    case AnimatorControllerParameterType.Int:
                        Animator.SetInteger(pair.Key, pair.Value.m_Int);
                        break;
                }
            }

            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                // Restarts each layer in its saved state at its saved normalized time.
                Animator.Play(m_LayerStates[i].m_ShortNameHash, i, m_LayerStates[i].m_NormalizedTime);
            }

            // A zero-length update applies the restored parameters and states right away without
            // advancing time.
            Animator.Update(0f);
        }
    }

    class AnimatorParameterValue
    {
        public AnimatorControllerParameterType m_Type;
        public float m_Float;
        public bool m_Bool;
        public int m_Int;
    }


    class AnimatorLayerState
    {
        public int m_ShortNameHash;
        public float m_NormalizedTime;
    }

    void OnDisable()
    {
        if (Animator == null || m_Parameters == null)
        {
            Init();
        }

        if (cache != null)
        {
            // Reapplies the snapshot only if an OnEnable has already created it.
            cache.Apply(transform);

			if (Animator != null) 
			{
				Animator.Rebind ();
			}
        }
			

        if (Animator != null && m_Parameters != null)
        {
            foreach (KeyValuePair<int, AnimatorParameterValue> pair in m_Parameters)
            {
                switch (pair.Value.m_Type)
                {
                    case AnimatorControllerParameterType.Bool:
                        pair.Value.m_Bool = Animator.GetBool(pair.Key);
                        break;
                    case AnimatorControllerParameterType.Float:
                        pair.Value.m_Float = Animator.GetFloat(pair.Key);
                        break;
                    case AnimatorControllerParameterType.Int:
                        pair.Value.m_Int = Animator.GetInteger(pair.Key);
                        break;
                }
            }

            for (int i = 0; i < m_LayerStates.Length; i++)
            {
                // Reads the state that is current after the rebind above, one layer at a time.
                var state = Animator.GetCurrentAnimatorStateInfo(i);
                m_LayerStates[i].m_ShortNameHash = state.shortNameHash;
                m_LayerStates[i].m_NormalizedTime = state.normalizedTime;
            }
        }
    }
}
