/*
 * A tutorial step that finds the first bought train among the owner's targets and force-summons
 * it. It completes at once if the train is already available, or otherwise when the train's
 * onReturn fires; End removes that handler.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class EntityTrain_ForceSummon : TutorialAction 
{
    public const string Name = "Behaviour/EntityTrain/ForceSummon";

    EntityTrain target;
    protected override void Begin()
    {
        foreach (EntityBase item in Owner.Targets)
        {
            EntityTrain e = item as EntityTrain;
            if (e != null && e.IsBought)
            {
                target = e;
                break;
            }
        }

        // If no bought train is found, the step logs an error and never completes.
        if (target == null)
        {
            Debug.LogError("No trains selected");
            return;
        }

        target.ForceSummon();

        if (target.Train != null && target.Train.available)
        {
            Complete();
            return;
        }

        if (target.Train == null)
        {
            Debug.LogError("Selected train has no train instance");
            return;
        }

        target.Train.onReturn += Train_onReturn;
    }

    void Train_onReturn()
    {
        Complete();
    }

    protected override void End()
    {
        if (target != null)
        {
            if (target.Train != null)
                target.Train.onReturn -= Train_onReturn;
            target = null;
        }
    }
}
