/// <summary>
/// Callbacks for when a tutorial move starts and when it ends.
/// </summary>
public interface TutorialActionMoveReactor
{
    void TutorialMoveBegin();
    void TutorialMoveEnd();
}
