/*
 * An empty marker interface for tutorial stages, with no members.
 */
namespace Mimenia.SDK.Tutorial
{
    public interface ITutorialStage
    {
    }
}
