/*
 * Base for stages that hold and drive child stages of type T. Children are components added to the
 * same GameObject. OnEnable relinks them with RefreshLinks, because Owner is not serialized.
 * Subclasses decide the running order through StateChange and TryContinue. This class supplies the
 * list, the current stage derived from stageIndex, summed cost, targets inherited from the owner,
 * and recursive completion reset.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public abstract class TutorialBranch<T> : TutorialAction, ITutorialStageController where T : TutorialStage
{
    /// <summary>
    /// When set, OnEnable gives this branch its own empty target lists, so its children stop seeing
    /// the parent's targets.
    /// </summary>
    [SerializeField, HideInInspector, Tooltip("Если истина - компонент использует собственный список целей вместо списка целей родителя")]
    private bool privateTargetStorage = false;

    [NonSerialized]
    public List<EntityBase> targets;

    [NonSerialized]
    public List<GameObject> uiTargets;

    public abstract event Action<ITutorialStageController> OnStartEvent;
    public abstract event Action<ITutorialStageController> OnStopEvent;

    public abstract void StateChange(TutorialStage _stage);
    public abstract void TryContinue();

    [HideInInspector]
    public List<T> Stages = new List<T>();

    protected int stageIndex = 0;

    public virtual TutorialStage currentStage
    {
        get { return stageIndex >= 0 && stageIndex < Stages.Count ? Stages[stageIndex] : null; }
        // The setter stores the stage's list index. A null stage, or one not in the list, sets -1,
        // so the getter then returns null.
        protected set { stageIndex = Stages.IndexOf((value as T)); }
    }

    /// <summary>
    /// Weakness is shared with the owner instead of stored per branch.
    /// </summary>
    public bool IsWeak { get { return Owner.IsWeak; } set { Owner.IsWeak = value; } }

    public override int GetCost()
    {
        var sum = 0;
        foreach (var stage in Stages)
        {
            if (stage != null)
            {
                sum += stage.GetCost();
            }
        }
        return sum;
    }

    /// <summary>
    /// The stage is added as a component on this GameObject and hidden in the inspector. A negative
    /// position appends it; any other value inserts it there.
    /// </summary>
    public virtual TutorialStage AddStage(Type _type, int _position = -1)
    {
        var stage = (TutorialStage) gameObject.AddComponent(_type);
        stage.hideFlags = HideFlags.HideInInspector;
        stage.Owner = this;
        if(_position < 0) Stages.Add(stage as T); else
            Stages.Insert(_position, (stage as T));
        return stage;
    }

    public TP AddStage<TP>(int _position = -1) where TP : TutorialStage
    {
        return (TP) AddStage(typeof (TP), _position);
    }

    protected TutorialStage LastStage()
    {
        if (Stages.Count == 0) return null;
        return Stages[Stages.Count - 1];
    }

    public void RemoveStage(TutorialStage _stage)
    {
        // Only a stage that was actually in the list is destroyed.
        if(!Stages.Remove(_stage as T)) return;
        _stage.Destroy();
    }

    public void RemoveStage(int _position)
    {
        RemoveStage(Stages[_position]);
    }

    public void UpdateFromObjects()
    {
    }

    /// <summary>
    /// A null local list falls back to the owner's list, so children see the nearest targets
    /// assigned up the chain.
    /// </summary>
    public List<EntityBase> Targets { get { return targets ?? Owner.Targets; } }
    public List<GameObject> UITargets { get { return uiTargets ?? Owner.UITargets; } }

    public List<Func<bool>> Conditions { get { return Owner.Conditions; } }

    /// <summary>
    /// Clears completion for this branch and for each child, so a replayed branch runs its stages
    /// again.
    /// </summary>
    public override void ResetComplete()
    {
        base.ResetComplete();
        foreach (var stage in Stages)
        {
            stage.ResetComplete();
        }
    }

    public Transform GetNode()
    {
        return View.Transform;
    }

    /// <summary>
    /// Each enable rebuilds links, and with private storage it replaces the targets with new empty
    /// lists.
    /// </summary>
    protected virtual void OnEnable()
    {
        RefreshLinks();

        if (privateTargetStorage)
        {
            targets = new List<EntityBase>();
            uiTargets = new List<GameObject>();
        }
    }

    public void RefreshLinks()
    {
        // Iterating backwards keeps the indices valid while null entries are removed. Nested
        // controllers are relinked recursively.
        for (var i = Stages.Count - 1; i >= 0; i--)
        {
            var s = Stages[i];

            if (s == null)
            {
                Stages.RemoveAt(i);
                Debug.LogWarning("Empty link at pos " + i + " for " + this);
            } else {
                s.Owner = this;
                var stageCtrl = s as ITutorialStageController;
                if (stageCtrl != null) stageCtrl.RefreshLinks();
            }
        }
    }

    public List<ITutorialStage> GetStages()
    {
        var stages = new List<ITutorialStage>(Stages.Count);
        foreach (TutorialStage stage in Stages)
            stages.Add(stage);
        return stages;
    }
}
