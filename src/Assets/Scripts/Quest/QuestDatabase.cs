/// <summary>
/// Looks up quests by id through the shared data manager and names byte categories by their
/// QuestCategory value, so 1 gives "Story".
/// </summary>
public class QuestDatabase : Database
{
    public QuestData this[int id] { get { return (QuestData)base[id]; } }

    public static QuestDatabase Instance { get { return DataManager.quests; } }

    public override string GetCategory(byte _index)
    {
        return ((QuestCategory)_index).ToString();
    }
}
