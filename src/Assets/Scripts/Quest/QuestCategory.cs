/// <summary>
/// Quest groupings stored as a byte, which QuestDatabase turns into category names.
/// </summary>
public enum QuestCategory : byte
{
    Generic, Story, Character, Special
}
