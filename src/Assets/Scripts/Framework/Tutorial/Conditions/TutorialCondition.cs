/*
 * Base for condition stages, each counting a fixed cost of one.
 */
namespace Mimenia.SDK.Tutorial
{
    public abstract class TutorialCondition : TutorialStage
    {
        public override int GetCost()
        {
            return 1;
        }
    }
}
