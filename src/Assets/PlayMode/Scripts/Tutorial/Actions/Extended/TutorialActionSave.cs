/*
 * Saves the current player's game with Save(true, false), then completes.
 */
using Mimenia.SDK;

public class TutorialActionSave : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/SaveGame";

    protected override void Begin()
    {
        Player.Current.Save(true, false);
        Complete();
    }
}
