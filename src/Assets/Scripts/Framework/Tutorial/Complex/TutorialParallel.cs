/*
 * Runs every child stage at the same time and completes once all of them have completed, or, when
 * AnyIsFine is set, once any one has. Begin starts the children in list order. End stops only the
 * children that have not yet completed. Each child reports back through TryContinue, which
 * re-checks the completion rule on every call. Because currentStage is always null here, a child's
 * Complete always reaches TryContinue.
 */
using System;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public sealed class TutorialParallel : TutorialBranch<TutorialPrefab>
{
    public const string Name = "Branch/Parallel";

    [Tooltip("Если истина, то достаточно завершения одной из веток для перехода к следующему этапу")]
    public bool AnyIsFine = false;

    public override event Action<ITutorialStageController> OnStartEvent;
    public override event Action<ITutorialStageController> OnStopEvent;

    public override TutorialStage currentStage
    {
        get { return null; }
    }

    protected override void Begin()
    {
        OnStartEvent.Execute(this);

        if (Stages.Count == 0)
        {
            Complete();
        } else {
            foreach (var stg in Stages)
            {
                stg.StageBegin();
                // A child that completes during its own start calls TryContinue, and that call may
                // already complete the branch; if it does, the remaining children are not started.
                if(IsComplete) return;
            }
        }
    }

    protected override void End()
    {
        GameCamera.Disallow(this);
        GameCamera.Unblock(this);

        foreach (var stg in Stages)
        {
            if(stg.IsComplete) continue;
            stg.StageEnd();
        }

        OnStopEvent.Execute(this);
    }

    public override void StateChange(TutorialStage _stage)
    {
    }

    public override void TryContinue()
    {
        if (!AnyIsFine)
        {
            foreach (var stg in Stages)
            {
                if (!stg.IsComplete) return;
            }
            // An empty list passes this loop, so the branch completes on the first call.
            Complete();
        }
        else
        {
            foreach (var stg in Stages)
            {
                if (stg.IsComplete)
                {
                    Complete();
                    return;
                }
            }
        }
    }

    public override TutorialStage AddStage(Type _type, int _position = -1)
    {
        var stage = base.AddStage(_type, _position);
        RefreshStageNames();
        return stage;
    }

    private void RefreshStageNames()
    {
        // Renumbering after every insert keeps the names in list order, so inserting at position 0
        // shifts the old substage_0 to substage_1.
        for (var i = Stages.Count - 1; i >= 0; i--)
        {
            Stages[i].customName = "substage_" + i;
        }
    }
}
