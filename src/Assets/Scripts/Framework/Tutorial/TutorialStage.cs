/*
 * Base for every tutorial step, as a MonoBehaviour owned by a controller stage. The owner calls
 * StageBegin and StageEnd around the subclass hooks Begin and End. The stage reports completion
 * through Complete or CompleteDelayed, and these call back into the owner's TryContinue. Root
 * climbs the chain of owners. GetCost and completion reset let branches total and replay their
 * children. Display names come from customName, or else from the last segment of the type's static
 * Name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    public abstract class TutorialStage : MonoBehaviour, ITutorialStage
    {
        /// <summary>
        /// Not serialized; the owning branch assigns it when adding the stage and again in
        /// RefreshLinks.
        /// </summary>
        [NonSerialized]
        public ITutorialStageController Owner;

        public ITutorialStageController Root
        {
            // Each controller supplies its own Root, so the lookup climbs the chain of owners to
            // the top.
            get { return Owner != null ? Owner.Root : null; }
        }

        [NonSerialized]
        public TutorialStageView View;

        protected virtual List<EntityBase> Targets { get { return Owner.Targets; } }
        protected virtual List<GameObject> UITargets { get { return Owner.UITargets; } }

        public const string Name = "";
        public const string Description = "";

        public bool IsComplete { get; protected set; }
        public bool IsPlaying { get; protected set; }

        [HideInInspector]
	    public string customName;

        protected T GetTarget<T>() where T : EntityBase
        {
            foreach (var t in Targets)
            {
                var target = t as T;
                if (target != null) return target;
            }
            return null;
        }

        public abstract int GetCost();

        public virtual void ResetComplete()
        {
            IsComplete = false;
        }

        /// <summary>
        /// Repeated calls do nothing. A missing owner is searched for among controller components
        /// on the same GameObject that list this stage. The owner is told to continue only when
        /// this stage is its current one, or when it has no current stage as in parallel branches.
        /// A completed stage that is not current just waits.
        /// </summary>
        protected void Complete()
        {
            if (IsComplete) return;
            IsComplete = true;

            if (Owner == null)
            {
                Debug.LogError("Owner is not assigned: " + name);
                var owners = GetComponents<ITutorialStageController>();
                foreach (var t in owners)
                {
                    if (t.GetStages().Contains(this))
                    {
                        Owner = t;
                        break;
                    }
                }
                if (Owner == null)
                {
                    Debug.LogError("Owner not found in components!");
                    return;
                }
            }

            if (Owner.currentStage == this || Owner.currentStage == null)
            {
                Owner.TryContinue();
            }
        }

        protected void CompleteDelayed(float _time = 0f)
        {
			// Runs on the player's coroutine and does nothing if the player is inactive.
			if (!IsComplete && Player.Current.isActiveAndEnabled) {
				Player.Current.StartCoroutine (completeDelayed (_time));
			}
        }

        private IEnumerator completeDelayed(float _time = 0f)
        {
            // Marking complete before the wait stops a second call from queuing another continue.
            // A negative time yields null and waits a single frame.
            IsComplete = true;
            yield return _time >= 0f ? new WaitForSeconds(_time) : null;
            Owner.TryContinue();
        }

        /// <summary>
        /// The update handler stays subscribed until StageEnd removes it.
        /// </summary>
        protected void EnableUpdate()
        {
            Tutorials.OnUpdate += StageUpdate;
        }

	    public static event Action<TutorialStage> OnStageBegin;

        /// <summary>
        /// Completion is cleared before Begin, so Begin may call Complete synchronously.
        /// </summary>
        public void StageBegin()
        {
            IsPlaying = true;
            IsComplete = false;
	        OnStageBegin.Execute(this);
            Begin();
        }

        /// <summary>
        /// Ending counts as completing, so a stage stopped early is complete as well.
        /// </summary>
        public void StageEnd()
        {
            IsPlaying = false;
            IsComplete = true;
            Tutorials.OnUpdate -= StageUpdate;
            End();
        }

        protected virtual void Reset()
        {
            // Reset is Unity's editor callback, run when the component is added or reset; it hides
            // the stage from the inspector and hierarchy.
            hideFlags = HideFlags.HideInInspector | HideFlags.HideInHierarchy;
        }

        protected virtual void Begin()
        {}

        protected virtual void StageUpdate()
        {}

        protected virtual void End()
        {
        }

        public void Destroy()
        {
            // Destroys the component at once, even when it belongs to an asset.
            DestroyImmediate(this, true);
        }

        /// <summary>
        /// Returns the last "/" segment of the type's static Name, also found when inherited.
        /// Example: "Branch/Parallel" gives "Parallel".
        /// </summary>
        protected virtual string Autoname()
        {
            var stage = GetType();
            var fullName = stage.GetStaticFieldValue<string>("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var splitter = fullName.Split(new[] {"/"}, StringSplitOptions.None);
			return splitter [splitter.Length - 1];
        }

        /// <summary>
        /// Hides the inherited object name, returning customName when set and the autoname
        /// otherwise; the setter writes only customName.
        /// </summary>
        public string name
        {
            get
            {
                return string.IsNullOrEmpty(customName) ? Autoname() : customName;
            }
            set
            {
                customName = value;
            }
        }
    }
}
