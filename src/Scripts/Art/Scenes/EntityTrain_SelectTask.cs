/*
 * Tutorial step that highlights a carriage of the first bought train among the owner's targets.
 * Normally it picks one with an open request the player can fill; with SelectComplete it picks one
 * whose request is empty or complete. The choice runs at once if the train is available, otherwise
 * on its next OnAvailable event, and End removes that handler. Without a train it logs an error
 * and never completes.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tutorial;
using System;
using System.Linq;
using UnityEngine;

public class EntityTrain_SelectTask : TutorialAction
{
    public const string Name = "Behaviour/EntityTrain/SelectTask";

    public bool AddLackingItems;

    public bool SelectComplete;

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

        if (targetTrain.IsAvailable)
        {
            SelectTask();
        }
        else
        {
            targetTrain.OnAvailable += WaitForAvailable;
        }
    }

    private void WaitForAvailable(EntityTrain _entityTrain)
    {
        SelectTask();
    }

    private void SelectTask()
    {
        // Up to five attempts. After each miss, it grants the player the shortfall NotEnought
        // reports for the last requested item seen, or refreshes asking requests when none was
        // seen, then rebuilds carriages before retrying. The step completes even if all five fail,
        // and then no UI target is added.
        int trys = 5;
        GameObject target = null;
        while (trys-- > 0)
        {
            Item randomRequestItem;
            target = GetObject(out randomRequestItem);
            if (target != null)
            {
                break;
            }

            if (randomRequestItem != null)
            {
                Player.Current.Items.AddItem(randomRequestItem.id, Player.Current.Items.NotEnought(randomRequestItem.id, (int)randomRequestItem.Count), null, Mimenia.SDK.Plugins.StatisticTag.TUTORIAL);
            }
            else
            {
                FireBaseSettings.Instance.UpdateAskingRequests();
            }

            targetTrain.Train.InitCarriages();
        }

        if (target != null)
        {
            Owner.UITargets.Add(target);
        }

        Complete();
    }

    /// <summary>
    /// Walks requests by index with the matching carriage and skips indices that have no carriage.
    /// In normal mode, a slot qualifies when its request is unfinished and the bot request is in
    /// Request state. _randomRequestItem records that item even when the player can't pay, so the
    /// caller can top the player up. Returns null if no slot qualifies.
    /// </summary>
    private GameObject GetObject(out Item _randomRequestItem)
    {
        if (targetTrain.Train.Carriages.Count != targetTrain.Requests.Length)
        {
            Debug.LogWarning(targetTrain + " got " + targetTrain.Requests.Length + " requests, but " + targetTrain.Train.Carriages.Count + " carriages");
        }

        _randomRequestItem = null;
        for (int i = 0; i < targetTrain.Requests.Length; i++)
        {
            var request = targetTrain.Requests[i];
            var carriage = targetTrain.Train.Carriages.Get(i, null);
            if (carriage == null) continue;

            var gift = FireBaseSettings.Instance.GetBotTrainRequest(carriage);
            if (!SelectComplete)
            {
                if (!request.IsComplete && gift != null && gift.State == RequestState.Request)
                {
                    _randomRequestItem = request.Item;
                    if (!Player.Current.Items.CanRemoveItem(request.Item))
                    {
                        continue;
                    }

                    return carriage.gameObject;
                }
            }
            else if (request == null || request.IsComplete)
            {
                return carriage.gameObject;
            }
        }

        return null;
    }

    protected override void End()
    {
        if (targetTrain != null)
        {
            targetTrain.OnAvailable -= WaitForAvailable;
            targetTrain = null;
        }
    }
}
