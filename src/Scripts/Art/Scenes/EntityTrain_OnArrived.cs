/*
 * Tutorial step that waits until the first bought train among the owner's targets is available and
 * its all-completed state satisfies GotReward. It checks once at Begin and, if that does not
 * complete it, subscribes to OnAvailable; End removes that handler and forgets the train. Without
 * a train it logs an error and never completes.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class EntityTrain_OnArrived : TutorialAction
{
    public const string Name = "Behaviour/EntityTrain/OnArrived";

    public TriLogic GotReward;

    private EntityTrain target;

    protected override void Begin()
    {
        foreach (var targetEntity in Owner.Targets)
        {
            var getTarget = targetEntity as EntityTrain;
            if (getTarget != null && getTarget.IsBought)
            {
                target = getTarget;
                break;
            }
        }

        if (target == null)
        {
            Debug.LogError("No trains selected");
            return;
        }

        TrainOnAvailable(target);

        if (IsComplete)
        {
            return;
        }

        target.OnAvailable += TrainOnAvailable;
    }

    protected override void End()
    {
        if (target != null)
        {
            target.OnAvailable -= TrainOnAvailable;
            target = null;
        }
    }

    private void TrainOnAvailable(EntityTrain _entityTrain)
    {
        if (!_entityTrain.IsAvailable || !GotReward.Check(_entityTrain.IsAllCompleted()))
        {
            return;
        }

        Complete();
    }
}
