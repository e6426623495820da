/*
 * Queues the chosen job on entity targets that have a job queue, then optionally runs those queues
 * to the end. Builders are never given the job. With FreeOnly, only queues with neither a job nor
 * a drop get one. When Job is unset, nothing happens, not even the instant finishing.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionJobAdd : TutorialAction
{
    public new const string Name = "Entities/JobAdd";

    [Tooltip("Работа, добавляемая на выполнение. Для прикола можно поставить выращивать морковь на лимонном дереве. Можно не указывать.")]
    public ItemData Job;

    [Tooltip("Если true, то работа будет добавлена только производствам без работы и дропа.")]
    public bool FreeOnly = true;

    [Tooltip("Если true, то завершит все выполнеямые работы у сущностей. Совсем все.")]
    public bool InstantFinished = true;

    protected override void Begin()
    {
        if (Job != null)
        {
            foreach (var target in Owner.Targets)
            {
                var queue = target.GetData<ComponentJobQueueData>();
                if (queue == null)
                    continue;
                // Builders skip the queuing step but still reach the InstantFinished loop below.
                if (!(target is EntityBuilder))
                {
                    if (Job != null)
                    {
                        if (!FreeOnly || (!queue.GotJob() && !queue.GotDrop()))
                        {
                            var entityJob = queue.AddJob(Job);
                            // A failed AddJob logs the object, the owning tutorial, the root and
                            // the names of all targets.
                            if (entityJob == null)
                            {
                                var str = "Error adding job for object " + target.name + " at " + Owner + ", " + Root + ". Full list: ";
                                for (var i = 0; i < Owner.Targets.Count; i++)
                                {
                                    if (i > 0)
                                        str += ", ";
                                    str += Owner.Targets[i].name;
                                }
                                Debug.LogError(str);
                            }
                        }
                    }
                }
                if (InstantFinished)
                {
                    // Repeats until GetCurrentJob returns null. This also finishes any jobs the
                    // queue held before this action.
                    while (queue.GetCurrentJob() != null)
                        queue.DoCurrentJob();
                }
            }
        }
        Complete();
    }
}
