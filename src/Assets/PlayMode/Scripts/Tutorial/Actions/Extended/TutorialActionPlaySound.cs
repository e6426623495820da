/*
 * Plays the sound named SoundName through AudioController and completes at once, without waiting
 * for playback to end.
 */
using UnityEngine;

public class TutorialActionPlaySound : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/PlaySound";

    public string SoundName;
    
	protected override string Autoname()
    {
        return "PlaySound: " + SoundName;
    }

    protected override void Begin()
    {
        AudioController.Play(SoundName);
        Complete();
    }
}
