using Mimenia.SDK.GUI;

public static partial class Extensions
{
    public static bool IsSecondary(this WindowSettings _settings)
    {
        return (_settings & WindowSettings.Secondary) != 0;
    }

    // the quest list hides while such a window is open, unless it keeps quests visible
    public static bool HideQuests(this WindowSettings _settings)
    {
        return (_settings & WindowSettings.VisualQuestsOpen) == 0;
    }
}
