/*
 * Tutorial step that takes the first bought train among the owner's targets and places a request
 * for the configured quest into one of its carriages. Requests are generated if there are none,
 * and a single empty slot is made if generation yields none. Carriages are rebuilt afterwards, and
 * with SetTarget the chosen carriage becomes the only UI target; the step completes whether or not
 * a train was found.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class EntityTrain_ForceTask : TutorialAction
{
    public const string Name = "Behaviour/EntityTrain/ForceTask";

    public QuestInfo Quest;

    public bool SetTarget = true;

    protected override void Begin()
    {
        EntityTrain train = null;
        foreach (var target in Owner.Targets)
        {
            var _train = target as EntityTrain;
            if (_train != null && _train.IsBought)
            {
                train = _train;
                break;
            }
        }

        if (train != null)
        {
            train.ViewObjectCreate();
            var requests = train.Requests;
            if (requests.Length == 0)
            {
                train.Generate();
                requests = train.Requests;
            }

            if (requests.Length == 0)
            {
                train.Requests = new EntityRailway.Request[1];
            }

            int requestIndex = 0;
            // Carriages that yield a bot gift are skipped. Among the others, the first slot that
            // is empty or not complete gets the quest request. requestIndex keeps the last slot
            // looked at.
            for (int i = 0; i < train.Requests.Length; i++)
            {
                var carriage = train.Train.Carriages[i];
                var gift = FireBaseSettings.Instance.CreateBotTrainGift(carriage);
                if (gift != null)
                {
                    continue;
                }

                requestIndex = i;
                if (train.Requests[i] != null && train.Requests[i].IsComplete)
                {
                    continue;
                }

                train.Requests[i] = new EntityRailway.Request(Quest);
                break;
            }
            train.Train.InitCarriages();

            if (SetTarget)
            {
                Owner.UITargets.Clear();
                Owner.UITargets.Add(train.Train.Carriages[requestIndex].gameObject);
            }
        }

        Complete();
    }
}
