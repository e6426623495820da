/// <summary>
/// Something with a string ID whose state can be refreshed.
/// </summary>
public interface IFriendHelpTarget
{
    string GetID();
    void UpdateState();
}
