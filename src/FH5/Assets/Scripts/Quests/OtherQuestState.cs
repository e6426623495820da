/// <summary>
/// Quest states: active, done and sbLoad.
/// </summary>
public enum OtherQuestState
{
    active, done, sbLoad
}
