/*
 * Shortens the current job in each target's job queue by moving its endingTime earlier, then
 * completes.
 */
using Mimenia.SDK.Entities;

public class TutorialActionPartialSpeedup : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Entities/SpeedupPartial";

    protected override void Begin()
    {
        foreach (var target in Owner.Targets)
        {
            DoSpeedup(target.GetData<ComponentJobQueueData>());
        }

        Complete();
    }

    public static void DoSpeedup(ComponentJobQueueData _job)
    {
        if (_job == null)
            return;

        EntityJob curJob = _job.GetCurrentJob();
        // With a Timer of 300, endingTime drops by 120; jobs with a Timer of 180 or less, and
        // targets without queue data, are left untouched.
        if (curJob != null && curJob.Timer > 180)
            curJob.endingTime -= curJob.Timer - 180;
    }
}
