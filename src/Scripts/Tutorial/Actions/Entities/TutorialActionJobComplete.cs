/*
 * Finishes every pending job on each target's job queue. When CollectDrop is set, it then claims
 * all resulting drops at once. Targets without a queue are skipped.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionJobComplete : TutorialAction
{
    public new const string Name = "Entities/JobComplete";

    [Tooltip("Собрать ли полученные предметы сразу после завершения")]
    public bool CollectDrop;

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            var queue = target.GetData<ComponentJobQueueData>();
            if (queue == null)
                continue;
            while (queue.GotJob())
                queue.DoCurrentJob();
            if (CollectDrop)
                queue.ClaimDropAll(false);
        }
        Complete();
    }
}
