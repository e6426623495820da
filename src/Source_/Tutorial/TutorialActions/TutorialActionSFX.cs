/*
 * Plays the sound named by Sound through AudioController and completes at once.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionSFX : TutorialAction
{
	public const string Name = "Misc/SFX";

	public string Sound = string.Empty;

	protected override void Begin()
	{
		AudioController.Play(Sound);
		Complete();
	}
}
