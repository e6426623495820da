/*
 * A Unity component that runs an ordered list of tutorial stages. Begin starts at the first stage,
 * TryContinue moves on when the current stage reports completion, StateChange jumps to any given
 * stage, and Stop or Break end the run. All of these share stageIndex as the one cursor, and Stage
 * turns any out-of-range index into null; each transition that lands on null calls Stop. Handlers
 * attached in the constructor keep the static Active list and the global start and stop events in
 * step with each instance's own events.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK.Tutorial {
	[Serializable]
	[ExecuteInEditMode]
	public class TutorialBase : MonoBehaviour, ITutorialStageController {
		public static event Action<TutorialBase> OnGlobalStartEvent;
		public static event Action<TutorialBase> OnGlobalStopEvent;
		public static event Action<TutorialBase, int> OnGlobalContinueEvent;
		public static event Action<TutorialBase, TutorialStage> OnGlobalStageBegin;
		public static event Action<TutorialBase, TutorialStage> OnGlobalStageEnd;
		public event Action<ITutorialStageController> OnStartEvent;
		public event Action<ITutorialStageController> OnStopEvent;
		
		/// <summary>
		/// Holds each tutorial whose start event has fired and whose stop event has not since.
		/// </summary>
		public static readonly List<TutorialBase> Active = new List<TutorialBase>(5);
		
		public List<TutorialStage> Stages = new List<TutorialStage>();
		protected int stageIndex = -1;
		protected readonly List<EntityBase> targets = new List<EntityBase>();
		protected readonly List<GameObject> uiTargets = new List<GameObject>();

		protected bool isWeak;
		public virtual bool IsWeak {
			get { return isWeak; }
			set { isWeak = value; }
		}

		public TutorialBase() {
			// These handlers are added first, so they run before any subscriber added later, and
			// Active is already updated when outside handlers see the start or stop.
			OnStartEvent += _t => {
				Active.Add(this);
				OnGlobalStartEvent.Execute(this);
			};

			OnStopEvent += _t => {
				Active.Remove(this);
				OnGlobalStopEvent.Execute(this);
			};
		}

		[CanBeNull]
		public TutorialStage Stage {
			get { return stageIndex >= 0 && stageIndex < Stages.Count ? Stages[stageIndex] : null; }
			// The setter finds the stage with IndexOf, so a stage not in Stages gives -1, just as
			// null does.
			private set { stageIndex = value != null ? Stages.IndexOf(value) : -1; }
		}

		public ITutorialStageController Root {
			get { return this; }
		}

		public List<EntityBase> Targets {
			get { return targets; }
		}

		public List<GameObject> UITargets {
			get { return uiTargets; }
		}

		public TutorialStage currentStage {
			get { return Stage; }
		}

		private List<Func<bool>> conditions;
		public List<Func<bool>> Conditions {
			get { return conditions ?? (conditions = new List<Func<bool>>()); }
		}

		private bool isPlaying;

		public virtual bool IsPlaying() {
			return isPlaying;
		}

		protected virtual void OnBegin() {
			if (OnStartEvent != null) {
				OnStartEvent(this);
			}
		}

		public void Begin() {
			// With no stages, or while already playing, only the stop event fires and the method
			// returns; a running tutorial keeps playing.
			if (Stages.Count == 0 || IsPlaying()) {
				OnStopEvent.Execute(this);
				return;
			}

			isWeak = false;
			isPlaying = true;
			Targets.Clear();
			OnBegin();
			stageIndex = 0;
			// Stage is null here if the first entry is null, and then the run stops at once.
			if (Stage != null) {
				OnGlobalStageBegin.Execute(this, Stage);
				Stage.StageBegin();
			} else {
				Stop();
			}
		}

		protected virtual void OnStop() {
			if (OnStopEvent != null) {
				OnStopEvent(this);
			}
		}

		public void Stop() {
			if (!IsPlaying()) {
				return;
			}

			FloatingGUI.SetActive();
			
			if (Stage != null) {
				OnGlobalStageEnd.Execute(this, Stage);
				Stage.StageEnd();
			}

			Stage = null;
			isPlaying = false;
			FloatingGUI.Hide(this);
			GameCamera.Unblock(this);
			GameCamera.Disallow(this);
			OnStop();
			// Break sets this to true before stopping, so stop handlers can tell an interrupted
			// run from a normal stop; both paths leave it false afterwards.
			IsWeak = false;
		}
		
		public void Break() {
			if (!IsPlaying()) {
				return;
			}

			IsWeak = true;
			
			FloatingGUI.SetActive();
			if (Stage != null) {
				OnGlobalStageEnd.Execute(this, Stage);
				Stage.StageEnd();
			}

			Stage = null;
			isPlaying = false;
			FloatingGUI.Hide(this);
			GameCamera.Unblock(this);
			GameCamera.Disallow(this);
			OnStop();
			
			IsWeak = false;
		}

		public void Destroy() {
			Stop();
			// Clearing the event after Stop also drops the constructor's handler that removes this
			// instance from Active.
			OnStopEvent = null;
			UnityEngine.Object.Destroy(gameObject);
		}

		public void StateChange(TutorialStage _newStage) {
			if (Stage != null) {
				OnGlobalStageEnd.Execute(this, Stage);
				Stage.StageEnd();
			}

			Stage = _newStage;

			// Every stage's completion flag is cleared after the jump, including the new stage's
			// flag before it begins.
			for (int i = Stages.Count - 1; i >= 0; --i) {
				Stages[i].ResetComplete();
			}

			if (Stage != null) {
				Stage.StageBegin();
			} else {
				Stop();
			}
		}

		public void TryContinue() {
			if (Stage == null || !Stage.IsComplete) {
				return;
			}

			OnGlobalStageEnd.Execute(this, Stage);
			Stage.StageEnd();

			// With three stages, moving from index 2 to 3 makes Stage null, so the continue event
			// reports 3 and Stop runs.
			++stageIndex;
			OnGlobalContinueEvent.Execute(this, stageIndex);

			if (Stage != null) {
				Stage.StageBegin();
			} else {
				Stop();
			}
		}

		protected virtual void OnEnable() {
			RefreshLinks();
		}

		public List<ITutorialStage> GetStages() {
			List<ITutorialStage> list = new List<ITutorialStage>(Stages.Count);
			foreach (TutorialStage stage in Stages) {
				list.Add(stage);
			}

			return list;
		}

		public void RefreshLinks() {
			// Walking backward lets RemoveAt drop null entries without skipping the entry that
			// follows.
			for (int i = Stages.Count - 1; i >= 0; --i) {
				TutorialStage stage = Stages[i];

				if (stage == null) {
					Stages.RemoveAt(i);
					continue;
				}

				stage.Owner = this;
				(stage as ITutorialStageController)?.RefreshLinks();
			}
		}

		public Transform GetNode() {
			return transform;
		}

		/// <summary>
		/// Adds up each stage's cost; an empty list gives 0.
		/// </summary>
		public int GetCost() {
			int result = 0;
			foreach (TutorialStage stage in Stages) {
				result += stage.GetCost();
			}

			return result;
		}
	}
}
