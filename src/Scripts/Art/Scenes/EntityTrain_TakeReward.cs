/*
 * Tutorial step that takes the first bought train among the owner's targets and completes at once
 * when not all its requests are completed. Otherwise it completes when the train's rewards are
 * taken, and End removes that handler. Without a train it logs an error and never completes.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class EntityTrain_TakeReward : TutorialAction
{
    public const string Name = "Behaviour/EntityTrain/TakeReward";

    private EntityTrain targetTrain;

    protected override void Begin()
    {
        Owner.UITargets.Clear();

        targetTrain = null;

        foreach (var targetEntity in Owner.Targets)
        {
            var getTarget = targetEntity as EntityTrain;
            if (getTarget == null || !getTarget.IsBought)
            {
                continue;
            }

            getTarget.ViewObjectCreate();
            targetTrain = getTarget;
            break;
        }

        if (targetTrain == null)
        {
            Debug.LogError("No trains selected");
            return;
        }

        if (!targetTrain.IsAllCompleted())
        {
            Complete();
        }
        else
        {
            targetTrain.OnRewardsTaken += Complete;
        }
    }

    protected override void End()
    {
        if (targetTrain == null) return;
        targetTrain.OnRewardsTaken -= Complete;
        targetTrain = null;
    }
}
