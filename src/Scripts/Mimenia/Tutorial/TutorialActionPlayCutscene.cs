/*
 * Plays the assigned cutscene as a tutorial step and completes the step when the cutscene reports
 * it finished.
 */
using CinemaDirector;

public class TutorialActionPlayCutscene : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Cutscene/Play";

    public Cutscene Target;

    protected override void Begin()
	{
		Target.CutsceneFinished += OnFinished;
		Target.Play();
	}

    protected override void End()
    {
        // Unhooks the finish handler before stopping, so it does not outlive the step.
        Target.CutsceneFinished -= OnFinished;
        Target.Stop();
    }

    private void OnFinished(object _sender, CutsceneEventArgs _cutsceneEventArgs)
    {
        Complete();
    }
}
